/// <summary>
/// Set while a menu is open over the game, so the scope does not take the pointer.
/// </summary>
public static class GUIManager
{
    public static bool Active;
}
