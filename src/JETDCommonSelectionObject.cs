/*
 * Base for selectable, upgradeable objects with a rally point and selection buttons. Subclasses
 * supply rally handling; the base merges buttons from combined objects and keeps a shared static
 * list of path-recalculation callbacks that DoRecalculate runs.
 */
using UnityEngine;
using System.Collections.Generic;
public abstract class JETDCommonSelectionObject : JEBuilderObject.UpgradeAbleObject
{
	public List<JETDCommonSelectionButton> buttons = new List<JETDCommonSelectionButton>();
	public List<JETDCommonSelectionObject> combinedObjects = new List<JETDCommonSelectionObject>();

	public System.Action onRecalculatePath;
	public abstract bool RallyClickedFromStart();
	public abstract GameObject GetRallyPoint();
	public abstract bool SetRallyPoint(Vector3 location, out bool showResponseGraphics, bool updateTroops = true, bool dragging = false);
	public static BetterList<System.Action> objectsToRecalculate = new BetterList<System.Action>();
	
	[System.NonSerialized] List<JETDCommonSelectionButton> _combinedList;
	public List<JETDCommonSelectionButton> buttonsCombined
	{
		get
		{
			// The list is built once and cached, so later edits to either list are ignored. A null
			// slot takes the button at the same index from combined objects, and the last non-null
			// one wins; each combined object needs at least as many buttons as this one.
			if (_combinedList == null)
			{
				_combinedList = new List<JETDCommonSelectionButton>();
				int i = 0;
				foreach (JETDCommonSelectionButton button in buttons)
				{
					JETDCommonSelectionButton b = button;
					if (b == null)
					{
						foreach (JETDCommonSelectionObject obj in combinedObjects)
						{
							if (obj.buttons[i] != null)
								b = obj.buttons[i];
						}
					}
					_combinedList.Add(b);
					i++;
				}
			}
			return _combinedList;
		}
	}
	public GameObject rallyPoint;
	public static void DoRecalculate()
	{
		foreach (System.Action a in JETDCommonSelectionObject.objectsToRecalculate)
		{
			if (a != null)
				a();
		}
	}
	
	public virtual void OnSelected(bool focus)
	{
		if (SelectionEvent != null)
			SelectionEvent(focus);
	}
	public void ConnectRecalculation()
	{
		// Stores the delegate as it is now; reassigning onRecalculatePath later leaves the
		// registered entry unchanged.
		if (!JETDCommonSelectionObject.objectsToRecalculate.Contains(onRecalculatePath))
			JETDCommonSelectionObject.objectsToRecalculate.Add(onRecalculatePath);
	}
	public Vector3 CurrentRallyPoint()
	{
		if (rallyPoint != null)
			return rallyPoint.transform.position;
		return gameObject.transform.position;
	}
	public System.Action<bool> SelectionEvent;
}
