using UnityEngine;

/// <summary>
/// Converts between world positions and grid squares of Globals.GridSpacing; square (x, y)
/// covers x * spacing to (x + 1) * spacing on the world's x and z.
/// </summary>
public static class TileSelector
{
    public static Vector2 GetGridPositionFromPosition(Vector3 position)
    {
        return new Vector2(Mathf.Floor(position.x / Globals.GridSpacing), Mathf.Floor(position.z / Globals.GridSpacing));
    }

    /// <summary>The centre of a square, at height 0.</summary>
    public static Vector3 GridPositionToWorldPosition(int x, int y)
    {
        return new Vector3((x + 0.5f) * Globals.GridSpacing, 0f, (y + 0.5f) * Globals.GridSpacing);
    }

    public static Vector3 SnapPositionToGridCenter(Vector3 position)
    {
        Vector2 p = GetGridPositionFromPosition(position);
        Vector3 centre = GridPositionToWorldPosition((int)p.x, (int)p.y);
        centre.y = position.y;
        return centre;
    }

    /// <summary>The centre of the square under a screen position, seen through the game camera; false when the view misses the ground.</summary>
    public static bool ScreenPointOnGridPosition(Vector3 screenPos, out Vector3 gridPos)
    {
        Camera cam = JESwitchCamera.activeGameCamera != null ? JESwitchCamera.activeGameCamera : Camera.main;
        gridPos = Vector3.zero;
        if (cam == null)
            return false;
        Ray ray = cam.ScreenPointToRay(screenPos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 10000f, 1 << Globals.TerrainLayer))
            gridPos = SnapPositionToGridCenter(hit.point);
        else if (ray.direction.y < 0f)
            gridPos = SnapPositionToGridCenter(ray.GetPoint(-ray.origin.y / ray.direction.y));
        else
            return false;
        return true;
    }

    public static bool PositionCompareGrid(Vector3 a, Vector3 b)
    {
        return GetGridPositionFromPosition(a) == GetGridPositionFromPosition(b);
    }
}
