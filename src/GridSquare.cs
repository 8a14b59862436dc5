/*
 * One cell of the pathfinding grid. It tracks occupying GameObjects, blocked locations and shared
 * attack locations, wall links to up to four neighbouring squares, and a blocked flag. Changes to
 * occupants and to the blocked flag are reported through delegates. Walls are stored on both
 * sides: PlaceWall records the wall on this square and on the linked one, and RemoveWall clears
 * both unless told to handle only this side. LinkPassable combines the destructable flag and the
 * wall links to decide whether moving to a neighbour is allowed.
 */
using UnityEngine;
using System.Collections.Generic;

public class GridSquare : IPathNode
{
    public enum GridChange { Added, Removed }
	public delegate void ModifiedOccupants(GridSquare g, GameObject changed, GridChange changeType);
	public delegate void ModifiedState(GridSquare g, bool blocked);

	public ModifiedOccupants OnModified;
	public ModifiedState OnBlocked;

    // setter & getter to update vec value simultaneously, set anywhere, used
    // for spatial grid
    private int _x = 0;
    public int X
    {
        get
        {
            return _x;
        }
        // Either setter rewrites both pos components, so pos stays in step with X and Y whichever
        // one is set.
        set
        {
            _x = value;
            pos.x = _x;
            pos.y = _y;
        }
    }
    private int _y = 0;
    public int Y
    {
        get
        {
            return _y;
        }
        set
        {
            _y = value;
            pos.x = _x;
            pos.y = _y;
        }
    }

    // a vector2 containing the position, used for spatial grid
    public Vector2 pos = new Vector2();

    // flag indicating the tile has a wall (quick determination of which path algorithm to use)
    public bool HasSquareWall { get; set; }

    // determines if the tile is destructable anymore.
    public bool Destructable { get; set; }

	public float light;
	#region Check collisions
	public BetterList<GameObject> occupants = new BetterList<GameObject>();
    public List<ActionBase.BlockedLocation> blockedLocations = new List<ActionBase.BlockedLocation>();
    public List<ActionBase.AttackLocation> sharedAttackLocations = new List<ActionBase.AttackLocation>();

    public bool CanStay = true;

    private bool blocked = false;
	public bool IsWall
	{
		get { return blocked; }
		set
		{
			// The callback fires only when the value actually changes, and it runs before blocked
			// is updated, so a handler reading IsWall still sees the old value.
			if (blocked != value)
			{
				if (OnBlocked != null)
					OnBlocked(this, value);
			}
			blocked = value;
		}
	}

	public bool IsOccupied	{ get { return occupants.size > 0; } }
	public int Occupants	{ get { return occupants.size; } }

	// Add an occupant to the square (can be anything)
	public void AddOccupant(GameObject obj)
	{
		occupants.Add(obj);
        if (OnModified != null)
            OnModified(this, obj, GridChange.Added);
	}

	// Remove the specified occupant from the square
	public void RemoveOccupant(GameObject obj)
	{
		// Scans from the end and removes only the first match it finds, so a GameObject added
		// twice keeps one entry. OnModified is raised even when obj was not present.
		for (int i = occupants.size - 1; i >= 0; --i)
		{
			if (occupants[i] == obj)
			{
				occupants.RemoveAt(i);
				break;
			}
		}

        if (OnModified != null)
            OnModified(this, obj, GridChange.Removed);
	}
    #endregion // Check collisions

    #region Check walls
    public float Height
    {
        get
        {
            // Starts at 0, so a square with no blocked locations, or with only negative heights,
            // reports 0.
            float blockHeight = 0f;

            for (int i = 0; i < blockedLocations.Count; ++i)
            {
                blockHeight = Mathf.Max(blockHeight, blockedLocations[i].Height);
            }

            return blockHeight;
        }
    }
    /// <summary>
    /// Slot i of wallOnSide and slot i of walls belong together: the neighbour across a wall and
    /// the wall object itself.
    /// </summary>
    public GridSquare[] wallOnSide = new GridSquare[4];
    public GameObject[] walls = new GameObject[4];
    public void RemoveWall(GameObject wall, bool removeOnlyThis = false)
    {
        bool hasWallRemained = false;
        for (int i = 0; i < 4; i++)
        {
            // Every slot holding this wall is cleared. Unless removeOnlyThis is set, the neighbour
            // in that slot is told to clear its own side with removeOnlyThis true, which stops the
            // recursion after one step.
            if (walls[i] == wall)
            {
                if (removeOnlyThis == false)
                {
                    wallOnSide[i].RemoveWall(wall, true);
                }
                wallOnSide[i] = null;
                walls[i] = null;
            }
            else if (walls[i] != null)
            {
                hasWallRemained = true;
            }
        }

        // HasSquareWall is cleared only when no slot still holds some other wall.
        if (hasWallRemained == false)
        {
            HasSquareWall = false;
        }
    }

    public ActionBase.AttackLocation GetWallAttackLocationFromBlockedPosition()
    {
        // Returns the first shared attack location whose position maps back to this very square.
        // Returns null when none does or when GetSquare fails.
        for (int i = 0; i < sharedAttackLocations.Count; i++)
        {
            GridSquare square;
            if (GridManager.GetSquare(sharedAttackLocations[i].Position, out square) == true)
            {
                if (square == this)
                {
                    return sharedAttackLocations[i];
                }
            }
        }
        return null;
    }

    public ActionBase.AttackLocation GetWallAttackLocation(GridSquare linked)
    {
        // Finds the slot linked to the given neighbour, then looks for a shared attack location
        // whose owner's GameObject is that slot's wall. Returns null when there is no match.
        for (int i = 0; i < 4; i++)
        {
            if (wallOnSide[i] == linked)
            {
                for (int j = 0; j < sharedAttackLocations.Count; j++)
                {
                    if (walls[i] == sharedAttackLocations[j].Owner.gameObject)
                    {
                        return sharedAttackLocations[j];
                    }
                }
            }
        }
        return null;
    }

    public bool PlaceWall(GridSquare linked, GameObject wall)
    {
        for (int i = 0; i < 4; i++)
        {
            // Takes the first free slot here and the first free slot on linked. If all four of
            // linked's slots are taken, nothing is changed and false is returned.
            if (wallOnSide[i] == null)
            {
                {
                    bool placed = false;
                    for (int j = 0; j < 4; j++)
                    {
                        if (linked.wallOnSide[j] == null)
                        {
                            linked.wallOnSide[j] = this;
                            linked.walls[j] = wall;
                            linked.HasSquareWall = true;
                            placed = true;
                            break;
                        }
                    }

                    if (placed == false)
                    {
                        return false;
                    }
                }

                wallOnSide[i] = linked;
                walls[i] = wall;
                HasSquareWall = true;
                return true;
            }
        }
        // Also false when all four slots on this square are full.
        return false;
    }

    public bool HasWallTo(GridSquare linked)
    {
        for (int i = 0; i < 4; i++)
        {
            // Empty slots hold null, so a null argument matches any free slot.
            if (wallOnSide[i] == linked)
            {
                return true;
            }
        }
        return false;
    }

    #endregion // Check walls

    #region JPS
    public bool IsWalkable()
	{
		return !IsWall;
	}

    public bool LinkPassable(GridSquare node)
    {
        // A destructable square blocks every link regardless of walls. A square without walls
        // passes to any neighbour; otherwise it passes only to neighbours it has no wall to.
        if (Destructable)
        {
            return false;
        }

        if (HasSquareWall == false)
        {
            return true;
        }

        return !HasWallTo(node);
    }
    #endregion // JPS
}
