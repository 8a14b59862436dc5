/*
 * Runs once per enable to connect a unit's spawn point to the lane network. It creates a spawn
 * system from a prefab, or uses the assigned one, and can register it with the active main spawn
 * system. It then prepares one JETDPath on this object for the source lane and for each of that
 * lane's siblings. Each path leads from spawnLocation to a fork into the matching lane. The first
 * path becomes the hub that lists the rest as siblings and is handed to the spawn system. Finally
 * the system is activated and this component disables itself.
 */
using UnityEngine;
using Assets.Scripts.System.Common;
using System.Collections.Generic;
using Assets.Scripts.GUI.NGUI;
using Assets.Scripts.System;

public class JETDUnitSpawnSystemCreator : MonoBehaviour {

	public enum CreationMode
	{
		CreateOnUnitPath, CreateOnClosestPath
	}


	public JETDUnit unit;

	public CreationMode mode;
	public GameObject spawnLocation;
	public JETDSpawnSystem spawnSystem;

	public GameObject createSpawnSystemPrefab;

    public bool connectWithMainSpawnSystem = true;

	Vector3 rallyPointDirection = Vector3.zero;

	/// <summary>
	/// Gets the path the unit is placed (for CreatioMode.CreateOnUnitPath) or the closest path (for CreationMode.CreateOnClsoetPath)
	/// </summary>
	/// <returns>The path.</returns>
	public JETDPath GetPath()
	{
		if(mode == CreationMode.CreateOnUnitPath)
		{
			return unit.lane;
		}
		JETDPath path;
		JETDPath closestPath = null;
		int index;
		int iterator = 0;
		float distance = float.MaxValue;

		Vector3 loc = spawnLocation.transform.position;

		while(JETDLevelDetails.GetNext(iterator, out path, Globals.TargetType.None))
		{
			float pathDist = JEExtensions.DistanceXZ(JETDFindClosestPath.ClosestPointOnPath(spawnLocation.transform.position, path, out rallyPointDirection, out index, false), loc);
			if(pathDist < distance)
			{
				closestPath = path;
				distance = pathDist;
			}
			iterator ++;
		}

		if(closestPath == null)
		{
			Debug.LogError("No path found for UnitSpawnSystemCreator", gameObject);
		}
		return closestPath;
	}
	/// <summary>
	/// Only for sortingstability
	/// </summary>
	System.Collections.Generic.List<JETDPath> connectionPaths;


	void OnEnable () {
		if(spawnLocation == null)
		{
			spawnLocation = unit.gameObject;
		}
		if(createSpawnSystemPrefab != null)
		{
			spawnSystem = createSpawnSystemPrefab.Create(spawnLocation.transform.position, Quaternion.identity).GetComponent<JETDSpawnSystem>();
		}

		//If Main Spawn System exists: Instert SpawnSystem
        if (connectWithMainSpawnSystem && JETDSpawnSystem.ActiveMainSystem != null)
		{
            JETDSpawnSystem.ActiveMainSystem.connectedSystems.Add(spawnSystem);
        }

		// One connection path for the source lane plus one per sibling; a lane with 2 siblings
		// needs 3.
		int paths = 1 + GetPath().laneSiblings.Count;

		// Existing JETDPath components are reused and only the shortfall is added. Components
		// beyond the needed count are left as they are.
		connectionPaths = new List<JETDPath>(gameObject.GetComponents<JETDPath>());
		for (int i = connectionPaths.Count; i < paths; i ++)
		{
			connectionPaths.Add(gameObject.AddComponent<JETDPath>());
		}

		//_Important_ Do not remove (3 lines)
        connectionPaths[0].laneSiblings = new List<JETDPath>();

		for (int paI = 0; paI < paths; paI ++)
		{
			int spawnIndex;
			JETDPath toPath = connectionPaths[paI];
			JETDPath sourcePath = GetPath();
			
			// Path 0 follows the source lane itself, and path i follows sibling i-1. Only path 0
			// gets the sibling list, so no path links back to the hub.
			if (paI != 0)
			{
                //_important_ (otherwise parially circular link with tons of recursion window will hurt your computer)
                connectionPaths[0].laneSiblings.Add(connectionPaths[paI]);
				sourcePath = GetPath().laneSiblings[paI - 1];
            }
            
			toPath.Initialize();
			toPath.locations.Clear();
			Vector3 closestDirection;
			Vector3 closestPoint = JETDFindClosestPath.ClosestPointOnPath(spawnLocation.transform.position, sourcePath, out closestDirection, out spawnIndex, true);
			// Clamps to the last node. On the unit's own lane the index is also pushed to at least
			// one node past the unit's LaneNode. For example, LaneNode 3, closest index 2 and 10
			// nodes give 4, so spawns join ahead of the unit.
			spawnIndex = Mathf.Min(spawnIndex, sourcePath.nodes.Count - 1);
			if (mode == CreationMode.CreateOnUnitPath && unit.lane == sourcePath)
			{
				spawnIndex = Mathf.Min(Mathf.Max(unit.LaneNode + 1, spawnIndex), sourcePath.nodes.Count - 1);
			}
			if (spawnIndex < sourcePath.nodes.Count)
			{
				closestPoint = sourcePath.nodes[spawnIndex].transform.position;
			}
			else
			{
				closestPoint += closestDirection*0.05f;
			}
			
			// Each connection path has exactly two locations: the spawn position, and a fork point
			// at the chosen node that hands units over to sourcePath at spawnIndex.
			toPath.locations.Add(new JETDPathNode.PathNodeData(spawnLocation.transform.position));
			closestDirection = spawnLocation.transform.forward;
			JETDPathNode.PathNodeData forkedPath = new JETDPathNode.PathNodeData(closestPoint);
			JETDPathNode.PathNodeData.JETDPathInfo pathInfo = new JETDPathNode.PathNodeData.JETDPathInfo(sourcePath, spawnIndex, 1f);
			forkedPath.SetFork(pathInfo);
			toPath.locations.Add(forkedPath);
			toPath.SetPath();
			
		}
		// spawnSystem must be set at this point, either assigned or created from the prefab above.
		spawnSystem.SetAllLanes(connectionPaths[0]);
		spawnSystem.gameObject.SetActive(true);
		enabled = false;
	}
}
