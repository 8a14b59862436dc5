/// <summary>
/// The state of the game loaded into the menu scene: whether it is running, the fixed action
/// points, the building limit (none while negative) and the ground height.
/// </summary>
public static class JESniperAdditiveGameLoading
{
    public static bool gameIsActive;
    public static bool FixedAP;
    public static int maxBuildings = -1;
    public static float ZeroHeight;
}
