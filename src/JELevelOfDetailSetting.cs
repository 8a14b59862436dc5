/*
 * Sends its level to JELevelOfDetailManager each time it is enabled, then switches its own
 * GameObject off on the next Update. Re-enabling it therefore applies the setting again.
 */
using UnityEngine;

public class JELevelOfDetailSetting : MonoBehaviour
{
	public JELevelOfDetailObject.LODLevels level = JELevelOfDetailObject.LODLevels.Low;

	private void OnEnable()
	{
		JELevelOfDetailManager.SetDetailLevel(this.level);
	}

	public void Update()
	{
		base.gameObject.SetActive(false);
	}
}
