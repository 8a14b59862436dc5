using UnityEngine;

/// <summary>
/// The player's own health: the base that enemies reaching the end of their lane damage. The last
/// one awake is Current; vignette shows the damage on screen.
/// </summary>
public class SniperHealth : MonoBehaviour
{
    public static SniperHealth Current;

    public HealthBase healthBase;
    public UIWidget vignette;

    void Awake()
    {
        Current = this;
        if (healthBase == null)
            healthBase = GetComponent<HealthBase>();
    }
}
