/// <summary>
/// Set while keyboard input drives the game.
/// </summary>
public static class JEInputManagerLogic
{
    public static bool IsActive;
}
