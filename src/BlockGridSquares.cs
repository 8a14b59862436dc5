/*
 * Blocks or unblocks the grid squares on the line between two marker objects' snapped centers,
 * once grid data has loaded. OnEnable and then each Update retry until this succeeds, after which
 * a selection recalculation runs and the component disables itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockGridSquares : MonoBehaviour 
{
	public GridManager.GridSquareType affectedGrid;
	public GameObject location1;
	public GameObject location2;
	public enum Mode {Unblock, Block}
	public Mode changeMode = Mode.Block;
	
	void OnEnable()
	{
		Set ();
	}

	void Update () 
	{
		Set ();
	}

	void Set()
	{
		if(GridManager.Singleton == null || !GridManager.Singleton.loadedData)
			return;
		Vector3 pos1 = TileSelector.SnapPositionToGridCenter (location1.transform.position);
		Vector3 pos2 = TileSelector.SnapPositionToGridCenter (location2.transform.position);
		
		List<Vector3> linePos = GridManager.GetLinePositions (pos1, pos2, 10000);
		
		foreach(Vector3 pos in linePos)
		{
			if(changeMode == Mode.Block) 
				GridManager.BlockLocation (pos , GridManager.GetGrid(affectedGrid));
			else
				GridManager.UnBlockLocation (pos , GridManager.GetGrid(affectedGrid));
		}
		
		JETDCommonSelectionObject.DoRecalculate();
		// Stops Update, so the pass reruns only when re-enabled.
		enabled = false;
	}
	
}
