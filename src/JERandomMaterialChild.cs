/*
 * Holds the candidate materials for one renderer. Awake looks up that renderer, preferring a
 * MeshRenderer and falling back to a SkinnedMeshRenderer. This replaces any renderer assigned in
 * the Inspector, even with null.
 */
using System.Collections.Generic;
using UnityEngine;

public class JERandomMaterialChild : MonoBehaviour
{
	public Renderer renderer;
	public List<Material> materialsForRenderer = new List<Material>();

	private void Awake()
	{
		this.renderer = base.gameObject.GetComponent<MeshRenderer>();
		if (this.renderer == null)
		{
			this.renderer = base.gameObject.GetComponent<SkinnedMeshRenderer>();
		}
	}
}
