using UnityEngine;

/// <summary>
/// A selectable building without troops of its own: it has no rally point.
/// </summary>
public class JETDBuilding : JETDCommonSelectionObject
{
    public override bool RallyClickedFromStart()
    {
        return false;
    }

    public override GameObject GetRallyPoint()
    {
        return null;
    }

    public override bool SetRallyPoint(Vector3 location, out bool showResponseGraphics, bool updateTroops = true, bool dragging = false)
    {
        showResponseGraphics = false;
        return false;
    }
}
