using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class JERandomMaterialHead : MonoBehaviour
{
	public List<JERandomMaterialChild> randomMaterials = new List<JERandomMaterialChild>();

	private void Awake()
	{
		// Adds child components to those set in the inspector, so one set there can be listed
		// twice.
		this.randomMaterials.AddRange(base.gameObject.GetComponentsInChildren<JERandomMaterialChild>());
	}

	/// <summary>
	/// Only warns when material counts differ; OnEnable picks by the first child's count and
	/// leaves a child whose list is shorter than the pick unchanged.
	/// </summary>
	private void Start()
	{
		int num = -1;
		foreach (JERandomMaterialChild jERandomMaterialChild in this.randomMaterials)
		{
			if (jERandomMaterialChild == null)
			{
				continue;
			}
			if (num < 0)
			{
				num = jERandomMaterialChild.materialsForRenderer.Count;
			}
			else
			{
				if (num != jERandomMaterialChild.materialsForRenderer.Count)
				{
					Debug.LogWarning("Cannot use random material on " + base.gameObject.name + " number of materials in children do not match");
				}
			}
		}
	}

	/// <summary>
	/// One shared index keeps the children's picks matched, such as head and body using the same
	/// variant.
	/// </summary>
	private void OnEnable()
	{
		if (this.randomMaterials == null || this.randomMaterials.Count <= 0 || this.randomMaterials[0] == null)
		{
			return;
		}
		int index = UnityEngine.Random.Range(0, this.randomMaterials[0].materialsForRenderer.Count);
		foreach (JERandomMaterialChild jERandomMaterialChild in this.randomMaterials)
		{
			if (jERandomMaterialChild != null && jERandomMaterialChild.renderer != null && index < jERandomMaterialChild.materialsForRenderer.Count)
			{
				jERandomMaterialChild.renderer.material = jERandomMaterialChild.materialsForRenderer[index];
			}
		}
	}
}
