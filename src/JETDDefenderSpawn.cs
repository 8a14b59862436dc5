/*
 * Spawns and manages a building's defender units, keeping them grouped around a rally point. The
 * rally point is clamped to the building's range and, when requireRallyOnPath is set, moved close
 * to a level path. Upgrade copies a level group's prefabs, spawn positions, count and range into
 * the fields that Update and Spawn read, and a research group can replace the level groups. Update
 * spawns on a productionSpeed timer until aliveDefenders reaches maxDefenders, and repositions
 * everything if the building moves while checkForMovement is set. Spawn registers each unit in
 * activeUnits, wires its attack callbacks to TargetLimits, OnTargetKilled and OnTargetOutOfRange,
 * and hooks its death event so OnDefenderDestroy can undo the counts.
 */
using UnityEngine;
using System.Collections.Generic;

public class JETDDefenderSpawn : JETDCommonSelectionObject
{
	/// <summary>
	/// Shared across every instance: incremented in Spawn and decremented in OnDefenderDestroy.
	/// </summary>
	public static int totalAlive = 0;

	/// <summary>
	/// Per-level settings that Upgrade copies into the spawner's own defenderPrefab, spawnPos,
	/// maxDefenders and range fields.
	/// </summary>
	[System.Serializable] 
	public class DefenderGroup
	{
		public GameObject[] defenderPrefab;
		public GameObject[] spawnPos;
		public float range = 10;
		public int maxDefenders = 1;

		public GameObject[] DefenderPrefabs
		{
			get { return defenderPrefab; }
		}
		public float Range
		{
			get { return range; }
		}
		public GameObject[] SpawnPositions
		{
			get { return spawnPos; }
		}
		public int MaxDefenders
		{
			get { return maxDefenders; }
		}
	}

	public JEBuilderObject builderObject;
	public JETDDefenderSpawn.DefenderGroup[] levelGroups;
	public JETDDefenderSpawnResearchGroup researchCompletedLevelGroup;
	/// <summary>
	/// The research group's groups are used only when one is assigned and its Check passes; that
	/// group may in turn defer to its own chained group.
	/// </summary>
	public DefenderGroup[] LevelGroups
	{
		get
		{
			if(researchCompletedLevelGroup == null || !researchCompletedLevelGroup.Check()) {
				return levelGroups;
			} else {
				return researchCompletedLevelGroup.LevelGroups;
			}
		}
	}
	/// <summary>
	/// Keeps a later OnEnable from instantiating again, since rallyPoint is replaced by the created
	/// instance.
	/// </summary>
	private bool createdRally = false;
	public JEBuilderObject statObject;

    public bool requireRallyOnPath = true;
    /// <summary>
    /// Start delay given to a unit sent back to the rally point after it kills its target.
    /// </summary>
    public float returnOnKill = 3;
	public float spreadFactorRangeOfDefenders = 1.2F;
	public bool useRallyPointRangeLimiting = true;
	/// <summary>
	/// Added to the attack range in TargetLimits and OnTargetOutOfRange while rally point limiting
	/// is on.
	/// </summary>
	public float rangeAroundRallyPoint = 10;

	public float range = 10;
	public int maxDefenders = 2;

	public GameObject[] defenderPrefab;
	public GameObject[] spawnPos;

	/// <summary>
	/// Order matters: a unit's index here picks its slot in defenderFormations.
	/// </summary>
	private BetterList<JETDUnit> activeUnits = new BetterList<JETDUnit>();
	public List<GameObject> defenderFormations = null;


	[ShowOnly]
	public int aliveDefenders = 0;
	[ShowOnly]
	public int spawned = 0;

	public float productionSpeed = 5.0f;

	public bool spawnAllOnEnable = false;
    /// <summary>
    /// Index of the path found nearest the building; SpawnWithPath gives every new unit this path.
    /// </summary>
    private int lastSelectedPath = 0;
	/// <summary>
	/// Countdown to the next spawn; it starts at zero, so the first Update with a free slot spawns
	/// at once.
	/// </summary>
	private float time;

	private void OnEnable()
	{
		// Stays disabled until the level is set up, so a later OnEnable is needed before Update
		// runs.
		if(!JETDLevelDetails.EverythingSetup) {
			enabled = false;
			return;
		}

		lastSuccessfulPlacement = gameObject.transform.position;
		// The prefab reference is swapped for a hidden child instance at the building's position.
		if(rallyPoint != null && !createdRally) {
			rallyPoint = (GameObject)GameObject.Instantiate(rallyPoint, Vector3.zero, Quaternion.identity);
			rallyPoint.transform.parent = gameObject.transform;
			rallyPoint.transform.localPosition = Vector3.zero;
			rallyPoint.SetActive(false);
			createdRally = true;
			bool response;
            SetRallyPoint(rallyPoint.transform.position, out response, true);
        }
		// Then moves the rally point onto the nearest path, overriding the position just set.
		SetRallyPointOnPathAndPosition();
        if (spawnAllOnEnable) {
            // Fills from the current unit count up to maxDefenders at random spawn positions.
            for (int i = activeUnits.size; i < maxDefenders; ++i) {
                SpawnWithPath(spawnPos[UnityEngine.Random.Range(0, spawnPos.Length)].transform.position, true);
            }
            UpdateAllUnitPositions();
        }
    }

    #region Rally Point.

    public void SetRallyPointOnPathAndPosition()
    {
        bool response;
        JETDPath p;
        JETDPath closestPath = null;
        int trashInt;
        int i = 0;
		float minDist = float.MaxValue;
		Vector3 currentPos = transform.position;
		// Scans paths by index until GetNext fails, keeping the one whose closest point is nearest
		// on XZ. rallyPointDirection is overwritten on each pass, so the call below recomputes it
		// for the chosen path.
		while(JETDLevelDetails.GetNext(i, out p)) {
			float tempMin = JEExtensions.DistanceXZ(JETDFindClosestPath.ClosestPointOnPath(currentPos, p, out rallyPointDirection, out trashInt), currentPos);
            if (tempMin < minDist) {
                closestPath = p;
				minDist = tempMin;
                lastSelectedPath = i;
			}
			++i;
		}
        if (closestPath == null) {
			Debug.LogError("No path found for defender hut " + gameObject.name);
        }
        SetRallyPoint(JETDFindClosestPath.ClosestPointOnPath(transform.position, closestPath, out rallyPointDirection, out trashInt), out response, true);
    }

    public override GameObject GetRallyPoint()
    {
        return rallyPoint;
    }

    #endregion

    #region building functions / upgrading.

    /// <summary>
    /// The rally point marker is visible only while the building has focus.
    /// </summary>
    public override void OnSelected(bool focus)
    {
        if (rallyPoint != null) {
            rallyPoint.SetActive(focus);
        }
        base.OnSelected(focus);
    }

    public override void Upgrade(int currentLevel, JEBuilderObject.UpgradeAbleObject lastLevel)
    {
        if(currentLevel == 0) {
            lastSuccessfulPlacement = gameObject.transform.position;
        }

        // Levels past the last group reuse that group's settings and keep the existing units.
        if (currentLevel >= LevelGroups.Length) {
            int key = LevelGroups.Length - 1;
            defenderPrefab = LevelGroups[key].DefenderPrefabs;
            maxDefenders = LevelGroups[key].MaxDefenders;
            spawnPos = LevelGroups[key].SpawnPositions;
            range = LevelGroups[key].Range;
            Debug.Log(gameObject.name + " defenderSpawn is already upgraded to the max");
            return;
        }
        defenderPrefab = LevelGroups[currentLevel].DefenderPrefabs;
        maxDefenders = LevelGroups[currentLevel].MaxDefenders;
        spawnPos = LevelGroups[currentLevel].SpawnPositions;
        range = LevelGroups[currentLevel].Range;
        // Level 0 only loads settings. Higher levels replace each live unit with a new one at the
        // same position, then top up to the new maxDefenders; for example, 2 units with a new max
        // of 3 gives 2 replacements plus 1 fresh spawn.
        if (currentLevel != 0) {
            // The list is copied and cleared first because SpawnWithPath adds the replacements to
            // activeUnits while the old units are iterated.
            BetterList<JETDUnit> temp = new BetterList<JETDUnit>();
            temp.AddRange(activeUnits);
            activeUnits.Clear();
            foreach (JETDUnit unit in temp) {
                if (unit != null) {
                    SpawnWithPath(unit.transform.position, false);
                    unit.SetDeathType(Globals.DamageType.DontRegister);
                    unit.OnDeath();
                    unit.GetHealth().ForceDead(Globals.DamageType.DontRegister);
                }
            }
            for(int j = activeUnits.size; j < maxDefenders; ++j) {
                SpawnWithPath(spawnPos[UnityEngine.Random.Range(0, spawnPos.Length)].transform.position, true);
            }
            UpdateAllUnitPositions();
        }
    }

    public override float Range()
    {
        return range;
    }

    private void OnDisable()
    {
        // Disabling the building hides the marker and removes every unit.
        if (rallyPoint != null) {
            rallyPoint.SetActive(false);
        }
        KillAllUnits();
    }

    public void KillAllUnits()
    {
        foreach (JETDUnit unit in activeUnits) {
            if (unit != null) {
                unit.SetDeathType(Globals.DamageType.DontRegister);
                unit.OnDeath();
                unit.GetHealth().ForceDead(Globals.DamageType.DontRegister);
            }
        }
        activeUnits.Clear();
    }

    #endregion

    public bool checkForMovement = false;

	private Vector3 lastPosition = Vector3.zero;
	private void Update ()
	{
        if(JEEnginePause.SystemPaused) {
            return;
        }
		// Movement above 0.1 units (squared distance over 0.01) re-places the rally point and
		// regroups units. lastPosition starts at zero, so the first check fires unless the
		// building sits at the origin.
		if(checkForMovement && Vector3.SqrMagnitude(gameObject.transform.position - lastPosition) > 0.01F) {
            bool response = false;
            if (requireRallyOnPath) {

                SetRallyPointOnPathAndPosition();
            } else {
                SetRallyPoint(transform.position, out response, true);
            }
            UpdateAllUnitPositions();
            lastPosition = gameObject.transform.position;
		}

		// While full, the countdown is frozen. The spawn that fills the last slot resets time to
		// productionSpeed, so after a death a replacement waits the full interval, e.g. 5 seconds.
		if(aliveDefenders >= maxDefenders) {
			return;
		}

		time -= Time.deltaTime;

		if(time <= 0)
		{
			time = productionSpeed;
			SpawnWithPath(spawnPos[Random.Range(0, spawnPos.Length)].transform.position, true);
            UpdateAllUnitPositions();

        }
	}

	public void SpawnWithPath(Vector3 spawnPos, bool forcePath)
	{
		JETDPath p;
        // Uses the path chosen by SetRallyPointOnPathAndPosition, with a random prefab from the
        // current level.
        JETDLevelDetails.GetNext(lastSelectedPath, out p);
        Spawn(defenderPrefab[Random.Range(0, defenderPrefab.Length)], spawnPos, p, forcePath);
	}

    public override bool RallyClickedFromStart()
    {
        return false;
    }

	public void Spawn(GameObject unitPrefab, Vector3 spawnLocation, JETDPath path, bool forcePath)
	{
		// Spawn unit and move to rally point.
		GameObject spawnObj = Assets.Scripts.System.Common.JERecyclePool.Create(unitPrefab, spawnLocation, Quaternion.identity);
		// Rotate it randomly around the up axis.
		spawnObj.transform.rotation *= Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);

		// Limits the unit's path search to the one given path before pointing it at the rally
		// point.
		JETDFindClosestPath followPath = JESearchExtension.GetCachedComponentInChildren<JETDFindClosestPath>(spawnObj);
		followPath.paths = new JETDPath[] { path };
		followPath.NewPathCheck(rallyPoint.transform.position);

		spawnObj.SetActive(true);

		// Special cases. 
		if(spawnObj.GetComponent<JETDUnitFlightController>() != null) {
			spawnObj.GetComponent<JETDUnitFlightController>().center = rallyPoint;
		}

		JETDUnit unit = spawnObj.GetComponent<JETDUnit>();

		// Hands the attack system this spawner's callbacks, so targeting is confined to the
		// building's range and rally area.
		if(unit.attackSystem != null) {
			unit.attackSystem.OnTargetOutOfRange = OnTargetOutOfRange;
			unit.attackSystem.OnTargetKilled = OnTargetKilled;
			unit.attackSystem.LimitingTargets = TargetLimits;
		}

		float startDelay = 0;
		// Units spawned with forcePath false, as during an upgrade, wait 1 before moving; the
		// positive delay also sets GotoLocation's last flag.
		if(!forcePath) {
			startDelay = 1;
		}

		activeUnits.Add(unit);
		++spawned;
		++aliveDefenders;
		++totalAlive;

		SendUnitToPoint(unit, rallyPoint.transform.position, rallyPointDirection, startDelay);
		if (forcePath) {
			unit.ForceFollowPath(forcePath);
		}

		ActionBase action;
		Globals.GetActionOnObject(spawnObj, out action);
		// Removing before adding keeps a single subscription when a pooled object is reused.
		action.OnDeathEventDestroy -= OnDefenderDestroy;
		action.OnDeathEventDestroy += OnDefenderDestroy;
	}

	/// <summary>
	/// Sends every unit, with no delay, to lastSuccessfulPlacement, the last rally position
	/// accepted with updateTroops.
	/// </summary>
	void UpdateAllUnitPositions()
	{
		foreach(JETDUnit unit in activeUnits) {
			SendUnitToPoint(unit, lastSuccessfulPlacement, rallyPointDirection);
		}
	}

	#region Targeting.

	

	/// <summary>
	/// Cache for TargetLimits; it is rebuilt at most every half second of wall-clock UTC time, so
	/// pausing and time scale don't affect the interval.
	/// </summary>
	BetterList<GridManager.SphereObject> inRange;
	bool getNewTargetLimits = true;
	System.DateTime lastCheck = System.DateTime.UtcNow;
	BetterList<GridManager.SphereObject> targets = new BetterList<GridManager.SphereObject>();

	/// <summary>
	/// Returns targets of targetTypes within the building's stat range plus attackRange, narrowed
	/// to rangeAroundRallyPoint plus attackRange around the rally point while limiting is on.
	/// Example: stat range 10, attack range 2 and rally range 10 give a radius of 12 around both
	/// centres. The cache ignores the arguments, so every caller within the same half second gets
	/// the first caller's list.
	/// </summary>
	private BetterList<GridManager.SphereObject> TargetLimits(int targetTypes, float attackRange)
	{
		if(!getNewTargetLimits) {
			if((System.DateTime.UtcNow - lastCheck).TotalSeconds > 0.5) {
				getNewTargetLimits = true;
				lastCheck = System.DateTime.UtcNow;
			}
		}

		if(getNewTargetLimits) {
			targets.Clear();
			GridManager.BetterTargets(targetTypes, targets);
			inRange = GridManager.FindAllInRange(targets, gameObject, statObject.Range() + attackRange);

			if(useRallyPointRangeLimiting) {
				inRange = GridManager.FindAllInRange(inRange, rallyPoint, rangeAroundRallyPoint + attackRange);
			}
			getNewTargetLimits = false;
		}

		return inRange;
	}

	#endregion

	#region Rally Point.

	Vector3 lastSuccessfulPlacement = Vector3.zero;
	Vector3 rallyPointDirection = Vector3.zero;

	/// <summary>
	/// Clamps the location to statObject.Range of the building on XZ. If the path grid reports the
	/// spot not blocked, it is kept as is. Otherwise, with requireRallyOnPath, the spot must lie
	/// within GridSpacing of a path. Setting invalidPosition true ends that search and accepts the
	/// spot.
	/// </summary>
	public override bool SetRallyPoint(Vector3 location, out bool showResponseGraphics, bool updateTroops = true, bool dragged = false)
	{
        showResponseGraphics = true;
		// Clamp rally in the range.
		Globals.UpdateHeight(ref location);

		JETDPath p;
		int i = 0;

		Vector3 localPosition = location - gameObject.transform.position;
		localPosition.y = 0;
        float magnitude = localPosition.magnitude;
		localPosition.Normalize();

		// Example: with range 10, a spot 15 away on XZ becomes the point 10 away in the same
		// direction.
		if(JEExtensions.DistanceXZ(location, gameObject.transform.position) > (statObject.Range())) {
			location = (localPosition * statObject.Range() * 1F) + gameObject.transform.position;
            magnitude = statObject.Range();
            Globals.UpdateHeight(ref location);
		}

        // Check that our position is valid.
        bool invalidPosition = false;

        rallyPointDirection = Vector3.zero;
   
        int trashInt;
        int numberOflocationUpdates = 0;

        if (!GridManager.IsLocationBlocked(location, GridManager.Singleton.pathGrid)) {
            invalidPosition = true;
        } else if (requireRallyOnPath) { 
            do {                       
                Vector3 roughLocation = Vector3.zero;
                float mindist = float.MaxValue;

                while (JETDLevelDetails.GetNext(i, out p)) {
                    Vector3 pointOnPath = JETDFindClosestPath.ClosestPointOnPath(location, p, out rallyPointDirection, out trashInt);
                    float dist = JEExtensions.DistanceXZ(pointOnPath, location);
                    if (dist < mindist) {
                        mindist = dist;
                        roughLocation = pointOnPath;
                    }
                    ++i;
                }

                // Too far from every path: the first time, the spot moves to GridSpacing from the
                // nearest path point and the scan restarts. A second miss returns false. Example:
                // GridSpacing 2 and a spot 5 from a path gives a spot 2 from it, which the next
                // pass accepts.
                if (mindist > Globals.GridSpacing) {
                } else {
                    invalidPosition = true;
                    break;
                }

                if (!invalidPosition) {
                    if (numberOflocationUpdates == 0) {
                        i = 0;
                        Vector3 closest = location - roughLocation;
                        location = roughLocation + (closest.normalized * Globals.GridSpacing);
                        ++numberOflocationUpdates;
                    } else {
						return false;
                    }
                }
            } while (invalidPosition == false); 
        }

		// Rechecked because moving toward a path can push the spot back outside the range.
		if(JEExtensions.DistanceXZ(location, gameObject.transform.position) > (statObject.Range())) {
			return false;
		}

        // A location within 0.01 of the current placement returns early without moving units or
        // the marker.
        if (updateTroops && (JEExtensions.DistanceXZ(location, lastSuccessfulPlacement) < 0.01F)) {
            return true;
        }

		if(updateTroops) {

			foreach(var unit in activeUnits) {
				SendUnitToPoint(unit, location, rallyPointDirection, 0);
			}
			// Every unit gets its destination before any is forced onto its path.
			foreach(var unit in activeUnits) {
				unit.ForceFollowPath(true);
			}

			rallyPoint.transform.position = lastSuccessfulPlacement = location;
		}

		// Without updateTroops only the marker moves; lastSuccessfulPlacement keeps the old spot.
		rallyPoint.transform.position = location;
		return true;
	}

	/// <summary>
	/// Offsets the location by the unit's formation slot, or else by a random point within
	/// maxDefenders times spreadFactorRangeOfDefenders. spaceIndex is 0 for one defender, 1 for two
	/// and 3 for three or more. With three alive, the unit at index i takes entry 3 + i, which
	/// needs at least six entries.
	/// </summary>
	public void SendUnitToPoint(JETDUnit unit, Vector3 location, Vector3 direction, float startDelay = 0)
	{
		JETDFindClosestPath find = JESearchExtension.GetCachedComponentInChildren<JETDFindClosestPath>(unit.gameObject);

		Vector2 localPos = Vector2.zero;
		bool foundLocalPos = false;

		int spaceIndex = 0;
		if(aliveDefenders > 1) {
			spaceIndex = 1;
		}
		if(aliveDefenders > 2) {
			spaceIndex = 3;
		}

		if(defenderFormations != null && defenderFormations.Count >= spaceIndex + aliveDefenders) {
			for(int i = 0; i < activeUnits.size; ++i) {
				if(unit == activeUnits[i]) {
					localPos.x = defenderFormations[spaceIndex + i].transform.localPosition.x;
					localPos.y = defenderFormations[spaceIndex + i].transform.localPosition.z;
					foundLocalPos = true;
					break;
				}
			}
		}

		if(!foundLocalPos) {
			localPos = UnityEngine.Random.insideUnitCircle * maxDefenders * spreadFactorRangeOfDefenders;
		}

		Vector3 goLocation = location + new Vector3(localPos.x, 0, localPos.y);

		Globals.UpdateHeight(ref goLocation);

		find.GotoLocation(goLocation, direction, startDelay, startDelay > 0 ? true : false);
    }

	#endregion	

	#region Unit Calls.

	/// <summary>
	/// Waits returnOnKill before heading back to the rally point.
	/// </summary>
	public void OnTargetKilled(JETDUnit unit)
	{
		SendUnitToPoint(unit, lastSuccessfulPlacement, rallyPointDirection, returnOnKill);
	}

	/// <summary>
	/// A unit whose target leaves the rally area or the building's range goes home. Otherwise it
	/// chases the target, and the chase point is clamped to statObject.Range from the building.
	/// </summary>
	public void OnTargetOutOfRange(Vector3 targetPos, JETDUnit unit)
	{
		// An always-attacking unit drops its target instead of being moved.
		if(unit.attackSystem != null && unit.attackSystem.alwaysAttack) {
			// This should be impossible.
			unit.attackSystem.OnTargetDestroyed();
			return;
		}

		float range = 0;
		if(unit.attackSystem != null) {
			range = unit.attackSystem.calculatedAttackRange;
		}

		// If the target moved outside of our range limits, send back to the rally point.
		if(useRallyPointRangeLimiting && JEExtensions.DistanceXZ(targetPos, rallyPoint.transform.position) > rangeAroundRallyPoint + range) {
			SendUnitToPoint(unit, lastSuccessfulPlacement, rallyPointDirection);
			return;
		}

		if(JEExtensions.DistanceXZ(targetPos, gameObject.transform.position) > statObject.Range() + range) {
			SendUnitToPoint(unit, lastSuccessfulPlacement, rallyPointDirection);
			return;
		}


		// If we are not returning, follow the unit.
		JETDFindClosestPath path;

		float distToPos = JEExtensions.DistanceXZ(gameObject.transform.position, targetPos);

		Vector3 v1 = targetPos - unit.transform.position;
		float magnitude = v1.magnitude;
		v1.Normalize();

		path = JESearchExtension.GetCachedComponentInChildren<JETDFindClosestPath>(unit.gameObject);

		// Example: with range 10, a target 14 away gives a chase point 10 from the building toward
		// the target.
		if(distToPos > statObject.Range()) {
			Vector3 pos = (targetPos - gameObject.transform.position);
			pos.Normalize();
			targetPos = (pos * statObject.Range()) + gameObject.transform.position;
		}

        Globals.UpdateHeight(ref targetPos);
        path.FollowTargetAndReturn(targetPos);
		
	}

	#endregion

	/// <summary>
	/// Undoes Spawn's bookkeeping. It unsubscribes, lowers both counts, clears two attack
	/// callbacks, removes the unit and regroups the rest, so units listed after it shift formation
	/// slots.
	/// </summary>
	public void OnDefenderDestroy(GameObject defender)
	{
		ActionBase action;
		Globals.GetActionOnObject(defender, out action);
		action.OnDeathEventDestroy -= OnDefenderDestroy;

		--aliveDefenders;
		--totalAlive;
		JETDUnit unit = defender.GetComponent<JETDUnit>();
		if(unit.attackSystem != null) {
			unit.attackSystem.OnTargetOutOfRange = null;
			unit.attackSystem.LimitingTargets = null;
		}

		activeUnits.Remove(defender.GetComponent<JETDUnit>());

		foreach(JETDUnit troop in activeUnits) {
			SendUnitToPoint(troop, lastSuccessfulPlacement, rallyPointDirection);
		}
	}

}
