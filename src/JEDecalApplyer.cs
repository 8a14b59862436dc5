/*
 * Editor helper that drapes a mesh onto the surfaces below it. Ticking applyMesh in the inspector
 * casts a ray down from each vertex and moves the vertex to the hit point. Ticking resetMesh
 * writes the stored vertices back. Both flags clear themselves, so they act as one-shot buttons.
 */
using UnityEngine;

public class JEDecalApplyer : MonoBehaviour {
    public bool resetMesh;
    public bool applyMesh;
    public Mesh mesh;
    public Vector3[] vertices;
    public Color[] colors;
    void OnValidate()
    {
        if (mesh == null)
            GetVertices();
        if(resetMesh)
        {
            resetMesh = false;
            mesh.vertices= vertices;
            mesh.RecalculateBounds();
            GetVertices();            
        }
        if(applyMesh)
        {
            applyMesh = false;
            SetVertices();
        }
    }
    void GetVertices()
    {
        mesh = GetComponent<MeshFilter>().sharedMesh;
        vertices = mesh.vertices;
        colors = mesh.colors;
    }
    void SetVertices()
    {
        // Each ray starts at a vertex scaled by lossyScale.x and reaches at most 10 units; a
        // vertex with no hit keeps its position.
        Vector3[] newVertices = new Vector3[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            newVertices[i] = vertices[i];
            RaycastHit r;
            if (Physics.Raycast(new Ray()
            {
                origin = transform.position + vertices[i] * transform.lossyScale.x,
                direction = -transform.up
            }, out r,10f))
            {
                newVertices[i] = r.point - transform.position;
            }
        }
        mesh.vertices = newVertices;
        mesh.RecalculateBounds();
    }
    void OnEnable()
    {
    }
}
