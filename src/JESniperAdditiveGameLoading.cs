using UnityEngine;

/// <summary>
/// The game loaded into the menu scene: it is running (gameIsActive) while this component is
/// enabled in the loaded level. The statics also hold the fixed action points, the building limit
/// (none while negative) and the ground height.
/// </summary>
public class JESniperAdditiveGameLoading : MonoBehaviour
{
    public static bool gameIsActive;
    public static bool FixedAP;
    public static int maxBuildings = -1;
    public static float ZeroHeight;

    void OnEnable()
    {
        gameIsActive = true;
    }

    void OnDisable()
    {
        gameIsActive = false;
    }
}
