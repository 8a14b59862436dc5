using System;
using UnityEngine;

/// <summary>
/// The RTS camera and pointer. The camera looks down on its zero position from a height that
/// grows with the zoom level. A dragged selection follows the pointer on the grid until the
/// pointer is let go. A tap, a press let go where it was pressed while nothing is dragged, selects
/// the placed building on that square through the builder menu. Before the pointer acts on its
/// touch area, inputBlock's handlers, which see both its presses and its releases, may each take
/// the touch for themselves.
/// </summary>
public class MouseRts : MonoBehaviour
{
    public Camera cam;
    public Transform target;
    public JEMultiTouchArea touchArea;
    public bool allowSelectionChange = true;
    public bool AllowZoom = true;
    public float currentZoomLevel;
    public float height = 20f;

    public event Func<JEMultiTouchArea, bool> inputBlock;

    PlacementBase selected;
    bool dragging, wasPushed;
    GameObject dragged;
    Vector3 pushedAt, lastAt;
    Vector3 zeroPosition;

    Camera Cam
    {
        get { return cam != null ? cam : JESwitchCamera.activeGameCamera != null ? JESwitchCamera.activeGameCamera : Camera.main; }
    }

    public PlacementBase CurrentSelection()
    {
        return selected;
    }

    /// <summary>Selects a building, to be dragged with the pointer when dragging is set.</summary>
    public void SetSelectedObject(PlacementBase obj, bool dragging)
    {
        if (!allowSelectionChange && obj != selected && selected != null)
            return;
        selected = obj;
        this.dragging = dragging && obj != null;
    }

    public void SetDraggedObject(GameObject obj, Collider collider)
    {
        dragged = obj;
    }

    /// <summary>The point of the ground under a screen position: the terrain, else the plane at height 0.</summary>
    public Vector3 ConvertScreenPosToWorld(Vector3 screenPos)
    {
        Ray ray = Cam.ScreenPointToRay(screenPos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 10000f, 1 << Globals.TerrainLayer))
            return hit.point;
        float t = ray.direction.y != 0f ? -ray.origin.y / ray.direction.y : 0f;
        return ray.GetPoint(Mathf.Max(0f, t));
    }

    public Vector3 ConvertScreenPosToGridPos(Vector3 screenPos)
    {
        return TileSelector.SnapPositionToGridCenter(ConvertScreenPosToWorld(screenPos));
    }

    public void ForceCameraZoomLevel(float level)
    {
        currentZoomLevel = level;
        PlaceCamera();
    }

    public void SetZeroPosition(Vector3 pos)
    {
        zeroPosition = pos;
        PlaceCamera();
    }

    void PlaceCamera()
    {
        if (Cam == null)
            return;
        Vector3 offset = new Vector3(0f, height, -height * 0.5f) * (1f + currentZoomLevel);
        Cam.transform.position = zeroPosition + offset;
        Cam.transform.rotation = Quaternion.LookRotation(-offset);
    }

    public void RunUpdate()
    {
        Update();
    }

    void Update()
    {
        if (touchArea != null && inputBlock != null)
            foreach (Func<JEMultiTouchArea, bool> handler in inputBlock.GetInvocationList())
                if (handler(touchArea))
                    return;
        bool pushed = Input.GetMouseButton(0) || (touchArea != null && touchArea.isPushed);
        Vector3 screen = touchArea != null && touchArea.isPushed && touchArea.currentTouch != null ? (Vector3)touchArea.currentTouch.pos : Input.mousePosition;
        if (pushed && !wasPushed)
            pushedAt = screen;
        if (!pushed && wasPushed && lastAt == pushedAt && !dragging)
        {
            Vector3 ground = ConvertScreenPosToWorld(pushedAt);
            PlacementBase tapped = Array.Find(FindObjectsOfType<PlacementBase>(), p => p.locationsToBlock.Exists(l => TileSelector.PositionCompareGrid(l, ground)));
            if (tapped != null)
                JEBuilderMenu.Active.SetSelectedObject(tapped);
        }
        wasPushed = pushed;
        lastAt = screen;
        if (!dragging || selected == null)
            return;
        if (!pushed)
        {
            dragging = false;
            return;
        }
        selected.transform.position = ConvertScreenPosToGridPos(screen);
        selected.ReCalculatePosition();
    }
}
