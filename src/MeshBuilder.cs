using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Collects vertices, uvs and triangles and turns them into one Mesh.
/// </summary>
public class MeshBuilder
{
    private List<Vector3> vertices = new List<Vector3>();
    private List<Vector2> uv = new List<Vector2>();
    private List<int> triangles = new List<int>();

    /// <summary>
    /// Returns the index of the new vertex.
    /// </summary>
    public int AddVertex(Vector3 vertex, Vector2 vertexUv)
    {
        vertices.Add(vertex);
        uv.Add(vertexUv);

        return vertices.Count - 1;
    }

    public void AddTriangle(int index0, int index1, int index2)
    {
        triangles.Add(index0);
        triangles.Add(index1);
        triangles.Add(index2);
    }

    public Mesh CreateMesh()
    {
        Mesh mesh = new Mesh();

        mesh.vertices = vertices.ToArray();
        mesh.uv = uv.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateBounds();

        return mesh;
    }
}
