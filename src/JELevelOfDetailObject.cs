/*
 * Registers itself with JELevelOfDetailManager on Start. It carries a list of reactions, each
 * pairing a detail level with a GameObject and an OnTriggerInteraction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JELevelOfDetailObject : MonoBehaviour
{
	/// <summary>
	/// Ordered from most to least detail, so the underlying values run 0 for Ultra to 3 for Low.
	/// </summary>
	public enum LODLevels
	{
		Ultra,
		High,
		Medium,
		Low,
	}

	[System.Serializable]
	public class LevelObjectOrTrigger
	{
		public JELevelOfDetailObject.LODLevels lodLevel;
		public GameObject triggerObject;
		public OnTriggerInteraction onTrigger;
	}

	public List<JELevelOfDetailObject.LevelObjectOrTrigger> reactions = new List<JELevelOfDetailObject.LevelObjectOrTrigger>();

	private void Start()
	{
		JELevelOfDetailManager.Add(this);
	}
}
