using System;
using Assets.Scripts.Sniper;
using UnityEngine;

/// <summary>
/// The sniper level's spawner: every spawnInterval it brings one of its prefabs to one of its
/// spawn points until spawnMax have come. Each spawn gets a marker from the target generator;
/// each death tells OnZombieDeathEvent. totalAlive counts the living of all spawners.
/// </summary>
public class SpawnSystem : MonoBehaviour
{
    public static int totalAlive;

    public GameObject[] prefabs = new GameObject[0];
    public Transform[] spawnPoints = new Transform[0];
    public float spawnInterval = 2f;
    public int spawnMax = 10;
    public SniperHUDTargetGenerator targetGenerator;

    public event Action OnZombieDeathEvent;

    int spawned;
    float timer;

    /// <summary>Starts counting the spawns again.</summary>
    public void ResetMemory()
    {
        spawned = 0;
        timer = 0f;
    }

    void Update()
    {
        timer += Time.deltaTime;
        if (timer < spawnInterval || spawned >= spawnMax || prefabs.Length == 0 || spawnPoints.Length == 0)
            return;
        timer = 0f;
        Transform point = spawnPoints[spawned % spawnPoints.Length];
        GameObject obj = Assets.Scripts.System.Common.JERecyclePool.Create(prefabs[spawned % prefabs.Length], point.position, point.rotation);
        spawned++;
        totalAlive++;
        if (targetGenerator != null)
            targetGenerator.GenerateTarget();
        ActionBase action;
        if (Globals.GetActionOnObject(obj, out action))
        {
            action.OnDeathEvent -= Died;
            action.OnDeathEvent += Died;
        }
    }

    void Died()
    {
        totalAlive--;
        if (OnZombieDeathEvent != null)
            OnZombieDeathEvent();
    }
}
