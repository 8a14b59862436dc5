/// <summary>
/// The action points the player spends on building; killed enemies pay them.
/// </summary>
public static class JEBuilderActionPointManager
{
    public static int CurrentActionPoints;

    public static void AddActionPoints(int points)
    {
        CurrentActionPoints += points;
    }

    public static bool IsOk(int cost)
    {
        return CurrentActionPoints >= cost;
    }

    /// <summary>Spends the cost when there are points enough.</summary>
    public static bool Validate(int cost)
    {
        if (!IsOk(cost))
            return false;
        CurrentActionPoints -= cost;
        return true;
    }
}
