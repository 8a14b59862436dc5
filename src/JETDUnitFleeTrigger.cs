/*
 * Each frame, finds units of the chosen target types within radius of this object and asks one
 * matching flee controller on each of them to flee from dangerLocation.
 */
using UnityEngine;

public class JETDUnitFleeTrigger : MonoBehaviour
{
	public GameObject dangerLocation;

	[Header("Only trigger flee on certain types")]
	public Globals.TargetType[] targets;
	private int targetTypes;
	public float radius = 1;
	public JETDPath.PathType typeOfFleePath = JETDPath.PathType.Flee;
	public Globals.TargetExactType targetExactType = Globals.TargetExactType.None;


	BetterList<GridManager.SphereObject> sTargets = new BetterList<GridManager.SphereObject>();

	void Awake()
	{
		// Turns the target list into a bit mask once, for the per-frame target query.
		targetTypes = Globals.SetupBits(targets);	
	}

	void Start()
	{

	}
	
	// Update is called once per frame
	void Update()
	{
		GridManager.BetterTargets(targetTypes, sTargets);

		BetterList<GridManager.SphereObject> unitsInRange = GridManager.FindAllInRange(sTargets, gameObject, radius, false);
		foreach (GridManager.SphereObject target in unitsInRange)
		{
			TriggerFlee(target.gameObject);
		}		
	}
	
	/// <summary>
	/// Skips objects without an action and, when targetExactType is set, those of another exact
	/// type. Only the first flee controller whose path type matches is triggered, and any
	/// controller matches when typeOfFleePath is None.
	/// </summary>
	void TriggerFlee (GameObject target)
	{
		ActionBase action;
		
		if (Globals.GetActionOnObject(target, out action))
		{
			if (targetExactType != Globals.TargetExactType.None)
			{
				if (action.exactType != targetExactType)
				{
					return;	
				}
			}
			
			JETDUnit unit = action.gameObject.GetComponent<JETDUnit>();
			if (unit != null)
			{
				foreach (JETDUnitFleeController fc in unit.fleeControllers)
				{
					if (typeOfFleePath == JETDPath.PathType.None || 
						fc.getEscapePaths == typeOfFleePath)
					{
						// Falls back to this object as the danger the first time it is needed, and
						// keeps that for later calls.
						if (dangerLocation == null)
						{
							dangerLocation = gameObject;	
						}
						fc.TriggerFlee(dangerLocation);
						break;
					}
				}
			}
		}
	}
}
