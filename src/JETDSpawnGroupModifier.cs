/*
 * Builds a tiered set of waves for a JETDSpawnSystem from unit prefabs ranked by strength.
 * Generate makes sure a child spawn system exists, keeps or destroys the previous wave objects
 * according to whole-wave and per-lane locks, then builds one spawn group per path for each
 * unlocked wave. Those paths are either the default paths or the ones listed in the wave's
 * lane-specific entries. PopulateLane fills a group's lane nodes by moving a time cursor through
 * the wave length, picking units by weighted chance within strength limits read from curves, and
 * spacing them by unit strength spread across all lanes. Per-lane lock handling reads the previous
 * run's spawn group lists by position, so it relies on paths being visited in the same order as
 * last time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class JETDSpawnGroupModifier : MonoBehaviour
{
    public JETDSpawnSystem generatedSpawnSystem;
    /// <summary>
    /// Scales the limit curve outputs into strength units and normalises calculatedValue; an upper
    /// curve value of 0.3 gives a cap of 300 with the default 1000.
    /// </summary>
    public float maxStrength = 1000.0f;
    public JETDWarningDisplay warningPrefab;
    /// <summary>
    /// Each connector whose paths include a path generated for a wave is added, once, to that
    /// wave's warning list.
    /// </summary>
    public List<WarningLocationPathConnector> allWarningPathConnectors;

    public GameObject[] defaultPrefabs;
    /// <summary>
    /// CalculateStrength keeps this sorted by calculatedStrength, lowest first, and PopulateLane's
    /// limit counting depends on that order; probability and groupSize are set by hand and carried
    /// over on recalculation.
    /// </summary>
    public List<UnitStrength> unitsInOrderOfStrength = new List<UnitStrength>();
    /// <summary>
    /// Used with integer Random.Range, whose maximum is exclusive, so 0 and 10 roll 0 to 9; a roll
    /// of 0 still yields one spawn before the group ends.
    /// </summary>
    public int groupSizeMin;
    public int groupSizeMax = 10;
    public JETDPath[] defaultPaths;
    /// <summary>
    /// Divides the delay between spawns, so doubling it halves the gaps and roughly doubles the
    /// unit count per wave.
    /// </summary>
    public float difficultyFactor = 100;


    /// <summary>
    /// All three curves are evaluated at the wave index plus the wave's progress, so wave 3 (index
    /// 2) halfway through reads x = 2.5.
    /// </summary>
    public AnimationCurve difficultyCurve;
    public AnimationCurve strengthUpperLimitCurve;
    public AnimationCurve strengthLowerLimitCurve;
    /// <summary>
    /// Default length of each generated lane; a lane-specific entry can override it.
    /// </summary>
    public float waveLength = 40;


    /// <summary>
    /// One entry per generated wave, holding its locks and lane-specific settings.
    /// </summary>
    public Wave[] waves;

    public int levels
    {
        get
        {
            // With no waves configured Generate builds an empty wave array.
            if (waves == null)
                return 0;
            return waves.Length;
        }
    }

    void Start()
    {
    }

    public void DisplayLanes(bool force = false)
    {
    }

    /// <summary>
    /// Add prefab units here, within a couple of seconds it creates a spawn system for you with this kind of
    /// evenly more difficult waves which you can tweak as you like.
    /// </summary>
    public void Generate()
    {
        // Only rebuilt when empty, so a hand-tuned list survives repeated generation.
        if (unitsInOrderOfStrength.Count <= 0)
            CalculateStrength(defaultPrefabs, unitsInOrderOfStrength);

        // The spawn system is created as a child of this object the first time and reused
        // afterwards.
        if (generatedSpawnSystem == null)
        {
            var obj = new GameObject();
            obj.transform.parent = gameObject.transform;
            obj.name = "Generated SpawnSystem";
            obj.AddMissingComponent<JETDSpawnSystem>();
            generatedSpawnSystem = obj.GetComponent<JETDSpawnSystem>();
        }

        generatedSpawnSystem.prefabDefaultWarningDisplay = warningPrefab;

        // New slots start empty, and the old entries are copied over them below so their settings
        // and any kept wave objects survive.
        var newWaves = new JETDSpawnSystem.Wave[levels];
        for (int i = 0; i < levels; i++)
        {
            newWaves[i] = new JETDSpawnSystem.Wave();
        }

        //CLEAN UP OLD
        {
            // Removes old wave objects past the new wave count, and those in waves where neither
            // the whole wave nor any lane is locked.
            var I = 0;
            if (generatedSpawnSystem.waves != null)
                foreach (var oldWave in generatedSpawnSystem.waves)
                {
                    if (oldWave.wave)
                    {
                        if (I >= newWaves.Length || (!waves[I].locked && !waves[I].AnyLocked))
                        {
                            DestroyImmediate(oldWave.wave.gameObject);
                            oldWave.wave = null;
                        }
                    }
                    if (I < newWaves.Length)
                        newWaves[I] = oldWave;
                    I++;
                }
        }

        generatedSpawnSystem.waves = newWaves;

        for (int i = 0; i < levels; i++)
        {
            // A locked wave keeps its old object and group lists untouched; only its entry in the
            // new array is refreshed.
            if (waves[i].locked)
                continue;

            GameObject thisWave = null;
            JETDSpawnGroupWave thisWaveData = null;
            // A fresh wave object is built unless some lane is locked and the old wave still
            // exists; in that case the old object is reused so locked lanes keep their groups.
            // A fresh wave has no old lanes to keep, so all its lanes are generated.
            var anyLocked = waves[i].AnyLocked && generatedSpawnSystem.waves[i].wave != null;
            if (!anyLocked)
            {
                thisWave = new GameObject();
                thisWave.transform.parent = generatedSpawnSystem.gameObject.transform;
                thisWave.transform.localScale = Vector3.one;
                thisWave.name = "Wave" + (i + 1);
                // The returned component becomes both the wave's data holder and the entry stored
                // in the spawn system.
                generatedSpawnSystem.waves[i].wave = thisWaveData = thisWave.AddMissingComponent<JETDSpawnGroupWave>();
                generatedSpawnSystem.waves[i].prefabWarningDisplay = warningPrefab;
                // The first wave gets 0 here and every later wave gets 40.
                generatedSpawnSystem.waves[i].showBeforeLevelSwitch = 0;
                if (i != 0)
                    generatedSpawnSystem.waves[i].showBeforeLevelSwitch = 40;
                generatedSpawnSystem.waves[i].additonalOutroTime = 10;
                generatedSpawnSystem.waves[i].wave.connectedSystem = generatedSpawnSystem;
            }
            else
            {
                thisWave = generatedSpawnSystem.waves[i].wave.gameObject;
                thisWaveData = generatedSpawnSystem.waves[i].wave;
            }

            // Replaced by each lane-specific entry's paths; when there are none, the default paths
            // drive the second branch below.
            var paths = defaultPaths;
            var spawnGroupLists = new List<JETDSpawnSystem.SpawnGroupList>();
            var currentLanes = new List<WarningLocationPathConnector>(); // incase we change it later
            var allPaths = new List<JETDPath>();
            bool hasSpecificPath = false;
            {
                // Position into the old spawnGroupList, counted across every path of every entry,
                // so a lane's old list is found only if the path order has not changed.
                int specificLocationList = 0;
                // Lanes are counted across every path the wave uses, not just the current one, so
                // more lanes mean longer gaps per lane in PopulateLane.
                var totalLanes = CalculateTotalPathLanes(null);
                if (waves.Length > i && waves[i] != null)
                {
                    totalLanes = CalculateTotalPathLanes(waves[i]);
                    foreach (var levelData in waves[i].laneSpecific)
                    {
                        if (levelData.path == null)
                            continue;

                        hasSpecificPath = true;
                        // Lane-specific entries without a path are skipped; if every entry lacks
                        // one, the default-path branch runs instead.
                        paths = levelData.path;

                        var pathCounter = 0;
                        foreach (var foundPath in paths)
                        {
                            if (!allPaths.Contains(foundPath))
                                allPaths.Add(foundPath);
                            foreach (var warningConnector in allWarningPathConnectors)
                            {
                                // Wraps the single path in an array because ContainsPaths takes a
                                // collection.
                                if (!currentLanes.Contains(warningConnector) && warningConnector.ContainsPaths(new[] { foundPath }))
                                    currentLanes.Add(warningConnector);
                            }

                            if (anyLocked)
                            {
                                if (waves[i].IsLaneLocked(foundPath))
                                {
                                    // A locked lane keeps its old list object and groups as they
                                    // were, and still moves the position counter on.
                                    spawnGroupLists.Add(thisWaveData.spawnGroupList[specificLocationList]);
                                    pathCounter++;
                                    specificLocationList++;
                                    continue;
                                }
                                else
                                {
                                    // An unlocked lane inside a partly locked wave loses its group
                                    // objects, extra groups included, before the list is cleared,
                                    // and the list itself is refilled below.
                                    foreach (var oldGroup in thisWaveData.spawnGroupList[specificLocationList].groups)
                                        DestroyImmediate(oldGroup.group.gameObject);
                                    thisWaveData.spawnGroupList[specificLocationList].groups.Clear();
                                }
                            }


                            // Each extra group is copied per lane, so every lane owns its instance
                            // and later clean-up can destroy it without touching the template.
                            var extraGroupsWithOffsets = new List<JETDSpawnSystem.TDSpawnGroupWithTime>();
                            foreach (var extraGroup in levelData.extraGroups)
                            {
                                if (extraGroup.group == null)
                                    continue;

                                // thisWave is reused as a scratch reference for each new child
                                // object; the wave itself stays reachable through thisWaveData.
                                thisWave = Instantiate(extraGroup.group.gameObject);
                                thisWave.name = "Extra Path Group " + extraGroup.group.name;
                                thisWave.transform.parent = thisWaveData.gameObject.transform;
                                thisWave.transform.localScale = Vector3.one;
                                extraGroupsWithOffsets.Add(new JETDSpawnSystem.TDSpawnGroupWithTime() { offsetTime = extraGroup.offsetTime, group = thisWave.GetComponent<JETDSpawnGroup>() });
                            }

                            // Holds the generated group for this path, named with the path and an
                            // override suffix to tell it apart from default-path groups.
                            thisWave = new GameObject();
                            thisWave.transform.parent = thisWaveData.gameObject.transform;
                            thisWave.transform.localScale = Vector3.one;
                            thisWave.name = "Path Group " + foundPath.name + " override";
                            var thisPath = thisWave.AddMissingComponent<JETDSpawnGroup>();
                            var spawnGroupList = new JETDSpawnSystem.SpawnGroupList();
                            if (!anyLocked)
                            {
                                spawnGroupList.groups = new List<JETDSpawnSystem.TDSpawnGroupWithTime>();
                            }
                            else
                            {
                                // In a partly locked wave the old list object, emptied above, is
                                // refilled so it stays at the same position.
                                spawnGroupList = thisWaveData.spawnGroupList[specificLocationList];
                            }
                            spawnGroupLists.Add(spawnGroupList);
                            spawnGroupList.startTimeFromWaveStart = levelData.offsetFromStart;
                            // Index 0 is always the generated group; extra groups follow it.
                            spawnGroupList.groups.Add(new JETDSpawnSystem.TDSpawnGroupWithTime());
                            spawnGroupList.groups[0].group = thisPath;
                            spawnGroupList.groups.AddRange(extraGroupsWithOffsets);
                            spawnGroupList.path = foundPath;
                            // One PathNode per lane: the path itself plus each of its siblings, so
                            // a path with two siblings gets three nodes.
                            var lanes = foundPath.laneSiblings.Count + 1;
                            for (int q = 0; q < lanes; q++)
                            {
                                var PN = new JETDSpawnGroup.PathNode();
                                thisPath.paths.Add(PN);
                            }
                            // Local copy so a per-entry override does not change the component's
                            // default.
                            var waveLength = this.waveLength;
                            if (levelData.overrideWaveLength > 0)
                            {
                                waveLength = levelData.overrideWaveLength;
                            }
                            var calcStrength = true;
                            // Limit curves apply only to the shared ranked list; override prefabs
                            // or an entry's own list turn them off so every listed unit stays
                            // eligible.
                            var calcStrengthUnits = unitsInOrderOfStrength;
                            if (levelData.overridePrefabs != null && levelData.overridePrefabs.Length > 0)
                            {
                                calcStrength = false;
                                // Rebuilds the entry's own ranked list from its prefabs on every
                                // run, keeping probabilities already set for the same prefabs.
                                CalculateStrength(levelData.overridePrefabs, levelData.unitsInOrderOfStrength);
                            }

                            if (levelData.unitsInOrderOfStrength != null && levelData.unitsInOrderOfStrength.Count > 0)
                            {
                                calcStrength = false;
                                calcStrengthUnits = levelData.unitsInOrderOfStrength;
                            }

                            // Local shadowing the field: null unless the entry overrides curves,
                            // and passed as the time-based addition to difficulty.
                            AnimationCurve difficultyCurve = null;
                            if (levelData.overrideCurves)
                                difficultyCurve = levelData.difficultyCurve;

                            // Extra groups are passed in so the generated spawns skip the time
                            // windows the extra groups occupy.
                            PopulateLane(thisPath.paths, calcStrengthUnits, waveLength, totalLanes, this.difficultyCurve,
                                difficultyCurve, difficultyFactor,
                                calcStrength, strengthUpperLimitCurve, strengthLowerLimitCurve, i, i + 1, extraGroupsWithOffsets);
                            thisPath.FixPositions();
                            pathCounter++;
                            specificLocationList++;
                        }
                    }
                }

                // Default-path branch: the same steps as above but without extra groups, overrides
                // or a start offset.
                if (!hasSpecificPath)
                {
                    var pathCounter = 0;
                    foreach (var foundPath in paths)
                    {
                        foreach (var warningConnector in allWarningPathConnectors)
                        {
                            if (!currentLanes.Contains(warningConnector) && warningConnector.ContainsPaths(new[] { foundPath }))
                                currentLanes.Add(warningConnector);
                        }

                        if (anyLocked)
                        {
                            if (waves[i].IsLaneLocked(foundPath))
                            {
                                spawnGroupLists.Add(thisWaveData.spawnGroupList[specificLocationList]);
                                pathCounter++;
                                specificLocationList++;
                                continue;
                            }
                            else
                            {
                                // Groups here only ever hold the generated group at index 0, so
                                // that is the only object destroyed.
                                DestroyImmediate(thisWaveData.spawnGroupList[specificLocationList].groups[0].group.gameObject);
                                thisWaveData.spawnGroupList[specificLocationList].groups.Clear();
                            }
                        }

                        thisWave = new GameObject();
                        thisWave.transform.parent = thisWaveData.gameObject.transform;
                        thisWave.transform.localScale = Vector3.one;
                        thisWave.name = "Path Group " + foundPath.name;
                        var thisPath = thisWave.AddMissingComponent<JETDSpawnGroup>();
                        var spawnGroupList = new JETDSpawnSystem.SpawnGroupList();
                        if (!anyLocked)
                        {
                            spawnGroupList.groups = new List<JETDSpawnSystem.TDSpawnGroupWithTime>();
                        }
                        else
                        {
                            spawnGroupList = thisWaveData.spawnGroupList[specificLocationList];
                        }
                        spawnGroupLists.Add(spawnGroupList);
                        spawnGroupList.groups.Add(new JETDSpawnSystem.TDSpawnGroupWithTime());
                        spawnGroupList.groups[0].group = thisPath;
                        spawnGroupList.path = foundPath;
                        var lanes = foundPath.laneSiblings.Count + 1;
                        for (int q = 0; q < lanes; q++)
                        {
                            var PN = new JETDSpawnGroup.PathNode();
                            thisPath.paths.Add(PN);
                        }
                        // In this scope difficultyCurve and waveLength are the component's fields,
                        // and strength limits are always on.
                        PopulateLane(thisPath.paths, unitsInOrderOfStrength, waveLength, totalLanes, difficultyCurve,
                            null, difficultyFactor,
                            true, strengthUpperLimitCurve, strengthLowerLimitCurve, i, i + 1, null);
                        thisPath.FixPositions();
                        pathCounter++;
                        specificLocationList++;
                    }
                }
            }
            // Each warning connector used by any lane of this wave, in the order first found.
            generatedSpawnSystem.waves[i].warningLocationsAndPaths = currentLanes.ToArray();
            // Adds an unlocked LaneLock for every path not yet listed so the inspector can offer a
            // lock toggle per lane, over the paths of every lane-specific entry when there are
            // any; this assumes waves[i].locks is not null.
            foreach (var path in hasSpecificPath ? allPaths.ToArray() : paths)
            {
                var gonFromLocks = true;
                foreach (var lck in waves[i].locks)
                {
                    if (lck.path == path)
                    {
                        gonFromLocks = false;
                    }
                }
                if (gonFromLocks)
                    waves[i].locks.Add(new LaneLock() { locked = false, path = path });
            }
            // Rebuilt in path visit order, which is what the next run's position counter expects
            // for locked lanes.
            thisWaveData.spawnGroupList = spawnGroupLists.ToArray();
        }
        generatedSpawnSystem.RunValidate();
        DisplayLanes(true);
    }

    public int CalculateTotalPathLanes(Wave wave)
    {
        var allPaths = new List<JETDPath>();
        bool hasSpecificPath = false;
        var paths = defaultPaths;
        if (wave != null)
        {
            foreach (var levelData in wave.laneSpecific)
            {
                if (levelData.path == null)
                    continue;

                hasSpecificPath = true;
                paths = levelData.path;

                foreach (var foundPath in paths)
                {
                    if (!allPaths.Contains(foundPath))
                        allPaths.Add(foundPath);
                }
            }
        }
        if (!hasSpecificPath)
        {
            foreach (var foundPath in paths)
            {
                if (!allPaths.Contains(foundPath))
                    allPaths.Add(foundPath);
            }
        }
        int lanes = 0;
        foreach (var foundPath in allPaths)
        {
            lanes += foundPath.laneSiblings.Count + 1;
        }
        return lanes;
    }

    /// <summary>
    /// Walks a time cursor from 0 to waveLength, adding one unit per step to the lane nodes in
    /// turn, and finally stamps every node with the same end time.
    /// </summary>
    public void PopulateLane(List<JETDSpawnGroup.PathNode> pns, List<UnitStrength> units, float waveLength, int lanes,
        AnimationCurve difficulty, AnimationCurve changeDifficulty, float difficultFactor, bool useStrengthLimits,
        AnimationCurve upper, AnimationCurve lower, float startValue, float endValue, List<JETDSpawnSystem.TDSpawnGroupWithTime> makeSpace)
    {
        // Kept because difficultFactor is recomputed from this base on every spawn.
        var baseDifficultFactor = difficultFactor;

        var wait = 0f;
        UnitStrength curr = null;
        // Integer range with exclusive maximum; this first count is often replaced when a unit
        // with its own groupSize is picked.
        var groupsLeft = UnityEngine.Random.Range(groupSizeMin, groupSizeMax);
        float time = 0;
        // Exclusive maximum: with three nodes the start is node 0 or 1; with one node it is 0.
        int currPathIndex = UnityEngine.Random.Range(0, pns.Count - 1);
        var lastSpawn = 0;
        // Wait counts toward the limit, so a group's deferred gap can end the lane early.
        while (time + wait < waveLength)
        {
            if (makeSpace != null)
            {
                foreach (JETDSpawnSystem.TDSpawnGroupWithTime TDSpawnGroup in makeSpace)
                {
                    // When the cursor falls inside an extra group's window it jumps to that
                    // group's end, e.g. offset 10 and totalTime 8 move time 12 to 18.
                    if (time >= TDSpawnGroup.offsetTime && time < TDSpawnGroup.group.totalTime + TDSpawnGroup.offsetTime)
                    {
                        time = TDSpawnGroup.group.totalTime + TDSpawnGroup.offsetTime;
                    }
                }
            }
            // Nodes are used round-robin, wrapping back to the first.
            if (currPathIndex >= pns.Count)
                currPathIndex = 0;
            var currPath = pns[currPathIndex];
            currPathIndex++;
            // A finished group clears the chosen unit so the next spawn picks afresh; until then
            // every spawn repeats the same unit.
            if (groupsLeft <= 0)
            {
                wait = 0;
                curr = null;
                groupsLeft = lastSpawn = UnityEngine.Random.Range(groupSizeMin, groupSizeMax);
            }
            // Moves from startValue to endValue over the wave; time 20 of 40 in wave index 2 gives
            // 2.5.
            var newStrength = Mathf.Clamp01(time / waveLength) * (endValue - startValue) + startValue;
            var newTimeFix = Mathf.Clamp01(time / waveLength);

            // cap and cur bound the eligible index range in the ascending list; both start at the
            // full range.
            var cap = units.Count - 1;
            var cur = 0;

            var upperLim = upper.Evaluate(newStrength) * maxStrength;
            var lowerLim = lower.Evaluate(newStrength) * maxStrength;
            if (useStrengthLimits)
            {
                // Counts units over the upper limit and under the lower limit, skipping the first
                // and last entries; with strengths 10, 50, 100, 300, 800 and limits 40 to 200,
                // only 300 is counted, so cap drops to 3 and indices 0 to 3 stay eligible.
                for (int i = cap - 1; i > 0; i--)
                {
                    if (units[i].calculatedStrength > upperLim)
                        cap--;
                    if (units[i].calculatedStrength < lowerLim)
                        cur++;
                }
            }
            // When the limits leave no unit, the else branch just advances time by one.
            if (cur <= cap && cur < units.Count)
            {
                var thisUnit = curr;
                if (curr == null)
                {
                    // Weights are probability times 1000 as integers; weights 1.0 and 0.5 give
                    // 1000 and 500, a roll of 700 picks the first and 1200 the second.
                    var probabilityCur = 0;
                    for (int i = cur; i <= Mathf.Max(0, cap); i++)
                    {
                        probabilityCur += (int)(units[i].probability * 1000);
                    }
                    var rand = UnityEngine.Random.Range(0, probabilityCur);
                    for (int i = cur; i <= Mathf.Max(0, cap); i++)
                    {
                        rand -= (int)(units[i].probability * 1000);
                        if (rand <= 0)
                        {
                            curr = thisUnit = units[i];
                            break;
                        }
                    }
                    // A unit with a positive minimum group size sets its own group count, again
                    // with an exclusive maximum.
                    if (thisUnit.groupSize.x > 0)
                        groupsLeft = lastSpawn = UnityEngine.Random.Range(Mathf.RoundToInt(thisUnit.groupSize.x), Mathf.RoundToInt(thisUnit.groupSize.y));
                }
                float strength = 0;
                if (changeDifficulty != null)
                    strength = changeDifficulty.Evaluate(newTimeFix);
                // Gap multiplier = lanes / (base × max(0, 1 + entry curve at progress +
                // difficultyCurve field at strength)); base 100, field curve 1, no entry curve and
                // 2 lanes give 0.01.
                difficultFactor = (1f / (baseDifficultFactor * Mathf.Max(0f, (1f + (strength + difficultyCurve.Evaluate(newStrength)))))) * lanes;

                currPath.spawnObjects.Add(thisUnit.prefab);
                // Stronger units wait longer: strength 500 × 0.01 gives a 5-unit gap.
                float currDelay = thisUnit.calculatedStrength * difficultFactor;
                var minDelay = 0.5f;
                // Capped at the time left in the wave, then floored at 0.5; the floor wins when
                // little time is left.
                currDelay = Mathf.Max(Mathf.Min(currDelay, waveLength - time), minDelay);
                // For groups, the full gap is deferred into wait and paid once the group ends,
                // while members are spaced by the gap divided by the group size, or by a random
                // 0.5 to 2 when that is under 2.
                if (lastSpawn > 1)
                {
                    wait += currDelay;
                    currDelay /= lastSpawn;
                    if (currDelay < 2)
                        currDelay = UnityEngine.Random.Range(0.5f, 2f);
                }

                // Release falls randomly between 10% and 90% of the gap after the cursor.
                float timeOff = UnityEngine.Random.Range(currDelay * 0.1f, currDelay * 0.9f);
                // Position z is minus the release time, so later spawns sit further back along the
                // lane.
                currPath.positions.Add(new Vector3(0, 0, -(time + timeOff)));
                currPath.releaseTime.Add(time + timeOff);
                time += currDelay;
            }
            else
            {
                // Advancing time here keeps the loop moving toward waveLength when no unit fits.
                time += 1f;
                Debug.LogError("Nothing to add");
            }
            // A group count rolled as 0 drops below zero after one spawn, which ends the group at
            // once.
            groupsLeft--;
            if (groupsLeft <= 0)
            {
                time += wait;
                wait = 0;
            }
        }
        // Every node gets the final cursor, including any deferred wait, as its total time.
        foreach (var item in pns)
        {
            item.totalTime = time;
        }
    }


    /// <summary>
    /// Rebuilds the given list in place, so the caller's list, the field or an entry's list,
    /// receives the result.
    /// </summary>
    public void CalculateStrength(GameObject[] prefabs, List<UnitStrength> unitsInOrderOfStrength)
    {
        // Snapshot of the old entries so their hand-set probability and group size can be copied
        // back by prefab.
        List<UnitStrength> previousSetStrength = new List<UnitStrength>();
        previousSetStrength.AddRange(unitsInOrderOfStrength);
        unitsInOrderOfStrength.Clear();
        float strength = 0f;
        foreach (var item in prefabs)
        {
            var unit = item.GetComponent<JETDUnit>();
            // Strength is max health times the unit's modifier; every prefab is expected to carry
            // a JETDUnit.
            strength = unit.GetHealth().MaxHealth * unit.GetHealth().strengthCalculationModifier;
            unitsInOrderOfStrength.Add(new UnitStrength() { calculatedStrength = strength, prefab = item });
        }
        unitsInOrderOfStrength.Sort(delegate (UnitStrength t1, UnitStrength t2)
        {
            return t1.calculatedStrength.CompareTo(t2.calculatedStrength);
        });
        foreach (var unit in unitsInOrderOfStrength)
        {
            // Strength over maxStrength truncated to two decimals: 437 over 1000 gives 0.43.
            unit.calculatedValue = ((int)((unit.calculatedStrength / maxStrength) * 100)) / 100f;
            foreach (var item in previousSetStrength)
            {
                // First matching prefab wins; new prefabs keep the defaults of probability 1 and
                // group size zero.
                if (item.prefab == unit.prefab)
                {
                    unit.probability = item.probability;
                    unit.groupSize = item.groupSize;
                    break;
                }
            }
        }
    }

    [Serializable]
    public class UnitStrength
    {
        [HideInInspector]
        public float calculatedStrength = 0;
        [ShowOnly]
        public float calculatedValue = 0;
        /// <summary>
        /// Not serialized, so it is empty after loading until OnValidate rebuilds it.
        /// </summary>
        [HideInInspector, NonSerialized]
        public string title = string.Empty;
        [Range(0f, 1f)]
        public float probability = 1;
        public Vector2 groupSize;
        public GameObject prefab;

        /// <summary>
        /// Builds the label from the position number, the unit's display name, group size and
        /// probability; nothing is built without a prefab.
        /// </summary>
        public void UpdateText(int nbr)
        {
            if (prefab != null)
                title = ((nbr + " " + prefab.GetComponent<JETDUnit>().DisplayName.ToString()).ToString().ExtendWith(" ", 60))
                    + "\t\t" + groupSize.ToString("0") + " " + (probability.ToString("0.0"));
        }

        /// <summary>
        /// Returns the built label, so any list showing this object by its text shows that label.
        /// </summary>
        public override string ToString()
        {
            return title;
        }
    }

    [Serializable]
    public class LaneLock
    {
        public JETDPath path;
        public bool locked = false;
    }

    [Serializable]
    public class LevelData
    {
        public JETDPath[] path;
        public float offsetFromStart;
        public float overrideWaveLength;
        public GameObject[] overridePrefabs;
        public List<UnitStrength> unitsInOrderOfStrength = new List<UnitStrength>();
        public List<JETDSpawnSystem.TDSpawnGroupWithTime> extraGroups = new List<JETDSpawnSystem.TDSpawnGroupWithTime>();
        public bool overrideCurves;
        public AnimationCurve difficultyCurve;
        public LevelData()
        {
            overrideCurves = false;
            overrideWaveLength = 0;
        }
    }

    [Serializable]
    public class Wave
    {
        public bool displayAllLanes = false;
        public bool locked;
        public List<LaneLock> locks;
        public List<LevelData> laneSpecific = new List<LevelData>();
        [HideInInspector]
        public bool lastDisplayed;

        /// <summary>
        /// True when at least one lane lock is set; null or empty lock lists count as unlocked.
        /// </summary>
        public bool AnyLocked
        {
            get
            {
                if (locks == null || locks.Count <= 0)
                    return false;

                for (int i = 0; i < locks.Count; i++)
                {
                    if (locks[i].locked)
                        return locks[i].locked;
                }
                return false;
            }
        }

        /// <summary>
        /// True only when a set lock exists for this exact path.
        /// </summary>
        public bool IsLaneLocked(JETDPath path)
        {
            if (locks == null || locks.Count <= 0)
                return false;

            for (int i = 0; i < locks.Count; i++)
            {
                if (locks[i].locked && locks[i].path == path)
                    return locks[i].locked;
            }
            return false;
        }
    }

    void OnValidate()
    {
        // Numbers the labels from 1 in the list's current order.
        var I = 1;
        foreach (var item in unitsInOrderOfStrength)
        {
            item.UpdateText(I);
            I++;
        }
    }

    void Update()
    {

    }

}
