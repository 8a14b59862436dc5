using System;
using System.Collections.Generic;
using Assets.Scripts.System.Common;
using UnityEngine;

/// <summary>
/// Releases the level's waves. A wave's groups come at the start time of their list plus their
/// offset; each group releases its objects at their release times, the objects of its path j on
/// the list's lane (j 0) or its lane sibling j. The next wave starts once the last object of a
/// wave is out and its outro time has passed. The system counts the units alive and is completed
/// when every wave is out, none is alive and its connected systems are completed.
/// </summary>
public class JETDSpawnSystem : MonoBehaviour
{
    [Serializable]
    public class TDSpawnGroupWithTime
    {
        public JETDSpawnGroup group;
        public float offsetTime;
    }

    [Serializable]
    public class SpawnGroupList
    {
        public List<TDSpawnGroupWithTime> groups = new List<TDSpawnGroupWithTime>();
        public JETDPath path;
        public float startTimeFromWaveStart;
    }

    [Serializable]
    public class Wave
    {
        public JETDSpawnGroupWave wave;
        public JETDWarningDisplay prefabWarningDisplay;
        public float showBeforeLevelSwitch;
        public float additonalOutroTime;
        public WarningLocationPathConnector[] warningLocationsAndPaths;
    }

    class Release
    {
        public float time;
        public GameObject prefab;
        public JETDPath lane;
    }

    /// <summary>The first system enabled in the level.</summary>
    public static JETDSpawnSystem ActiveMainSystem;

    public Wave[] waves = new Wave[0];
    public JETDWarningDisplay prefabDefaultWarningDisplay;
    public List<JETDSpawnSystem> connectedSystems = new List<JETDSpawnSystem>();
    public int aliveZombies;
    public bool Completed;
    public int currentWave = -1;

    readonly List<Release> releases = new List<Release>();
    float waveTime;
    float waveEnd;

    void OnEnable()
    {
        if (ActiveMainSystem == null)
            ActiveMainSystem = this;
        RunValidate();
    }

    void OnDestroy()
    {
        if (ActiveMainSystem == this)
            ActiveMainSystem = null;
    }

    /// <summary>Connects each wave to this system.</summary>
    public void RunValidate()
    {
        foreach (Wave w in waves)
            if (w != null && w.wave != null)
                w.wave.SetConnected(this);
    }

    /// <summary>Sends every group of every wave along the lane.</summary>
    public void SetAllLanes(JETDPath path)
    {
        foreach (Wave w in waves)
            if (w != null && w.wave != null && w.wave.spawnGroupList != null)
                foreach (SpawnGroupList list in w.wave.spawnGroupList)
                    list.path = path;
    }

    void Update()
    {
        if (Completed || JEEnginePause.SystemPaused)
            return;
        waveTime += Time.deltaTime;
        foreach (Release r in releases.FindAll(r => r.time <= waveTime))
        {
            releases.Remove(r);
            Spawn(r.prefab, r.lane);
        }
        if (releases.Count > 0 || waveTime < waveEnd)
            return;
        if (currentWave + 1 < waves.Length)
            StartWave(++currentWave);
        else if (aliveZombies <= 0 && connectedSystems.TrueForAll(s => s == null || s.Completed))
            Completed = true;
    }

    void StartWave(int index)
    {
        waveTime = 0f;
        waveEnd = 0f;
        Wave w = waves[index];
        if (w == null || w.wave == null || w.wave.spawnGroupList == null)
            return;
        foreach (SpawnGroupList list in w.wave.spawnGroupList)
            foreach (TDSpawnGroupWithTime g in list.groups)
            {
                if (g == null || g.group == null)
                    continue;
                for (int j = 0; j < g.group.paths.Count; j++)
                {
                    JETDPath lane = j == 0 || list.path == null || j > list.path.laneSiblings.Count ? list.path : list.path.laneSiblings[j - 1];
                    JETDSpawnGroup.PathNode node = g.group.paths[j];
                    for (int k = 0; k < node.spawnObjects.Count; k++)
                    {
                        float time = list.startTimeFromWaveStart + g.offsetTime + (k < node.releaseTime.Count ? node.releaseTime[k] : 0f);
                        releases.Add(new Release { time = time, prefab = node.spawnObjects[k], lane = lane });
                        waveEnd = Mathf.Max(waveEnd, time);
                    }
                }
            }
        waveEnd += w.additonalOutroTime;
    }

    void Spawn(GameObject prefab, JETDPath lane)
    {
        if (prefab == null || lane == null || lane.locations.Count == 0)
            return;
        GameObject obj = JERecyclePool.Create(prefab, lane.locations[0].pos, Quaternion.identity);
        JETDUnit unit = obj.GetComponent<JETDUnit>();
        if (unit == null)
            return;
        aliveZombies++;
        unit.OnDeathAlways -= Died;
        unit.OnDeathAlways += Died;
        unit.OnDeathEventDestroy -= Recycle;
        unit.OnDeathEventDestroy += Recycle;
        unit.SetNewPathAndStartNode(lane, 0);
    }

    void Died(JETDUnit unit)
    {
        unit.OnDeathAlways -= Died;
        aliveZombies--;
    }

    static void Recycle(GameObject obj)
    {
        obj.SetActive(false);
    }
}
