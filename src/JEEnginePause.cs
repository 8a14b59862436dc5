/// <summary>
/// Set while the game's own systems are paused; the scripts that move things check it.
/// </summary>
public static class JEEnginePause
{
    public static bool SystemPaused;
}
