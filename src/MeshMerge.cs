using UnityEngine;

/// <summary>
/// Adding it adds a MeshRenderer and MeshFilter; nothing happens at runtime.
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class MeshMerge : MonoBehaviour
{
    private void Start()
    {
    }
}
