/*
 * Keeps the level's two square grids and a static registry of battlefield objects, and answers the
 * placement, path and range questions that use them. World positions become squares through
 * TileSelector, and the block and unblock methods flip IsWall on the square found. The instance
 * block methods also record on the square which blocked locations hold it, so freeing one leaves
 * it walled while others remain. Singleton, beacons and the registry are static: Awake must run
 * before any static grid query, and ClearAllStaticReferences empties them. Range queries take a
 * list that BetterTargets fills from the registry, then filter it and sort it by distance to the
 * origin.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's grid. grid holds the squares that buildings block; pathGrid holds the squares that
/// units may walk, null where there is no path. Objects on the battlefield register by target
/// type with their radius, and the range queries search them.
/// </summary>
public class GridManager : MonoBehaviour
{
    /// <summary>
    /// GetGrid maps HeroGrid to pathGrid and anything else to grid.
    /// </summary>
    public enum GridSquareType
    {
        NormalGrid,
        HeroGrid,
    }

    /// <summary>An object on the battlefield, as a sphere of its radius around its position.</summary>
    public class SphereObject
    {
        public GameObject gameObject;
        public float radius;
        /// <summary>
        /// Set by RemoveObject, so a sphere still held in a list filled earlier is skipped by
        /// FindAllInRange after it leaves the registry.
        /// </summary>
        public bool removed;

        public ActionBase GetActions()
        {
            // Looks on the object and then its parents; null when none has an ActionBase.
            ActionBase action;
            Globals.GetActionOnObject(gameObject, out action);
            return action;
        }
    }

    /// <summary>
    /// A* over a grid of squares: a square may be entered when it is walkable, diagonals only
    /// when both squares beside them are and no wall stands on the way round, and no wall stands
    /// between two squares.
    /// </summary>
    public class MySolver
    {
        /// <summary>
        /// Indexed [x, y]; At treats null entries like unwalkable squares.
        /// </summary>
        public GridSquare[,] SearchSpace;

        public MySolver(GridSquare[,] searchSpace)
        {
            SearchSpace = searchSpace;
        }

        /// <summary>
        /// Returns null for squares that are out of bounds, empty or unwalkable, so callers need
        /// only one null check.
        /// </summary>
        GridSquare At(int x, int y)
        {
            if (x < 0 || y < 0 || x >= SearchSpace.GetLength(0) || y >= SearchSpace.GetLength(1))
                return null;
            GridSquare s = SearchSpace[x, y];
            return s != null && s.IsWalkable() ? s : null;
        }

        /// <summary>The squares from start to end, both included, or null when there is no way.</summary>
        public LinkedList<GridSquare> Search(Vector2 start, Vector2 end)
        {
            // The int casts truncate toward zero, so (3.7, 2.2) is square (3, 2).
            GridSquare from = At((int)start.x, (int)start.y), to = At((int)end.x, (int)end.y);
            if (from == null || to == null)
                return null;
            // cost holds the best known distance from the start. open is scanned in full each step
            // for the least cost plus straight-line estimate, so each step takes time in
            // proportion to its size.
            var cost = new Dictionary<GridSquare, float> { { from, 0f } };
            var cameFrom = new Dictionary<GridSquare, GridSquare>();
            var open = new List<GridSquare> { from };
            var closed = new HashSet<GridSquare>();
            while (open.Count > 0)
            {
                GridSquare current = open[0];
                foreach (GridSquare s in open)
                    if (cost[s] + Estimate(s, to) < cost[current] + Estimate(current, to))
                        current = s;
                // The goal is tested when it is picked from open, not when it is first reached.
                if (current == to)
                {
                    var path = new LinkedList<GridSquare>();
                    // Walks cameFrom back from the goal; the start has no entry, so TryGetValue
                    // sets s to null and ends the loop. AddFirst gives start-to-end order, and a
                    // search whose start is its end returns that one square.
                    for (GridSquare s = to; s != null; cameFrom.TryGetValue(s, out s))
                        path.AddFirst(s);
                    return path;
                }
                open.Remove(current);
                closed.Add(current);
                // dx = dy = 0 yields current itself, which is already closed and so skipped.
                for (int dx = -1; dx <= 1; dx++)
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        GridSquare next = At(current.X + dx, current.Y + dy);
                        if (next == null || closed.Contains(next) || !current.LinkPassable(next))
                            continue;
                        GridSquare a = At(current.X + dx, current.Y), b = At(current.X, current.Y + dy);
                        // For a diagonal, both squares beside it must be walkable and linked on
                        // both sides, so a path never cuts a corner: (2,2) to (3,3) needs (3,2)
                        // and (2,3).
                        if (dx != 0 && dy != 0 && (a == null || b == null || !current.LinkPassable(a) || !current.LinkPassable(b) || !a.LinkPassable(next) || !b.LinkPassable(next)))
                            continue;
                        // A straight step costs 1 and a diagonal step about the square root of 2.
                        float c = cost[current] + (dx != 0 && dy != 0 ? 1.4142f : 1f);
                        float known;
                        // Closed squares are skipped above, so a cheaper way found later to a
                        // closed square is ignored.
                        if (cost.TryGetValue(next, out known) && known <= c)
                            continue;
                        cost[next] = c;
                        cameFrom[next] = current;
                        if (!open.Contains(next))
                            open.Add(next);
                    }
            }
            return null;
        }

        static float Estimate(GridSquare a, GridSquare b)
        {
            return Vector2.Distance(a.pos, b.pos);
        }
    }

    /// <summary>
    /// Set in Awake; the static grid methods dereference it.
    /// </summary>
    public static GridManager Singleton;
    public static List<JETDUnitBeacon> beacons = new List<JETDUnitBeacon>();

    /// <summary>
    /// Read only by SetSize, so it must be set before SetSize runs.
    /// </summary>
    public bool allBlockedFromStart;
    public bool loadedData;
    public float averageSearchTime;
    public GridSquare[,] grid = new GridSquare[0, 0];
    public GridSquare[,] pathGrid = new GridSquare[0, 0];

    /// <summary>
    /// One list per target type, kept until ClearAllStaticReferences.
    /// </summary>
    static readonly Dictionary<Globals.TargetType, List<SphereObject>> objects = new Dictionary<Globals.TargetType, List<SphereObject>>();

    void Awake()
    {
        Singleton = this;
    }

    /// <summary>Makes the grids: every square of grid free (walled when allBlockedFromStart), pathGrid empty.</summary>
    public void SetSize(int sizeX, int sizeY)
    {
        // Replaces both arrays, dropping the old squares and their blocked locations; pathGrid is
        // left with every entry null.
        grid = new GridSquare[sizeX, sizeY];
        pathGrid = new GridSquare[sizeX, sizeY];
        for (int x = 0; x < sizeX; x++)
            for (int y = 0; y < sizeY; y++)
                grid[x, y] = new GridSquare { X = x, Y = y, IsWall = allBlockedFromStart };
    }

    public static void ClearAllStaticReferences()
    {
        objects.Clear();
        beacons.Clear();
        Singleton = null;
    }

    public static GridSquare[,] GetGrid(GridSquareType type)
    {
        // Needs Singleton set.
        return type == GridSquareType.HeroGrid ? Singleton.pathGrid : Singleton.grid;
    }

    static bool Square(Vector3 pos, GridSquare[,] grid, out GridSquare square)
    {
        Vector2 p = TileSelector.GetGridPositionFromPosition(pos);
        square = null;
        // p is compared as floats before the cast, so -0.5 is rejected rather than truncated into
        // square 0.
        if (grid == null || p.x < 0f || p.y < 0f || p.x >= grid.GetLength(0) || p.y >= grid.GetLength(1))
            return false;
        square = grid[(int)p.x, (int)p.y];
        return square != null;
    }

    public static bool GetSquare(Vector3 pos, out GridSquare square)
    {
        return Square(pos, Singleton.grid, out square);
    }

    /// <summary>
    /// Unlike GetSquare, this reads pathGrid and takes a grid position directly.
    /// </summary>
    public static bool TryGetSquare(Vector2 gridPos, out GridSquare square)
    {
        GridSquare[,] grid = Singleton.pathGrid;
        square = null;
        if (gridPos.x < 0f || gridPos.y < 0f || gridPos.x >= grid.GetLength(0) || gridPos.y >= grid.GetLength(1))
            return false;
        square = grid[(int)gridPos.x, (int)gridPos.y];
        return square != null;
    }

    /// <summary>Off the grid, without a square, or walled.</summary>
    public static bool IsLocationBlocked(Vector3 pos, GridSquare[,] grid)
    {
        GridSquare square;
        // Off-grid and empty squares count as blocked, while CanStay is false for them, so the two
        // are not opposites.
        return !Square(pos, grid, out square) || square.IsWall;
    }

    public static bool CanStay(Vector3 pos, GridSquare[,] grid)
    {
        GridSquare square;
        return Square(pos, grid, out square) && square.CanStay;
    }

    /// <summary>
    /// Sets IsWall without touching blockedLocations; a later UnBlockLocation(location) on grid
    /// resets IsWall from that list alone.
    /// </summary>
    public static void BlockLocation(Vector3 pos, GridSquare[,] grid)
    {
        GridSquare square;
        if (Square(pos, grid, out square))
            square.IsWall = true;
    }

    public static void UnBlockLocation(Vector3 pos, GridSquare[,] grid)
    {
        GridSquare square;
        if (Square(pos, grid, out square))
            square.IsWall = false;
    }

    /// <summary>Walls the square of the location on the grid, and on the path grid too when asked.</summary>
    public void BlockLocation(ActionBase.BlockedLocation location, bool pathGridToo)
    {
        GridSquare square;
        if (Square(location.Position, grid, out square))
        {
            square.blockedLocations.Add(location);
            square.IsWall = true;
        }
        // The location is listed only on grid; pathGrid gets a bare wall, which
        // UnBlockLocation(location) does not clear.
        if (pathGridToo)
            BlockLocation(location.Position, pathGrid);
    }

    /// <summary>Frees the square of the location on the grid once nothing else blocks it.</summary>
    public void UnBlockLocation(ActionBase.BlockedLocation location)
    {
        GridSquare square;
        if (!Square(location.Position, grid, out square))
            return;
        // Removes one equal entry, so a location added twice keeps the square walled after one
        // removal.
        square.blockedLocations.Remove(location);
        square.IsWall = square.blockedLocations.Count > 0;
    }

    /// <summary>The centre of the nearest free block of size squares across (from its corner square) within distance squares, searched ring by ring.</summary>
    public static Vector3 GetClosestFreeSquareAround(Vector3 pos, int distance, GridSquare[,] grid, out bool found, int size = 1)
    {
        Vector2 p = TileSelector.GetGridPositionFromPosition(pos);
        // Rings go by the larger of the x and y offsets: ring 0 is the square itself, ring 1 its
        // eight neighbours. Each ring loops over its whole square and skips the inside, and the
        // first free block in dx-then-dy order wins.
        for (int ring = 0; ring <= distance; ring++)
            for (int dx = -ring; dx <= ring; dx++)
                for (int dy = -ring; dy <= ring; dy++)
                {
                    if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy)) != ring)
                        continue;
                    int x = (int)p.x + dx, y = (int)p.y + dy;
                    bool free = true;
                    // The block covers x to x+size-1 and y to y+size-1, so the ring square is its
                    // lower corner.
                    for (int i = 0; i < size && free; i++)
                        for (int j = 0; j < size && free; j++)
                        {
                            Vector3 at = TileSelector.GridPositionToWorldPosition(x + i, y + j);
                            free = !IsLocationBlocked(at, grid) && CanStay(at, grid);
                        }
                    if (free)
                    {
                        found = true;
                        // Shifts by size-1 half squares on x and z: size 2 with spacing 2 adds 1
                        // unit to each. Height stays that of the input.
                        Vector3 centre = TileSelector.GridPositionToWorldPosition(x, y) + new Vector3(size - 1, 0f, size - 1) * (Globals.GridSpacing * 0.5f);
                        centre.y = pos.y;
                        return centre;
                    }
                }
        found = false;
        // With nothing free, the input position comes back unchanged.
        return pos;
    }

    /// <summary>Points every half square along the line, at most max of them.</summary>
    public static List<Vector3> GetLinePositions(Vector3 from, Vector3 to, int max)
    {
        var points = new List<Vector3>();
        // Steps are the distance over half a square, capped by max, at least 1. Both ends are
        // included, so 5 units at spacing 2 gives 5 steps and 6 points, and max of 0 or less still
        // gives two points.
        int steps = Mathf.Max(1, Mathf.Min(max, (int)(Vector3.Distance(from, to) / (Globals.GridSpacing * 0.5f))));
        for (int i = 0; i <= steps; i++)
            points.Add(Vector3.Lerp(from, to, (float)i / steps));
        return points;
    }

    /// <summary>The nearest beacon the unit may use, or null.</summary>
    public static JETDUnitBeacon FindClosestBeacon(JETDUnit unit)
    {
        JETDUnitBeacon best = null;
        // Ties keep the earlier beacon in the list.
        foreach (JETDUnitBeacon b in beacons)
            if (b != null && b.BeaconUsable(unit) && (best == null || Vector3.Distance(b.beaconLocation.transform.position, unit.transform.position) < Vector3.Distance(best.beaconLocation.transform.position, unit.transform.position)))
                best = b;
        return best;
    }

    public static SphereObject AddObject(Globals.TargetType type, GameObject obj, float radius)
    {
        List<SphereObject> list;
        // Lists are made on first use. Adding the same object twice gives two spheres.
        if (!objects.TryGetValue(type, out list))
            objects[type] = list = new List<SphereObject>();
        var sphere = new SphereObject { gameObject = obj, radius = radius };
        list.Add(sphere);
        return sphere;
    }

    public static void RemoveObject(Globals.TargetType type, GameObject obj)
    {
        List<SphereObject> list;
        if (!objects.TryGetValue(type, out list))
            return;
        // FindAll copies the matches first, so removing from list inside the loop is allowed.
        foreach (SphereObject s in list.FindAll(s => s.gameObject == obj))
        {
            s.removed = true;
            list.Remove(s);
        }
    }

    /// <summary>Fills targets with the registered objects of the types whose bits are set.</summary>
    public static void BetterTargets(int targetTypes, BetterList<SphereObject> targets)
    {
        targets.Clear();
        // Type t is bit 1 << (int)t, as Globals.SetupBits builds it: Infantry and Building give 2
        // | 4 = 6. Destroyed and inactive objects are left out when filling.
        foreach (KeyValuePair<Globals.TargetType, List<SphereObject>> pair in objects)
            if ((targetTypes & (1 << (int)pair.Key)) != 0)
                foreach (SphereObject s in pair.Value)
                    if (s.gameObject != null && s.gameObject.activeInHierarchy)
                        targets.Add(s);
    }

    static float Distance(SphereObject target, GameObject origin, bool onlyXZ)
    {
        Vector3 d = target.gameObject.transform.position - origin.transform.position;
        if (onlyXZ)
            d.y = 0f;
        // Distance to the sphere's surface; below zero when the origin lies inside the radius.
        return d.magnitude - target.radius;
    }

    /// <summary>Whether no ground lies between the origin and the target.</summary>
    static bool InSight(GameObject origin, GameObject target)
    {
        Vector3 from = origin.transform.position, to = target.transform.position;
        RaycastHit hit;
        // Only the terrain layer blocks sight, along the line between the two transforms.
        return !Physics.Raycast(new Ray(from, to - from), out hit, Vector3.Distance(from, to), 1 << Globals.TerrainLayer);
    }

    /// <summary>The targets within range of the origin, nearest first, at most maxCount of them when above zero.</summary>
    public static BetterList<SphereObject> FindAllInRange(BetterList<SphereObject> targets, GameObject origin, float range, bool checkSight = false, int maxCount = 0, bool onlyXZ = false)
    {
        var found = new List<SphereObject>();
        foreach (SphereObject s in targets)
            if (!s.removed && s.gameObject != null && s.gameObject != origin && Distance(s, origin, onlyXZ) <= range && (!checkSight || InSight(origin, s.gameObject)))
                found.Add(s);
        // The comparer measures both distances again on every comparison.
        found.Sort((a, b) => Distance(a, origin, onlyXZ).CompareTo(Distance(b, origin, onlyXZ)));
        var result = new BetterList<SphereObject>();
        // maxCount of zero or less means no cap.
        foreach (SphereObject s in found)
            if (maxCount <= 0 || result.size < maxCount)
                result.Add(s);
        return result;
    }

    public static SphereObject FindClosestInRange(BetterList<SphereObject> targets, GameObject origin, float range, bool checkSight, bool onlyXZ)
    {
        // A cap of 1 keeps only the nearest.
        BetterList<SphereObject> found = FindAllInRange(targets, origin, range, checkSight, 1, onlyXZ);
        return found.size > 0 ? found[0] : null;
    }

    public static bool IsObjectInRange(BetterList<SphereObject> targets, GameObject origin, GameObject target, float range, bool checkSight)
    {
        // True only when target is among targets and passes the same range and sight tests.
        foreach (SphereObject s in FindAllInRange(targets, origin, range, checkSight))
            if (s.gameObject == target)
                return true;
        return false;
    }
}
