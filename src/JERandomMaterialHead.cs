/*
 * Gives a group of objects a matching random look. Each enable picks one index and gives every
 * child the material at that index, so parallel material lists change together. Awake appends the
 * JERandomMaterialChild components found on this object and its children to any already listed.
 * Start checks whether the list lengths agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class JERandomMaterialHead : MonoBehaviour
{
	public List<JERandomMaterialChild> randomMaterials = new List<JERandomMaterialChild>();

	private void Awake()
	{
		this.randomMaterials.AddRange(base.gameObject.GetComponentsInChildren<JERandomMaterialChild>());
	}

	/// <summary>
	/// Only warns when material counts differ; OnEnable picks by the first child's count and
	/// leaves a child whose list is shorter than the pick unchanged.
	/// </summary>
	private void Start()
	{
		int materialCount = -1;
		foreach (JERandomMaterialChild child in this.randomMaterials)
		{
			if (child == null)
			{
				continue;
			}
			// -1 marks that no non-null child has been seen yet; the first one sets the reference
			// count.
			if (materialCount < 0)
			{
				materialCount = child.materialsForRenderer.Count;
			}
			else
			{
				if (materialCount != child.materialsForRenderer.Count)
				{
					Debug.LogWarning("Cannot use random material on " + base.gameObject.name + " number of materials in children do not match");
				}
			}
		}
	}

	private void OnEnable()
	{
		// A non-null first entry is required because its list defines the index range.
		if (this.randomMaterials == null || this.randomMaterials.Count <= 0 || this.randomMaterials[0] == null)
		{
			return;
		}
		// Example: a first child with 4 materials gives picks 0 to 3. If the first child has none,
		// Range(0, 0) returns 0 and no child changes.
		int index = UnityEngine.Random.Range(0, this.randomMaterials[0].materialsForRenderer.Count);
		foreach (JERandomMaterialChild child in this.randomMaterials)
		{
			if (child != null && child.renderer != null && index < child.materialsForRenderer.Count)
			{
				child.renderer.material = child.materialsForRenderer[index];
			}
		}
	}
}
