/// <summary>
/// What the game learned about the device it runs on.
/// </summary>
public static class JESystemSettings
{
    public static bool isIpad;
}
