namespace Assets.Scripts.System.UI
{
    /// <summary>
    /// Set when the level was started from the menu's level start, so its name comes from the
    /// level list rather than from the scene.
    /// </summary>
    public static class JEStartLevel
    {
        public static bool isActive;
    }
}
