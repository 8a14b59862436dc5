using UnityEngine;

/// <summary>
/// A place where a wave's warning is shown, with the lanes it warns of.
/// </summary>
public class WarningLocationPathConnector : MonoBehaviour
{
    public JETDPath[] paths = new JETDPath[0];

    /// <summary>Whether it warns of every one of the lanes.</summary>
    public bool ContainsPaths(JETDPath[] paths)
    {
        foreach (JETDPath p in paths)
            if (System.Array.IndexOf(this.paths, p) < 0)
                return false;
        return true;
    }
}
