using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves its unit: along its lane from node to node (taking a lane's fork where there is one), or
/// through a list of locations. At the end the unit hears of it with the lane's completion, or
/// None after a list of locations. The unit stands while it attacks, unless it is forced to walk
/// or walks and attacks.
/// </summary>
public class JETDFindClosestPath : MonoBehaviour
{
    public bool ChangeCurrentPath;
    /// <summary>Set on a unit that its controller walks by searched paths (a hero), which keeps re-planning it.</summary>
    public bool FinderPathActive;
    public JETDPath[] paths;

    JETDUnit unit;
    readonly List<Vector3> route = new List<Vector3>();
    int next;
    bool onLane;
    bool notifyAtEnd;
    Vector3 endDirection;
    float actionTime;
    float startDelay;

    JETDUnit Unit
    {
        get
        {
            if (unit == null)
            {
                ActionBase action;
                Globals.GetActionOnObject(gameObject, out action);
                unit = action as JETDUnit;
            }
            return unit;
        }
    }

    /// <summary>Where the walk under way ends; false when the unit has nowhere left to walk.</summary>
    public bool WalkEnd(out Vector3 end)
    {
        end = next < route.Count ? route[route.Count - 1] : Vector3.zero;
        return next < route.Count;
    }

    /// <summary>
    /// Walks the lane: from its first node when moveToStart is set, else on from the unit's lane
    /// node, joining a new lane at its point nearest the unit.
    /// </summary>
    public void FollowPath(JETDPath path, bool moveToStart)
    {
        if (moveToStart)
        {
            Unit.LaneNode = 0;
        }
        else if (Unit.lane != path)
        {
            Vector3 direction;
            int node;
            ClosestPointOnPath(Unit.transform.position, path, out direction, out node);
            Unit.LaneNode = node;
        }
        Unit.lane = path;
        route.Clear();
        for (int i = Unit.LaneNode; i < path.locations.Count; i++)
            route.Add(path.locations[i].pos);
        next = 0;
        onLane = notifyAtEnd = true;
        startDelay = 0f;
    }

    public void GotoLocation(BetterList<Vector3> path)
    {
        route.Clear();
        foreach (Vector3 p in path)
            route.Add(p);
        next = 0;
        onLane = false;
        notifyAtEnd = true;
        endDirection = Vector3.zero;
        startDelay = 0f;
    }

    /// <summary>
    /// Walks to one location after waiting startDelay seconds, turning to the direction there;
    /// notifyAtEnd tells the unit when it arrives.
    /// </summary>
    public void GotoLocation(Vector3 location, Vector3 direction, float startDelay, bool notifyAtEnd = false)
    {
        route.Clear();
        route.Add(location);
        next = 0;
        onLane = false;
        this.notifyAtEnd = notifyAtEnd;
        endDirection = direction;
        this.startDelay = startDelay;
    }

    /// <summary>Walks to a position (such as its hut's rally point) to wait there.</summary>
    public void NewPathCheck(Vector3 position)
    {
        GotoLocation(position, Vector3.zero, 0f);
    }

    /// <summary>Walks to a target and then back to where it was going (or stands), however often it is called.</summary>
    public void FollowTargetAndReturn(Vector3 target)
    {
        Vector3 home = route.Count > 0 ? route[route.Count - 1] : Unit.transform.position;
        GotoLocation(target, Vector3.zero, 0f);
        route.Add(home);
    }

    /// <summary>Turns to the direction at the end of the walk.</summary>
    public void AddExtraNodeRotation(Vector3 direction, float delay)
    {
        endDirection = direction;
    }

    /// <summary>
    /// Walks by the offset and plays the intro, perform and exit actions there for their times;
    /// the unit is playing an action from now until they end.
    /// </summary>
    public void SetAction(Vector3 offset, JETDUnit.JETDUnitActions intro, JETDUnit.JETDUnitActions perform, JETDUnit.JETDUnitActions exit, float introTime, float performTime, float exitTime, float introSpeed, float performSpeed, float exitSpeed)
    {
        GotoLocation(Unit.transform.position + offset, offset, 0f);
        actionTime = introTime + performTime + exitTime;
        Unit.IsPlayingAction = true;
    }

    void Update()
    {
        JETDUnit u = Unit;
        if (u != null && next >= route.Count && actionTime > 0f)
        {
            u.IsPlayingAction = true;
            actionTime -= Time.deltaTime;
            if (actionTime <= 0f)
                u.IsPlayingAction = false;
        }
        if (u == null || JEEnginePause.SystemPaused || next >= route.Count || (u.health != null && u.health.IsDead))
        {
            if (u != null) u.isWalking = false;
            return;
        }
        if (u.attackSystem != null && u.attackSystem.IsAttacking && !u.attackSystem.walkAndAttack && !u.forcedToFollowPath)
        {
            u.isWalking = false;
            return;
        }
        if (startDelay > 0f)
        {
            startDelay -= Time.deltaTime;
            u.isWalking = false;
            return;
        }
        Transform mover = u.transform;
        Vector3 target = route[next];
        Vector3 step = target - mover.position;
        float move = u.walkSpeed * Time.deltaTime;
        u.isWalking = true;
        if (step.magnitude > move)
        {
            mover.position = mover.position + step.normalized * move;
            if (new Vector3(step.x, 0f, step.z).sqrMagnitude > 0.0001f)
                mover.rotation = Quaternion.LookRotation(new Vector3(step.x, 0f, step.z));
            return;
        }
        mover.position = target;
        next++;
        if (onLane)
        {
            u.LaneNode++;
            JETDPathNode.PathNodeData.JETDPathInfo fork = u.lane.locations[Mathf.Min(u.LaneNode - 1, u.lane.locations.Count - 1)].fork;
            if (fork != null && fork.path != null)
            {
                u.lane = fork.path;
                u.LaneNode = fork.nodeIndex;
                FollowPath(fork.path, false);
                return;
            }
        }
        if (next < route.Count)
            return;
        if (endDirection != Vector3.zero)
            mover.rotation = Quaternion.LookRotation(endDirection);
        u.isWalking = false;
        if (notifyAtEnd)
            u.PathCompleted(onLane ? u.lane.completion : JETDPath.OnCompletion.None);
    }

    /// <summary>
    /// The nearest point to a position on a lane's line through its locations (or its nodes when
    /// useNodes is set), the direction of the line there and the index of the point it leads to.
    /// </summary>
    public static Vector3 ClosestPointOnPath(Vector3 position, JETDPath path, out Vector3 direction, out int nodeIndex, bool useNodes = false)
    {
        var points = new List<Vector3>();
        if (useNodes)
            path.nodes.ForEach(n => points.Add(n.transform.position));
        else
            path.locations.ForEach(l => points.Add(l.pos));
        direction = Vector3.forward;
        nodeIndex = 0;
        if (points.Count == 0)
            return position;
        Vector3 best = points[0];
        float bestDistance = float.MaxValue;
        for (int i = 1; i < points.Count; i++)
        {
            Vector3 a = points[i - 1], ab = points[i] - a;
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(position - a, ab) / ab.sqrMagnitude) : 0f;
            Vector3 p = a + ab * t;
            float d = Vector3.Distance(p, position);
            if (d < bestDistance)
            {
                bestDistance = d;
                best = p;
                direction = ab.normalized;
                nodeIndex = i;
            }
        }
        return best;
    }
}
