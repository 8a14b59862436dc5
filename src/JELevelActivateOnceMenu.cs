using System.Collections.Generic;

/// <summary>
/// The menu pieces already shown once, by their unique keys.
/// </summary>
public static class JELevelActivateOnceMenu
{
    public static Dictionary<string, bool> uniqueKeys = new Dictionary<string, bool>();
}
