using UnityEngine;

/// <summary>
/// Mesh pieces added to a MeshBuilder.
/// </summary>
public static class MeshTools
{
    /// <summary>
    /// A quad of four corners given in order around it, as two triangles (a, b, c) and (a, c, d);
    /// each quad has its own vertices so faces keep hard edges.
    /// </summary>
    public static void BuildQuad(MeshBuilder builder, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
    {
        int i0 = builder.AddVertex(a, new Vector2(0, 0));
        int i1 = builder.AddVertex(b, new Vector2(1, 0));
        int i2 = builder.AddVertex(c, new Vector2(1, 1));
        int i3 = builder.AddVertex(d, new Vector2(0, 1));

        builder.AddTriangle(i0, i1, i2);
        builder.AddTriangle(i0, i2, i3);
    }
}
