/// <summary>
/// The menu's loading: the scene that loads the chosen level, and the dialog shown when the
/// player lacks the coins.
/// </summary>
public static class JEMenuLoader
{
    public static string LoadingLevelName = "Loading";
    public static JEModalDialog NotEnoughMoneyGlobalDialog;
}
