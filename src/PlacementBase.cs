using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places a building on the grid: it covers buildingSize squares (turned a quarter when rotated)
/// around its position, and blocks them once placed.
/// </summary>
public class PlacementBase : MonoBehaviour
{
    public Vector2 buildingSize = Vector2.one;
    public bool placeOnStartUp;
    public bool rotated;
    public float height = 2f;
    public List<Vector3> locationsToBlock = new List<Vector3>();

    readonly List<ActionBase.BlockedLocation> blocked = new List<ActionBase.BlockedLocation>();

    void Start()
    {
        if (placeOnStartUp)
            Place(true);
    }

    /// <summary>Snaps the building onto whole squares and finds the squares it covers.</summary>
    public void ReCalculatePosition()
    {
        float s = Globals.GridSpacing;
        int sx = (int)(rotated ? buildingSize.y : buildingSize.x), sy = (int)(rotated ? buildingSize.x : buildingSize.y);
        Vector3 pos = transform.position;
        int cornerX = Mathf.RoundToInt(pos.x / s - sx * 0.5f), cornerZ = Mathf.RoundToInt(pos.z / s - sy * 0.5f);
        transform.position = new Vector3((cornerX + sx * 0.5f) * s, pos.y, (cornerZ + sy * 0.5f) * s);
        locationsToBlock.Clear();
        for (int i = 0; i < sx; i++)
            for (int j = 0; j < sy; j++)
                locationsToBlock.Add(new Vector3((cornerX + i + 0.5f) * s, pos.y, (cornerZ + j + 0.5f) * s));
    }

    /// <summary>Whether every square it covers is free; recalculate first finds them again.</summary>
    public bool PlacementOk(bool recalculate = true)
    {
        if (recalculate || locationsToBlock.Count == 0)
            ReCalculatePosition();
        GridSquare[,] grid = GridManager.GetGrid(GridManager.GridSquareType.NormalGrid);
        return locationsToBlock.TrueForAll(p => !GridManager.IsLocationBlocked(p, grid));
    }

    /// <summary>Blocks the squares, when they are free or when forced.</summary>
    public bool Place(bool force)
    {
        if (!PlacementOk() && !force)
            return false;
        UnBlockSpace();
        foreach (Vector3 p in locationsToBlock)
        {
            var location = new ActionBase.BlockedLocation(p, height);
            blocked.Add(location);
            GridManager.Singleton.BlockLocation(location, true);
        }
        return true;
    }

    public void UnBlockSpace()
    {
        foreach (ActionBase.BlockedLocation location in blocked)
        {
            GridManager.Singleton.UnBlockLocation(location);
            GridManager.UnBlockLocation(location.Position, GridManager.Singleton.pathGrid);
        }
        blocked.Clear();
    }
}
