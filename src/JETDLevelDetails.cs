using System.Collections.Generic;

/// <summary>
/// The lanes of the level, in the order they registered.
/// </summary>
public static class JETDLevelDetails
{
    static readonly List<JETDPath> paths = new List<JETDPath>();

    /// <summary>Set once the level has lanes.</summary>
    public static bool EverythingSetup;

    public static void AddPath(JETDPath path)
    {
        if (!paths.Contains(path))
            paths.Add(path);
        EverythingSetup = true;
    }

    public static void RemovePath(JETDPath path)
    {
        paths.Remove(path);
        EverythingSetup = paths.Count > 0;
    }

    /// <summary>The lane at the index, counting only the lanes for the type when one is given.</summary>
    public static bool GetNext(int index, out JETDPath path, Globals.TargetType type = Globals.TargetType.None)
    {
        paths.RemoveAll(p => p == null);
        List<JETDPath> usable = paths.FindAll(p => type == Globals.TargetType.None || p.unitType == Globals.TargetType.None || p.unitType == type);
        path = index >= 0 && index < usable.Count ? usable[index] : null;
        return path != null;
    }

    public static List<JETDPath> GetPathsByType(JETDPath.PathType type)
    {
        return paths.FindAll(p => p != null && p.pathType == type);
    }
}
