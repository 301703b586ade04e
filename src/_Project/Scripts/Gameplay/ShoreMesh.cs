/*
 * Builds a flat mesh from quads added one at a time and assigns it to the MeshFilter when Apply is
 * called. Each quad adds four vertices in bottom-left, bottom-right, top-left, top-right order. It
 * also adds two triangles indexed from the vertex count before the add, and UVs with x fixed at 0
 * and the given y per corner. Clear resets the buffers, and Start puts the renderer on the
 * Background sorting layer.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShoreMesh : MonoBehaviour
{
    private List<Vector3> vertices;

    private List<int> triangles;

    private List<Vector2> uvs;

    public ShoreMesh()
    {
        vertices = new List<Vector3>();
        uvs = new List<Vector2>();
        this.triangles = new List<int>();
    }

    private void Start()
    {
        var meshRenderer = GetComponent<Renderer>();
        meshRenderer.sortingLayerName = "Background";
        meshRenderer.sortingOrder = 1;
    }

    public void Clear()
    {
        vertices = new List<Vector3>();
        uvs = new List<Vector2>();
        triangles = new List<int>();
    }

    public void AddQuad(Vector3 vertexBL, Vector3 vertexBR, Vector3 vertexTL, Vector3 vertexTR, float uvBL, float uvBR, float uvTL, float uvTR)
    {
        var index = vertices.Count;
        vertices.Add(vertexBL);
        vertices.Add(vertexBR);
        vertices.Add(vertexTL);
        vertices.Add(vertexTR);

        // Example: the second quad starts at index 4, giving triangles (4,6,5) and (5,6,7). This
        // clockwise winding faces a camera looking down +z.
        triangles.Add(index);
        triangles.Add(index + 2);
        triangles.Add(index + 1);

        triangles.Add(index + 1);
        triangles.Add(index + 2);
        triangles.Add(index + 3);

        uvs.Add(new Vector2(0f, uvBL));
        uvs.Add(new Vector2(0f, uvBR));
        uvs.Add(new Vector2(0f, uvTL));
        uvs.Add(new Vector2(0f, uvTR));
    }

    public void Apply()
    {
        var mesh = new Mesh();
        // Vertices are set before triangles because Unity checks triangle indices against the
        // current vertex count.
        mesh.vertices = vertices.ToArray();
        mesh.normals = GenerateNormals();
        mesh.triangles = triangles.ToArray();
        mesh.uv = uvs.ToArray();

        GetComponent<MeshFilter>().mesh = mesh;
    }

    private Vector3[] GenerateNormals()
    {
        var normals = new Vector3[this.vertices.Count];

        for (int i = 0; i < normals.Length; i++)
        {
            // Every normal points at -z, matching the winding in AddQuad.
            normals[i] = -Vector3.forward;
        }

        return normals;
    }
}
