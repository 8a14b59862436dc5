/// <summary>
/// Whether health bars are shown.
/// </summary>
public static class JEHideHealth
{
    public static bool HealthVisible = true;
}
