/*
 * Lets one object in a set be the active one. Enabling it deactivates every other member of its
 * group, renames each of them "inactive" and restores its own recorded name. It then reparents the
 * configured objects under their placement parents and restarts the parent's Animation. OnValidate
 * keeps group links two-way in the editor.
 */
using UnityEngine;
using System.Collections.Generic;


public class JETDUnitBIPSwitch  : MonoBehaviour
{
	[System.Serializable]
	public class switchgroup
	{
		public GameObject[] objectsToMove;
		public GameObject placementParent;
	}
	
	public List<JETDUnitBIPSwitch> group;
	public List<switchgroup> moves = new List<switchgroup>();
	/// <summary>
	/// Set once from the object's name, before OnEnable can rename the object, so later enables can
	/// restore it.
	/// </summary>
	private string startingName = string.Empty;
	private bool recoredName;

	void Awake()
	{
		if (!recoredName)
		{
			startingName = gameObject.name;
			recoredName = true;
		}
	}

	void OnValidate()
	{
		if (group == null)
		{
			group = new List<JETDUnitBIPSwitch>();	
		}
		
		// A switch must not list itself, or OnEnable would deactivate and rename its own object.
		if (group.Contains(this))
		{
			group.Remove(this);
		}	
		
		// Adds this switch to each listed peer's group, so enabling either side deactivates the
		// other.
		foreach (JETDUnitBIPSwitch temp in group)
		{
			if (temp != null && temp.group != null)
			{
				if (!temp.group.Contains(this))
				{
					temp.group.Add(this);
				}
			}
		}
		
	}

	void OnEnable()
	{
		foreach (JETDUnitBIPSwitch s in group)
		{
			s.gameObject.SetActive(false);
			// Called directly so the peer records its starting name before it is renamed, even if
			// Unity has not run its Awake yet.
			s.Awake();
			s.gameObject.name = "inactive";
		}
		
		Awake();
		
		gameObject.name =  startingName;
		
		foreach (switchgroup group in moves)
		{
			foreach (GameObject o in group.objectsToMove)
			{
				// The local position is kept across the reparent, so the object takes the same
				// offset under the new parent, while scale and rotation are reset.
				Vector3 pos = o.transform.localPosition;
				o.transform.parent = group.placementParent.transform;
				o.transform.localPosition = pos;
				o.transform.localScale = Vector3.one;
				o.transform.localRotation = Quaternion.identity;
			}
		}
		
		// Disabling and then re-enabling the parent's Animation component restarts it with the
		// newly active child.
		gameObject.transform.parent.GetComponent<Animation>().enabled = false;
		gameObject.transform.parent.GetComponent<Animation>().enabled = true;
	}


}
