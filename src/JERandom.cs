/*
 * Each time it is enabled, picks one entry at random, fires its interaction and activates its
 * listed objects, skipping null ones. Nothing happens when the list is null or empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JERandom : MonoBehaviour
{
	[System.Serializable]
	public class randomObj
	{
		public GameObject[] activation;
		public OnTriggerInteraction onActivated;
	}

	public List<randomObj> randomObjects = new List<randomObj>();

	private void OnEnable()
	{
		if (this.randomObjects == null || this.randomObjects.Count == 0)
		{
			return;
		}
		int count = this.randomObjects.Count;
		// The integer Range excludes its upper bound, so index runs from 0 to count-1. With 3
		// entries, each has a one-in-three chance.
		int index = UnityEngine.Random.Range(0, count);
		// A re-enable picks again, and objects activated by earlier picks are not switched off.
		this.randomObjects[index].onActivated.Trigger();
		if (this.randomObjects[index].activation != null)
		{
			GameObject[] activation = this.randomObjects[index].activation;
			for (int i = 0; i < activation.Length; i++)
			{
				GameObject obj = activation[i];
				if (!(obj == null))
				{
					obj.SetActive(true);
				}
			}
		}
	}
}
