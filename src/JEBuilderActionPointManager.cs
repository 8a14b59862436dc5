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

    /// <summary>Whether there are points enough for the cost.</summary>
    public static bool Validate(int cost)
    {
        return CurrentActionPoints >= cost;
    }

    /// <summary>Spends the cost when there are points enough.</summary>
    public static bool IsOk(int cost)
    {
        if (!Validate(cost))
            return false;
        CurrentActionPoints -= cost;
        return true;
    }
}
