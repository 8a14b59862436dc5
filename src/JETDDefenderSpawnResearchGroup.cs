/*
 * Chooses defender level groups by research: its own groups apply when the chained group is
 * missing or its required tag is empty or unset; otherwise the chain is followed.
 */
using UnityEngine;

public class JETDDefenderSpawnResearchGroup : MonoBehaviour
{
	public JETag researchRequired;
	public JETDDefenderSpawn.DefenderGroup[] levelGroups;
	public JETDDefenderSpawnResearchGroup researchCompletedGroup;

	public bool Check()
	{
		if (researchRequired == null || researchRequired.simple.IsEmpty() || !researchRequired.simple.IsSet) {
			return false;
		}
		return true;
		
	}

	public JETDDefenderSpawn.DefenderGroup[] LevelGroups
	{
		get
		{
			if (researchCompletedGroup == null || !researchCompletedGroup.Check()) {
				return levelGroups;
			} else {
				return researchCompletedGroup.LevelGroups;
			}
		}
	}
}
