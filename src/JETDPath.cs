using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A lane: the points units walk from its first node to its last, and what happens when a unit
/// reaches the end. Lane siblings run beside it. A lane registers itself with JETDLevelDetails.
/// </summary>
public class JETDPath : MonoBehaviour
{
    public enum OnCompletion
    {
        None,
        LoseLife,
    }

    public enum PathType
    {
        None,
        Flee,
    }

    public PathType pathType;
    public OnCompletion completion = OnCompletion.LoseLife;
    /// <summary>The kind of unit the lane is for; None is for all.</summary>
    public Globals.TargetType unitType;
    public List<JETDPathNode> nodes = new List<JETDPathNode>();
    public List<JETDPath> laneSiblings = new List<JETDPath>();
    public List<JETDPathNode.PathNodeData> locations = new List<JETDPathNode.PathNodeData>();

    void Awake()
    {
        Initialize();
        SetPath();
    }

    /// <summary>Takes the lane's points from its nodes when it has none yet.</summary>
    public void Initialize()
    {
        if (locations.Count == 0)
            foreach (JETDPathNode node in nodes)
                if (node != null)
                    locations.Add(new JETDPathNode.PathNodeData(node.transform.position));
    }

    /// <summary>Makes the lane known to the level.</summary>
    public void SetPath()
    {
        JETDLevelDetails.AddPath(this);
    }

    void OnDestroy()
    {
        JETDLevelDetails.RemovePath(this);
    }
}
