/*
 * Marks a place in the level that a unit may use. On Start it registers itself in
 * GridManager.beacons, and its target fields decide which units qualify.
 */
using UnityEngine;


public class JETDUnitBeacon : MonoBehaviour
{
	public GameObject beaconLocation;
	public GameObject locationToGoto;
	public Globals.TargetType[] targets;
	public Globals.TargetExactType targetExactType = Globals.TargetExactType.None;
	
	[System.Serializable]
	public class Group
	{
		public Globals.TargetType excludes;
		public Globals.TargetExactType excludesExact;
	}
	
	public Group[] groupExcludes;

	void Start()
	{
		if (beaconLocation == null)
		{
			beaconLocation = gameObject;	
		}
		
		if (locationToGoto == null)
		{
			locationToGoto = gameObject;	
		}
		
		GridManager.beacons.Add(this);
	}
	
	/// <summary>
	/// A unit qualifies only if it carries an action, that action's type is in targets (when
	/// targets is non-empty), it matches no exclude pair, and its exact type matches
	/// targetExactType when that is set. For example, with targets [A, B], an action of type B
	/// passes the first check, but it still fails if an exclude pair names B with the same exact
	/// type.
	/// </summary>
	public bool BeaconUsable(JETDUnit unit)
	{
		bool used = false;
		ActionBase targetAction;
		if (Globals.GetActionOnObject(unit.gameObject, out targetAction))
		{
			if (targets != null && targets.Length > 0)
			{
				for(int i = 0;i < targets.Length;i++)
				{
					if (targetAction.TargetType == (int)targets[i])
					{
						used = true;	
					}
				}
				
				if (!used)
				{
					return false;	
				}
			}
			
			if (groupExcludes != null)
			{
				for (int gr = 0; gr < groupExcludes.Length; gr++)
				{
					// An exclude pair only rejects a unit when both the type and the exact type
					// match.
					if (targetAction.TargetType == (int)groupExcludes[gr].excludes &&
						targetAction.exactType == groupExcludes[gr].excludesExact)
					{
						return false;	
					}
				}
			}
			
			if (targetExactType != Globals.TargetExactType.None)
			{
				if (targetAction.exactType != targetExactType)
				{
					return false;	
				}
			}
			
			return true;
		}
		
		return false;
	}
}
