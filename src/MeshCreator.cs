using UnityEngine;
using System.Collections.Generic;
using iSlash;

/// <summary>
/// Builds the extruded mesh of a shape outline into the MeshFilter of its object. Depth runs from
/// z 0 (the back) to -(upperHeight + bevelHeight + baseHeight) (the front, towards the camera).
/// The front face is inset by upperInset along the outline's own edges and slopes down to the
/// outline over upperHeight; edges made by a cut (ShapePoint.cut 1 or 2 at their first point)
/// are straight walls with the Cut material. Sub-meshes follow materialTypes, in Bottom, Top, Cut
/// order. A Cut also builds the mesh of the removed piece, which a shape created from this
/// creator (Create(mainMeshCreator)) takes over.
/// </summary>
public class MeshCreator : MonoBehaviour
{
    public enum MCMaterialType
    {
        Bottom,
        Top,
        Cut
    }

    /// <summary>
    /// A copy of the mesh built last, enough to put it back.
    /// </summary>
    public struct MeshSnapShot
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[][] subMeshTriangles;
        public MCMaterialType[] materialTypes;
    }

    /// <summary>
    /// A mesh built but not yet put into a Mesh: one triangle list per material type.
    /// </summary>
    class MeshData
    {
        public List<Vector3> vertices = new List<Vector3>();
        public List<Vector2> uv = new List<Vector2>();
        public List<int>[] triangles = { new List<int>(), new List<int>(), new List<int>() };
    }

    public MeshCreatorSettings settings;

    public Vector2 minTextureOffset = Vector2.zero;
    public Vector2 maxTextureOffset = Vector2.one;

    private Vector2 extraTextureOffset;
    private List<MCMaterialType> _materialTypes = new List<MCMaterialType>(3);
    private MeshData removedMeshData;
    private MeshFilter meshFilter;

    public List<MCMaterialType> materialTypes
    {
        get { return _materialTypes; }
    }

    /// <summary>
    /// Front face depth in the object's space.
    /// </summary>
    public float frontZ
    {
        get { return settings != null ? -(settings.upperHeight + settings.bevelHeight + settings.baseHeight) : 0; }
    }

    void Awake()
    {
        meshFilter = GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        if (GetComponent<MeshRenderer>() == null)
        {
            gameObject.AddComponent<MeshRenderer>();
        }
    }

    #region Create
    /// <summary>
    /// Mesh of an outline with no cut edges.
    /// </summary>
    public void Create(Vector3[] vertices)
    {
        Apply(Build(vertices, new int[vertices.Length]));
    }

    /// <summary>
    /// Takes the piece that mainMeshCreator cut off last, with its settings and texture offset.
    /// </summary>
    public void Create(MeshCreator mainMeshCreator)
    {
        settings = mainMeshCreator.settings;
        extraTextureOffset = mainMeshCreator.extraTextureOffset;

        Apply(mainMeshCreator.removedMeshData);
    }

    /// <summary>
    /// Shifts the front-face texture of a new main shape, so shapes of one theme do not all show
    /// the same part of it.
    /// </summary>
    public void InitMainShapeExtraTextureOffset(Vector2 offset)
    {
        extraTextureOffset = offset;

        Mesh mesh = meshFilter.sharedMesh;
        Vector2[] uv = mesh.uv;
        for (int i = 0; i < uv.Length; i++)
        {
            uv[i] += offset;
        }
        mesh.uv = uv;
    }

    /// <summary>
    /// Rebuilds the mesh from the remaining outline (vertices, with the cut value of each point)
    /// and builds the removed piece from its points for the shape that takes it over. The cut line
    /// and the sides are given for the record; the outlines already hold the cut.
    /// </summary>
    public void Cut(Vector3[] vertices, ShapePoint[] removedShapePoints, int[] cuts, Vector2 p1, Vector2 p2, bool usingFirstShape, bool firstShapeIsToTheRightOfCut, MeshCreator mainMeshCreator)
    {
        if (mainMeshCreator != null)
        {
            settings = mainMeshCreator.settings;
        }

        int removedCount = removedShapePoints.Length;
        Vector3[] removedVertices = new Vector3[removedCount];
        int[] removedCuts = new int[removedCount];
        for (int i = 0; i < removedCount; i++)
        {
            removedVertices[i] = new Vector3(removedShapePoints[i].x, removedShapePoints[i].y, 0);
            removedCuts[i] = removedShapePoints[i].cut;
        }

        removedMeshData = Build(removedVertices, removedCuts);

        Apply(Build(vertices, cuts));
    }

    public MeshSnapShot TakeSnapShot()
    {
        Mesh mesh = meshFilter.sharedMesh;

        MeshSnapShot snapShot = new MeshSnapShot();
        snapShot.vertices = mesh.vertices;
        snapShot.uv = mesh.uv;
        snapShot.subMeshTriangles = new int[mesh.subMeshCount][];
        for (int i = 0; i < mesh.subMeshCount; i++)
        {
            snapShot.subMeshTriangles[i] = mesh.GetTriangles(i);
        }
        snapShot.materialTypes = _materialTypes.ToArray();

        return snapShot;
    }
    #endregion

    #region Build
    MeshData Build(Vector3[] vertices, int[] cuts)
    {
        int count = vertices.Length;
        MeshData data = new MeshData();

        float upperHeight = 0, upperInset = 0, lowerHeight = 0;
        if (settings != null)
        {
            upperHeight = settings.upperHeight;
            upperInset = settings.upperInset;
            lowerHeight = settings.bevelHeight + settings.baseHeight;
        }
        float front = -(upperHeight + lowerHeight);

        Vector2[] outline = new Vector2[count];
        bool[] cutEdges = new bool[count];
        for (int i = 0; i < count; i++)
        {
            outline[i] = new Vector2(vertices[i].x, vertices[i].y);
            cutEdges[i] = cuts[i] == 1 || cuts[i] == 2;
        }

        int[] faceTriangles = iSlash.Math.Triangulate(outline);
        float winding = SignedArea(outline) >= 0 ? 1f : -1f;

        Vector2[] inset = upperInset > 0 ? Inset(outline, cutEdges, upperInset * winding) : outline;

        // Front face (Top): the inset outline, facing the camera (-z).
        AddFace(data, MCMaterialType.Top, inset, faceTriangles, front, winding < 0);

        // Back face (Bottom): the outline at z 0, facing away.
        AddFace(data, MCMaterialType.Bottom, outline, faceTriangles, 0, winding > 0);

        // Side walls: the slope from the inset front down to the outline, then the straight wall.
        for (int i = 0; i < count; i++)
        {
            int next = (i + 1) % count;
            MCMaterialType type = cutEdges[i] ? MCMaterialType.Cut : MCMaterialType.Bottom;

            if (upperHeight > 0)
            {
                AddWall(data, type, inset[i], inset[next], front, outline[i], outline[next], -lowerHeight, winding);
            }

            if (lowerHeight > 0)
            {
                AddWall(data, type, outline[i], outline[next], -lowerHeight, outline[i], outline[next], 0, winding);
            }
        }

        return data;
    }

    void AddFace(MeshData data, MCMaterialType type, Vector2[] points, int[] faceTriangles, float z, bool keepWinding)
    {
        int start = data.vertices.Count;
        for (int i = 0; i < points.Length; i++)
        {
            data.vertices.Add(new Vector3(points[i].x, points[i].y, z));
            data.uv.Add(points[i]);
        }

        List<int> triangles = data.triangles[(int)type];
        for (int i = 0; i < faceTriangles.Length; i += 3)
        {
            triangles.Add(start + faceTriangles[i]);
            if (keepWinding)
            {
                triangles.Add(start + faceTriangles[i + 1]);
                triangles.Add(start + faceTriangles[i + 2]);
            }
            else
            {
                triangles.Add(start + faceTriangles[i + 2]);
                triangles.Add(start + faceTriangles[i + 1]);
            }
        }
    }

    void AddWall(MeshData data, MCMaterialType type, Vector2 a1, Vector2 b1, float z1, Vector2 a2, Vector2 b2, float z2, float winding)
    {
        int start = data.vertices.Count;
        data.vertices.Add(new Vector3(a1.x, a1.y, z1));
        data.vertices.Add(new Vector3(b1.x, b1.y, z1));
        data.vertices.Add(new Vector3(b2.x, b2.y, z2));
        data.vertices.Add(new Vector3(a2.x, a2.y, z2));

        float length = Vector2.Distance(a2, b2);
        data.uv.Add(new Vector2(0, z1));
        data.uv.Add(new Vector2(length, z1));
        data.uv.Add(new Vector2(length, z2));
        data.uv.Add(new Vector2(0, z2));

        List<int> triangles = data.triangles[(int)type];
        if (winding > 0)
        {
            triangles.Add(start); triangles.Add(start + 2); triangles.Add(start + 1);
            triangles.Add(start); triangles.Add(start + 3); triangles.Add(start + 2);
        }
        else
        {
            triangles.Add(start); triangles.Add(start + 1); triangles.Add(start + 2);
            triangles.Add(start); triangles.Add(start + 2); triangles.Add(start + 3);
        }
    }

    /// <summary>
    /// Moves every non-cut edge inwards by distance (signed by the winding) and joins neighbouring
    /// edges where their moved lines meet.
    /// </summary>
    static Vector2[] Inset(Vector2[] outline, bool[] cutEdges, float distance)
    {
        int count = outline.Length;
        Vector2[] result = new Vector2[count];

        for (int i = 0; i < count; i++)
        {
            int prev = (i + count - 1) % count;
            int next = (i + 1) % count;

            Vector2 d1 = (outline[i] - outline[prev]).normalized;
            Vector2 d2 = (outline[next] - outline[i]).normalized;

            // The inward normal of a counter-clockwise outline is the left side.
            Vector2 n1 = new Vector2(-d1.y, d1.x) * (cutEdges[prev] ? 0 : distance);
            Vector2 n2 = new Vector2(-d2.y, d2.x) * (cutEdges[i] ? 0 : distance);

            Vector2 corner;
            if (!LineIntersection(outline[prev] + n1, d1, outline[i] + n2, d2, out corner))
            {
                corner = outline[i] + n2;
            }

            result[i] = corner;
        }

        return result;
    }

    static bool LineIntersection(Vector2 point1, Vector2 direction1, Vector2 point2, Vector2 direction2, out Vector2 intersection)
    {
        float denominator = direction1.x * direction2.y - direction1.y * direction2.x;
        if (Mathf.Abs(denominator) < 1e-6f)
        {
            intersection = Vector2.zero;
            return false;
        }

        Vector2 q = point2 - point1;
        float t = (q.x * direction2.y - q.y * direction2.x) / denominator;
        intersection = point1 + direction1 * t;

        return true;
    }

    static float SignedArea(Vector2[] points)
    {
        float area = 0;
        for (int i = 0; i < points.Length; i++)
        {
            Vector2 p1 = points[i];
            Vector2 p2 = points[(i + 1) % points.Length];
            area += p1.x * p2.y - p2.x * p1.y;
        }

        return area * 0.5f;
    }

    /// <summary>
    /// Puts the built mesh into the filter: one sub-mesh per material type that has triangles.
    /// </summary>
    void Apply(MeshData data)
    {
        _materialTypes.Clear();

        Mesh mesh = new Mesh();
        mesh.vertices = data.vertices.ToArray();

        Vector2[] uv = data.uv.ToArray();
        for (int i = 0; i < uv.Length; i++)
        {
            uv[i] += extraTextureOffset;
        }
        mesh.uv = uv;

        List<int[]> subMeshes = new List<int[]>(3);
        for (int type = 0; type < data.triangles.Length; type++)
        {
            if (data.triangles[type].Count > 0)
            {
                _materialTypes.Add((MCMaterialType)type);
                subMeshes.Add(data.triangles[type].ToArray());
            }
        }

        mesh.subMeshCount = subMeshes.Count;
        for (int i = 0; i < subMeshes.Count; i++)
        {
            mesh.SetTriangles(subMeshes[i], i);
        }

        mesh.RecalculateBounds();

        meshFilter.sharedMesh = mesh;
    }
    #endregion
}
