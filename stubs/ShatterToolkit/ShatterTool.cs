// Stand-in for the Shatter Toolkit plug-in (ShatterTool, IHull, TargetUvMapper, HierarchyHandler).
// A working replacement: it splits the engine stand-in's meshes by planes for real and hands the
// pieces on as the game's obstacle shapes expect; nothing is drawn.
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A piece of mesh that can be split by planes.
/// </summary>
public interface IHull
{
    Mesh GetMesh();
}

/// <summary>
/// Splits the mesh of its object by planes given in the object's own space. Split hands back the
/// pieces; Shatter breaks the object into pieces through a world point and makes each a new object.
/// With SendPreSplitMessage / SendPostSplitMessage set, the object is sent PreSplit(Plane[]) before
/// a split and PostSplit(GameObject[]) with the new objects after a shatter. FillCut closes the cut
/// faces; a TargetUvMapper on the object maps them from their x and y.
/// </summary>
public class ShatterTool : MonoBehaviour
{
    public bool FillCut;
    public bool SendPreSplitMessage;
    public bool SendPostSplitMessage;
    public int Cuts = 1;

    private Hull hull;

    private Hull currentHull
    {
        get
        {
            if (hull == null)
            {
                hull = new Hull(GetComponent<MeshFilter>().sharedMesh);
            }

            return hull;
        }
    }

    public void SetNewHull(IHull newHull)
    {
        hull = (Hull)newHull;
    }

    /// <summary>
    /// Splits the current hull by every plane in turn; the pieces that hold any triangle come
    /// back (one, when no plane crosses the mesh).
    /// </summary>
    public void Split(Plane[] planes, out IList<IHull> hulls)
    {
        if (SendPreSplitMessage)
        {
            gameObject.SendMessage("PreSplit", planes, SendMessageOptions.DontRequireReceiver);
        }

        bool mapCutUv = GetComponent<TargetUvMapper>() != null;

        List<Hull> pieces = new List<Hull>();
        pieces.Add(currentHull);

        foreach (Plane plane in planes)
        {
            List<Hull> nextPieces = new List<Hull>();
            foreach (Hull piece in pieces)
            {
                Hull front, back;
                piece.Split(plane, FillCut, mapCutUv, out front, out back);

                if (!front.isEmpty)
                {
                    nextPieces.Add(front);
                }

                if (!back.isEmpty)
                {
                    nextPieces.Add(back);
                }
            }

            pieces = nextPieces;
        }

        hulls = new List<IHull>(pieces.Count);
        foreach (Hull piece in pieces)
        {
            hulls.Add(piece);
        }
    }

    /// <summary>
    /// Breaks the object into pieces by Cuts planes through point (world space) at random angles.
    /// Each piece becomes a new object with this object's place, layer and materials; this object
    /// is deactivated.
    /// </summary>
    public void Shatter(Vector3 point)
    {
        Vector3 localPoint = transform.InverseTransformPoint(point);

        Plane[] planes = new Plane[Cuts];
        for (int i = 0; i < Cuts; i++)
        {
            float angle = Random.Range(0f, 180f) * Mathf.Deg2Rad;
            Vector3 normal = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), Random.Range(-0.25f, 0.25f));
            planes[i] = new Plane(normal.normalized, localPoint);
        }

        IList<IHull> hulls;
        Split(planes, out hulls);

        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        GameObject[] pieces = new GameObject[hulls.Count];

        for (int i = 0; i < hulls.Count; i++)
        {
            GameObject piece = new GameObject(name + " Piece " + (i + 1));
            piece.layer = gameObject.layer;

            Transform t = piece.transform;
            t.position = transform.position;
            t.rotation = transform.rotation;
            t.localScale = transform.lossyScale;

            piece.AddComponent<MeshFilter>().sharedMesh = hulls[i].GetMesh();
            MeshRenderer pieceRenderer = piece.AddComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                pieceRenderer.sharedMaterials = meshRenderer.sharedMaterials;
            }

            pieces[i] = piece;
        }

        if (SendPostSplitMessage)
        {
            gameObject.SendMessage("PostSplit", pieces, SendMessageOptions.DontRequireReceiver);
        }

        gameObject.SetActive(false);
    }
}

/// <summary>
/// Triangles of a mesh (all sub-meshes together) with their uvs.
/// </summary>
internal class Hull : IHull
{
    private List<Vector3> vertices = new List<Vector3>();
    private List<Vector2> uv = new List<Vector2>();
    private List<int> triangles = new List<int>();
    private Mesh mesh;

    public bool isEmpty
    {
        get { return triangles.Count == 0; }
    }

    private Hull()
    {
    }

    public Hull(Mesh source)
    {
        mesh = source;

        vertices.AddRange(source.vertices);

        Vector2[] sourceUv = source.uv;
        for (int i = 0; i < vertices.Count; i++)
        {
            uv.Add(i < sourceUv.Length ? sourceUv[i] : Vector2.zero);
        }

        for (int i = 0; i < source.subMeshCount; i++)
        {
            triangles.AddRange(source.GetTriangles(i));
        }
    }

    public Mesh GetMesh()
    {
        if (mesh == null)
        {
            mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.uv = uv.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();
        }

        return mesh;
    }

    /// <summary>
    /// Front takes what lies on the plane's normal side, back the rest; triangles that cross the
    /// plane are cut along it. With fillCut both get a cap over the cut, a fan around the middle of
    /// the cut points (right for convex cuts).
    /// </summary>
    public void Split(Plane plane, bool fillCut, bool mapCutUv, out Hull front, out Hull back)
    {
        front = new Hull();
        back = new Hull();

        List<Vector3> cutPoints = new List<Vector3>();

        for (int i = 0; i < triangles.Count; i += 3)
        {
            int[] index = { triangles[i], triangles[i + 1], triangles[i + 2] };
            float[] distance = new float[3];
            int frontCount = 0;

            for (int k = 0; k < 3; k++)
            {
                distance[k] = plane.GetDistanceToPoint(vertices[index[k]]);
                if (distance[k] >= 0)
                {
                    frontCount++;
                }
            }

            if (frontCount == 3)
            {
                front.AddTriangle(vertices[index[0]], uv[index[0]], vertices[index[1]], uv[index[1]], vertices[index[2]], uv[index[2]]);
                continue;
            }

            if (frontCount == 0)
            {
                back.AddTriangle(vertices[index[0]], uv[index[0]], vertices[index[1]], uv[index[1]], vertices[index[2]], uv[index[2]]);
                continue;
            }

            // Rotate the corners so that the lone one (alone on its side) comes first.
            bool loneIsFront = frontCount == 1;
            int lone = 0;
            for (int k = 0; k < 3; k++)
            {
                if ((distance[k] >= 0) == loneIsFront)
                {
                    lone = k;
                    break;
                }
            }

            int a = index[lone], b = index[(lone + 1) % 3], c = index[(lone + 2) % 3];
            float da = distance[lone], db = distance[(lone + 1) % 3], dc = distance[(lone + 2) % 3];

            float tab = da / (da - db);
            float tac = da / (da - dc);

            Vector3 pab = Vector3.Lerp(vertices[a], vertices[b], tab);
            Vector3 pac = Vector3.Lerp(vertices[a], vertices[c], tac);
            Vector2 uab = Vector2.Lerp(uv[a], uv[b], tab);
            Vector2 uac = Vector2.Lerp(uv[a], uv[c], tac);

            Hull loneSide = loneIsFront ? front : back;
            Hull otherSide = loneIsFront ? back : front;

            loneSide.AddTriangle(vertices[a], uv[a], pab, uab, pac, uac);
            otherSide.AddTriangle(pab, uab, vertices[b], uv[b], vertices[c], uv[c]);
            otherSide.AddTriangle(pab, uab, vertices[c], uv[c], pac, uac);

            cutPoints.Add(pab);
            cutPoints.Add(pac);
        }

        if (fillCut && cutPoints.Count > 2 && !front.isEmpty && !back.isEmpty)
        {
            AddCaps(plane, cutPoints, mapCutUv, front, back);
        }
    }

    static void AddCaps(Plane plane, List<Vector3> cutPoints, bool mapCutUv, Hull front, Hull back)
    {
        Vector3 center = Vector3.zero;
        foreach (Vector3 point in cutPoints)
        {
            center += point;
        }
        center /= cutPoints.Count;

        // Order the points by angle around the centre, in the plane.
        Vector3 normal = plane.normal;
        Vector3 axisX = (cutPoints[0] - center).normalized;
        if (axisX == Vector3.zero)
        {
            axisX = Vector3.Cross(normal, Vector3.up).normalized;
        }
        Vector3 axisY = Vector3.Cross(normal, axisX);

        cutPoints.Sort((p1, p2) =>
        {
            Vector3 v1 = p1 - center, v2 = p2 - center;
            float angle1 = Mathf.Atan2(Vector3.Dot(v1, axisY), Vector3.Dot(v1, axisX));
            float angle2 = Mathf.Atan2(Vector3.Dot(v2, axisY), Vector3.Dot(v2, axisX));
            return angle1.CompareTo(angle2);
        });

        Vector2 centerUv = mapCutUv ? new Vector2(center.x, center.y) : Vector2.zero;

        for (int i = 0; i < cutPoints.Count; i++)
        {
            Vector3 p1 = cutPoints[i];
            Vector3 p2 = cutPoints[(i + 1) % cutPoints.Count];
            Vector2 u1 = mapCutUv ? new Vector2(p1.x, p1.y) : Vector2.zero;
            Vector2 u2 = mapCutUv ? new Vector2(p2.x, p2.y) : Vector2.zero;

            // The cap faces away from each piece: against the normal for the front piece.
            front.AddTriangle(center, centerUv, p2, u2, p1, u1);
            back.AddTriangle(center, centerUv, p1, u1, p2, u2);
        }
    }

    void AddTriangle(Vector3 v0, Vector2 uv0, Vector3 v1, Vector2 uv1, Vector3 v2, Vector2 uv2)
    {
        int start = vertices.Count;

        vertices.Add(v0);
        vertices.Add(v1);
        vertices.Add(v2);
        uv.Add(uv0);
        uv.Add(uv1);
        uv.Add(uv2);

        triangles.Add(start);
        triangles.Add(start + 1);
        triangles.Add(start + 2);
    }
}

/// <summary>
/// Marks a shattered object whose cut faces take their uvs from their x and y, so the texture
/// runs on across the cut.
/// </summary>
public class TargetUvMapper : MonoBehaviour
{
}

/// <summary>
/// Hands the children of a shattered object to the new piece that holds them (by the bounds of
/// its mesh), so they fall with it; a child in no piece goes to the first.
/// </summary>
public class HierarchyHandler : MonoBehaviour
{
    public void PostSplit(GameObject[] newGameObjects)
    {
        if (newGameObjects.Length == 0)
        {
            return;
        }

        List<Transform> children = new List<Transform>();
        foreach (Transform child in transform)
        {
            children.Add(child);
        }

        foreach (Transform child in children)
        {
            Vector3 localPosition = transform.InverseTransformPoint(child.position);
            GameObject owner = newGameObjects[0];

            foreach (GameObject piece in newGameObjects)
            {
                Bounds bounds = piece.GetComponent<MeshFilter>().sharedMesh.bounds;
                Vector3 min = bounds.min, max = bounds.max;
                if (localPosition.x >= min.x && localPosition.x <= max.x && localPosition.y >= min.y && localPosition.y <= max.y &&
                    localPosition.z >= min.z && localPosition.z <= max.z)
                {
                    owner = piece;
                    break;
                }
            }

            child.parent = owner.transform;
        }
    }
}
