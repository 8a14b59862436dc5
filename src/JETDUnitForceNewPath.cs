/*
 * When enabled, it puts a unit onto a given path. If the unit has a lane and a path-finder
 * component, the component handles it. Otherwise the unit starts at node 0, or at the closest
 * node, and the component, if present, also follows.
 */
using UnityEngine;

public class JETDUnitForceNewPath : MonoBehaviour {
	public JETDUnit unit;
	public JETDPath forcePathOnUnit;
	public bool startOnClosestPoint = true;
	
	void OnEnable () {
		if (unit != null) {
			JETDFindClosestPath path = unit.gameObject.GetCachedComponentInChildren<JETDFindClosestPath>();
			unit.ForceFollowPath(true);

			// Don't want to have the tank move to a spot.
			if (path != null && unit.lane != null) {
				path.FollowPath(forcePathOnUnit, false);
			} else {
				Vector3 pos;
				int startingNode = 0;
				// The pos output is not used, only the node index.
				if (startOnClosestPoint) {
					JETDFindClosestPath.ClosestPointOnPath(unit.transform.position, forcePathOnUnit, out pos, out startingNode, false);
				}
			
				unit.SetNewPathAndStartNode(forcePathOnUnit, startingNode);
				if (path != null) {
					path.FollowPath(forcePathOnUnit, false);
				}
			}
			unit.ForceFollowPath(true);
		}
	}
}
