using UnityEngine;

/// <summary>
/// The player's walking in first person; WeaponMovement is this frame's move, which sways the
/// weapon. The last one awake is the Singleton.
/// </summary>
public class FPSMovementController : MonoBehaviour
{
    public static FPSMovementController Singleton;
    public static Vector3 WeaponMovement;
    Vector3 last;

    void Awake()
    {
        Singleton = this;
        last = transform.position;
    }

    void Update()
    {
        WeaponMovement = transform.position - last;
        last = transform.position;
    }
}
