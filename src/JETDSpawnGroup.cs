/*
 * Holds per-path spawn lists, and each PathNode keeps three parallel lists of objects, positions
 * and release times that every method edits in step. FixPositions drops destroyed entries, lays
 * each path's entries in the column x = j*2 + 0.25 and recomputes the total times.
 * MoveObjectsBetweenPaths moves an object into the path whose column its local x rounds to.
 */
using UnityEngine;

public class JETDSpawnGroup : MonoBehaviour
{
	public System.Collections.Generic.List<PathNode> paths = new System.Collections.Generic.List<PathNode>();
	
	[System.Serializable]
	public class PathNode {
		
		public System.Collections.Generic.List<GameObject> spawnObjects = new System.Collections.Generic.List<GameObject>();
		public System.Collections.Generic.List<Vector3> positions = new System.Collections.Generic.List<Vector3>();
		public System.Collections.Generic.List<float> releaseTime = new System.Collections.Generic.List<float>();	
		public float totalTime = 0;
	}

	public float groupWalkSpeed = 0;
	public float totalTime = 0;
	public bool hasShown;

	public void FixPositions()
	{
		totalTime = 0;
		for (int j = 0; j < paths.Count; j++) {
			paths[j].totalTime = 0;
			
			// Iterates backwards so RemoveAt doesn't shift indexes still to be visited.
			for (int i = paths[j].spawnObjects.Count-1; i >= 0; i--)
			{
				if (paths[j].spawnObjects[i]==null) {
					paths[j].spawnObjects.RemoveAt(i);
					paths[j].positions.RemoveAt(i);
					paths[j].releaseTime.RemoveAt(i);
				} else {
					Vector3 pos = paths[j].positions[i];
					
					// Columns for paths 0, 1, 2 are 0.25, 2.25, 4.25.
					pos.x = (j*2F)+(0.25F);
					paths[j].positions[i] = pos;
					
					totalTime = Mathf.Max(totalTime, paths[j].releaseTime[i]);
					// The path total is its latest release.
					paths[j].totalTime = Mathf.Max(paths[j].totalTime, paths[j].releaseTime[i]);

				}				
			}
		}
	}
	
	public void MoveObjectsBetweenPaths(JETDSpawnGroup spawnGroup, bool reorder)
	{
		for (int j = 0; j < spawnGroup.paths.Count; j++) {
			
			for (int i = spawnGroup.paths[j].spawnObjects.Count-1; i >= 0; i--)
			{
				if (spawnGroup.paths[j].spawnObjects[i] == null) {
					spawnGroup.paths[j].spawnObjects.RemoveAt(i);
					spawnGroup.paths[j].positions.RemoveAt(i);
					spawnGroup.paths[j].releaseTime.RemoveAt(i);
				} else {
					GameObject obj = spawnGroup.paths[j].spawnObjects[i];
					// Example: local x 4.3 gives 4.3 * 0.5 = 2.15, which rounds to path 2;
					// negative x uses the absolute value.
					int destination = Mathf.Abs(Mathf.RoundToInt((obj.transform.localPosition.x*0.5F)));
					// With reorder set, each object's transform snaps back to its own column
					// instead of moving. Destinations equal to j or past the last path stay put.
					if (reorder) {
						Vector3 pos = obj.transform.localPosition;
						pos.x = j*2F + 0.25F;
						obj.transform.localPosition = pos;
					} else if (destination != j && destination < spawnGroup.paths.Count) {
	
						// The object moves with its position and release time.
						spawnGroup.paths[destination].spawnObjects.Add(obj);
						spawnGroup.paths[destination].positions.Add(spawnGroup.paths[j].positions[i]);
						spawnGroup.paths[destination].releaseTime.Add(spawnGroup.paths[j].releaseTime[i]);
						spawnGroup.paths[j].spawnObjects.RemoveAt(i);
						spawnGroup.paths[j].positions.RemoveAt(i);
						spawnGroup.paths[j].releaseTime.RemoveAt(i);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Correct only after FixPositions has recomputed totalTime.
	/// </summary>
	public float CalculateReleaseDuration()
	{
		return totalTime;
	}
}
