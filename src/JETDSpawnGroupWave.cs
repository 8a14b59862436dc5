/*
 * Links a wave's group lists to its spawn system and revalidates that system when edited.
 */
using UnityEngine;

public class JETDSpawnGroupWave : MonoBehaviour
{
	public JETDSpawnSystem connectedSystem;
	public JETDSpawnSystem.SpawnGroupList[] spawnGroupList;
	public void SetConnected(JETDSpawnSystem system)
	{
		connectedSystem = system;
	}

	void OnValidate()
	{
		if (connectedSystem != null)
		{
			connectedSystem.RunValidate();
		}
	}
}
