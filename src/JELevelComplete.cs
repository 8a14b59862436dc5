/// <summary>
/// What a level asks of the player to complete it; no requirement is read from it yet.
/// </summary>
[System.Serializable]
public class JELevelComplete
{
}
