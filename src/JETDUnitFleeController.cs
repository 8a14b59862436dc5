/*
 * Makes a unit run to the start of an escape path and then follow that path. OnEnable picks the
 * path and starts a grid search toward its first point. Update waits out any flee-start animation,
 * hands the found route to the unit's JETDFindClosestPath, and once the unit is near the path
 * start puts it on the path. TriggerFlee is the entry point that enables or re-aims the
 * controller.
 */
using UnityEngine;
using System.Collections.Generic;

public class JETDUnitFleeController : MonoBehaviour
{
	[Header("Flee controller is active if the gameobject is active")]
	public JETDPath.PathType getEscapePaths;
	public List<JETDPath> escapePaths = new List<JETDPath>();
	public OnTriggerInteraction onFleeStarted;
	public AnimationClip fleeStartAnimation;
	public float fleeStartTime;
	private float fleeStartedTime;

	private JETDUnitPlayerController.Searcher internalGridSearcher = new JETDUnitPlayerController.Searcher();
	public JETDUnit unitToControl;
	public Vector3 lastGotoLocation = Vector3.zero;
	[ShowOnly]
	public JETDPath escapePathFound;
	public GameObject dangerObject;

	[System.NonSerialized]
	private float fleeTime;
	public float fleeRetriggerDuration = 3f;
	[System.NonSerialized]
	private bool pathSearched = false;
	[System.NonSerialized]
	private bool onPath = false;
	/// <summary>
	/// Set when the object itself went inactive, so that the OnEnable caused by reactivation
	/// cancels itself instead of starting a flee; TriggerFlee clears it.
	/// </summary>
	private bool hasBeenDisabled = false;

	public bool forcedPath = true;
	public bool findNewPaths = true;

	void OnEnable()
	{
		if (hasBeenDisabled)
		{
			hasBeenDisabled = false;
			enabled = false;
			return;
		}

		// With findNewPaths on, the serialized list is replaced by the level's paths of the chosen
		// type.
		if (getEscapePaths != JETDPath.PathType.None && findNewPaths)
		{
			escapePaths = JETDLevelDetails.GetPathsByType(getEscapePaths);
		}
	
		float tooClose = float.MaxValue;
		Vector3 unitPosition = unitToControl.transform.position;
		JETDPath best = null;
		float closestAngle = 90;
		foreach (JETDPath p in escapePaths)
		{
			// This vector points from the path start to the unit, so a small angle to the danger
			// vector means the path start lies on the far side of the unit from the danger. For
			// example, with the danger at (0,0,10) and the unit at the origin, a path at (0,0,-5)
			// gives an angle of 0° and is kept, while one at (0,0,5) gives 180° and is skipped.
			Vector3 vectorToPoint = unitPosition - p.locations[0].pos;
			float distanceToPath = Vector3.SqrMagnitude(vectorToPoint);

			if (dangerObject != null)
			{
				Vector3 dangerVector = dangerObject.transform.position - unitPosition;
				Vector3 angleRight = Vector3.Cross(Vector3.up, dangerVector);
				float angle = Vector3.Angle(vectorToPoint, dangerVector);
				float sign = Mathf.Sign(Vector3.Dot(vectorToPoint, angleRight));
				float signedAngle = sign * angle;

				// Only the absolute value of the signed angle is tested, so paths beyond 90° on
				// either side are skipped.
				if (Mathf.Abs(signedAngle) > closestAngle)
				{
					continue;	
				}
			}
			
			// Among the kept paths, the one whose start is nearest by squared distance wins.
			if (tooClose > distanceToPath)
			{
				tooClose = distanceToPath;
				best = p;
			}
		}
		
		// When no escape path lies away from the danger, the first one is taken.
		if (best == null && escapePaths.Count > 0)
		{
			best = escapePaths[0];
		}

		if (fleeStartTime > 0 && fleeStartAnimation != null)
		{
			fleeStartedTime = fleeStartTime;
			// Tells the finder to go to the unit's current spot, so the unit holds still while the
			// flee-start animation plays.
			GetFinder().GotoLocation(unitPosition, Vector3.zero, 0, true);
			unitToControl.TransitionManager.AddTransition(new Assets.Scripts.Base.AnimationTransition(Assets.Scripts.Base.AnimationTransition.Transitions.FleeStart, gameObject.gameObject.GetComponent<Animation>()[fleeStartAnimation.name], fleeStartTime, 0.1f), true);
			unitToControl.TransitionManager.TransitionToState(Assets.Scripts.Base.AnimationTransition.Transitions.FleeStart, false, true);

		}

		if (best != null)
		{
			// Restarts the clock that TriggerFlee compares with fleeRetriggerDuration.
			fleeTime = 0;
			onFleeStarted.Trigger();
			escapePathFound = best;
			lastGotoLocation = best.locations[0].pos;
			internalGridSearcher.SearchPath(transform.position, best.locations[0].pos, false);
			pathSearched = true;
		}
		else
		{
			escapePathFound = null;
			enabled = false;
		}
	}

	/// <summary>
	/// Ignored once the unit is on the escape path. If the controller is already running, the
	/// danger is updated but the path is only chosen again after fleeRetriggerDuration seconds (3
	/// by default) since the last choice. Otherwise enabling the controller runs OnEnable.
	/// </summary>
	public void TriggerFlee (GameObject location)
	{
		if (onPath)
		{
			return;
		}

		if (enabled)
		{
			dangerObject = location;
			if (fleeTime > fleeRetriggerDuration)
			{
				OnEnable();
			}
		}
		else
		{
			dangerObject = location;
			hasBeenDisabled = false;
			enabled = true;
		}
	}

	void OnValidate()
	{
		if (unitToControl == null)
		{
			unitToControl = gameObject.GetComponent<JETDUnit>();	
		}
	}

	void OnDisable()
	{
		// Only records a deactivated object, not a plain disable of this component.
		if (!gameObject.activeInHierarchy)
		{
			hasBeenDisabled = true;
		}
	
		enabled = false;
		pathSearched = false;
		onPath = false;
	}

	JETDFindClosestPath GetFinder()
	{
		return unitToControl.gameObject.GetCachedComponentInChildren<JETDFindClosestPath>();
	}
	// Update is called once per frame
	void Update()
	{
		// While the flee-start countdown runs, the state is held and no movement or timing
		// happens.
		if (fleeStartedTime > 0)
		{
			fleeStartedTime -= Time.deltaTime;
			unitToControl.TransitionManager.TransitionToState(Assets.Scripts.Base.AnimationTransition.Transitions.FleeStart, false, true);
			return;
		}

		fleeTime += Time.deltaTime;
	
		// Once on the path, the controller stays idle while unit.lane compares equal to
		// forcedPath, and disables itself when it does not.
		if (onPath && unitToControl.lane == forcedPath)
		{
			return;	
		}
		else if (onPath && unitToControl.lane != forcedPath)
		{
			enabled = false;
			return;
		}

		// Nothing is steered while the unit plays an action or its finder refuses a path change.
		if (unitToControl.IsPlayingAction || GetFinder().ChangeCurrentPath == false)
		{
			return;	
		}

		if (pathSearched && internalGridSearcher.CompletedSearch(transform.position))
		{
			pathSearched = false;
			if (internalGridSearcher.foundPath == false)
			{
			}
			else
			{
				GetFinder().GotoLocation(internalGridSearcher.funnelPath);
				
				if (forcedPath)
				{
					unitToControl.ForceFollowPath(forcedPath);
				}	
			}
			
			if (internalGridSearcher.foundPath && internalGridSearcher.GotoLocationChanged)
			{
				lastGotoLocation = internalGridSearcher.GoalLocation;
			}
		}

		JETDUnit unit = unitToControl;

		if (pathSearched == false)
		{
			// Within a quarter of a grid cell (in XZ) of the path start, the unit is switched onto
			// the escape path at node 0.
			if (JEExtensions.DistanceXZ(unitToControl.transform.position, lastGotoLocation) <= Globals.GridSpacing * 0.25f)
			{
				if (escapePathFound != null)
				{
					JETDUnit closestUnit = unit;
					if (closestUnit != null)
					{
						JETDFindClosestPath f = closestUnit.gameObject.GetCachedComponentInChildren<JETDFindClosestPath>();
						closestUnit.SetNewPathAndStartNode(escapePathFound, 0);
						closestUnit.ForceFollowPath(forcedPath);
					}
				}
			
				onPath = true;
			}
			lastGotoLocation.y = unit.Destination().y;

			// If the unit's destination has drifted more than a quarter cell from the goal, a new
			// search is started toward the goal.
			if (JEExtensions.DistanceXZ(unit.Destination(), lastGotoLocation) > Globals.GridSpacing * 0.25f)
			{
				internalGridSearcher.SearchPath(unitToControl.transform.position, lastGotoLocation, false);
				pathSearched = true;
			}
		}
	}
}
