/*
 * Spawns up to nbrToSpawn randomly chosen prefabs through JERecyclePool, spread over the length of
 * the duration timer. Each instance gets a random position around the generator or spawnAsChild.
 * That position can be pulled onto the nearest level path and set to the terrain height. The
 * instance also gets a random rotation. Update spawns the count due for the timer's current
 * progress and fires onCompleted when the timer reports it has finished.
 */
using System.Collections.Generic;
using UnityEngine;

public class JEPrefabGenerator : MonoBehaviour
{
    public List<GameObject> randomPrefabs = new List<GameObject>();

    public GameObject spawnAsChild; 

    public enum SpreadSystem
    {
        SphereSpread,
        BoxSpread
    }

    public bool useKeepOnPath; 

    public bool useTerrainHeightForSpawnLocation = true; 
    public float offsetHeight; 

    public float maxDistanceFromPath = 3f;

    public int nbrToSpawn = 5;
    public Assets.Scripts.System.Common.JETimer duration;

    public SpreadSystem spreadSystem;

    public Vector3 maxSpreadAroundPosition; 

    public bool useGeneratorRotationAsBase;
    public Vector3 maxRotationSpread; 

    public OnTriggerInteraction onCompleted;

    int released = 0;

    void OnEnable()
    {
        duration.Start();
        // Resets the count and restarts the timer, so each enable spawns a fresh batch.
        released = 0;
    }

    public Vector3 CalculateSpawnPosition()
    {
        Vector3 position = transform.position;

        if (spawnAsChild != null)
        {
            position = spawnAsChild.transform.position;
        }

        Vector3 rnd = Vector3.zero;
        if (spreadSystem == SpreadSystem.SphereSpread)
        {
            if (!useTerrainHeightForSpawnLocation)
            {
                rnd = Random.insideUnitSphere;
            }
            else
            {
                // With terrain height in use, the circle sample is moved onto the XZ plane with y
                // at zero. The spread stays horizontal and the height comes from the terrain
                // later.
                rnd = Random.insideUnitCircle;
                rnd.z = rnd.y;
                rnd.y = 0;
            }
        } else
        {
            // Box spread takes each axis on its own in -1..1, then scales it by
            // maxSpreadAroundPosition.
            rnd = new Vector3(
                Random.Range(-1f, 1f),
                Random.Range(-1f, 1f),
                Random.Range(-1f, 1f)
            );
        }

        Vector3 m = maxSpreadAroundPosition;
        position = position + new Vector3(rnd.x * m.x, rnd.y * m.y, rnd.z * m.z);

        // force to level path 
        if (useKeepOnPath)
        {
            JETDPath path = null;
            Vector3 closestPos = Vector3.zero;
            Vector3 origPosition = position;
            Vector3 dir = Vector3.zero;
            float minDist = float.MaxValue;
            // Checks every path from JETDLevelDetails and keeps the point nearest in XZ to the
            // spread position.
            for (int idx = 0; JETDLevelDetails.GetNext(idx, out path); idx++)
            {
                int nextAfter; 
                Vector3 newPosition = JETDFindClosestPath.ClosestPointOnPath(origPosition, path, out dir, out nextAfter);
                float dist = newPosition.DistanceXZ(origPosition);

                if (dist < minDist)
                {
                    closestPos = newPosition;
                    minDist = dist;
                }
            }

            position.y = closestPos.y;
            // A point too far from the path is replaced by a random point within
            // maxDistanceFromPath of the closest path point.
            if ((position - closestPos).magnitude > maxDistanceFromPath)
            {
                rnd = Random.insideUnitCircle * maxDistanceFromPath;
                rnd.z = rnd.y;
                rnd.y = 0;
                closestPos = closestPos + rnd;
                position = closestPos;
            }
        }

        if (useTerrainHeightForSpawnLocation)
        {
            Globals.UpdateHeight(ref position, offsetHeight);
        }


        return position;
    }

    void Spawn()
    {
        // Spawns at least one at once and reaches the full count as Factor rises. With nbrToSpawn
        // 5 and Factor 0.5, 2.5 + 1 = 3.5 gives 3, and released makes only the ones not yet
        // spawned appear.
        int nbrToSpawnNow = (int)Mathf.Min((duration.Factor * nbrToSpawn) + 1f, nbrToSpawn);

        for (int i = released; i < nbrToSpawnNow; i++)
        {
            // Random.Range with int bounds excludes the upper value, so the index falls in
            // 0..Count-1.
            int rndPrefab = Mathf.Min(randomPrefabs.Count - 1, Random.Range(0, randomPrefabs.Count));
            Vector3 spawnPos = CalculateSpawnPosition();
            GameObject newInstance = Assets.Scripts.System.Common.JERecyclePool.Create(randomPrefabs[rndPrefab], spawnPos, Quaternion.identity);
            {
                if (spawnAsChild != null)
                {
                    newInstance.transform.parent = spawnAsChild.transform;
                }
                newInstance.transform.localRotation = Quaternion.identity;

                if (useGeneratorRotationAsBase && spawnAsChild == null)
                {
                    newInstance.transform.localRotation = transform.localRotation;
                }

                if (spawnAsChild != null)
                {
                    newInstance.transform.localScale = Vector3.one;
                }

                // One random value scales every axis, so each axis turns within ±half its spread.
                // For example, (90,0,0) gives -45..45 degrees about X.
                newInstance.transform.Rotate((maxRotationSpread * Random.value) - (maxRotationSpread * 0.5f));
                // The position is set again after parenting and rotating, so the instance ends at
                // the computed world point.
                newInstance.transform.position = spawnPos;
            }

            released++;
        }

    }

    // Update is called once per frame
    void Update()
    {
        Spawn();

        if (duration.CheckAndUpdate())
        {
            OnTriggerExtensions.Trigger(onCompleted); 
        }
        
    }
}
