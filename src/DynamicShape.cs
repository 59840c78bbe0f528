/*
 * Base component for a flat polygon that is drawn through a mesh generated on a child "Shape"
 * object. Init stores the points and materials, builds the child with a MeshCreator, and creates
 * the mesh either from the polygon or from a main MeshCreator. It then picks renderer materials to
 * match the mesh's material types. Geometry queries run on shapePoints, and GetSlices splits the
 * polygon between two intersection points into two new outlines. A single collider lives on the
 * root object and is refit from the mesh by UpdateCollider. The scratch lists are created lazily
 * and cleared after each use so later calls can reuse them.
 */
using UnityEngine;
using System.Collections.Generic;
using iSlash;

public class DynamicShape : MonoBehaviour
{
    #region Protected Variables
    protected GameObject _shape;
    protected MeshRenderer _meshRenderer;
    protected MeshCreator _meshCreator;
    protected MeshFilter _meshFilter;
    protected Material[] _shapeMaterials;
    protected GameObject shapeColliderHost;
    protected Collider currentShapeCollider;

	/// <summary>
	/// Vertices are kept in order, and the closing edge runs from the last point back to the first,
	/// which is why the loops index with modulo.
	/// </summary>
	protected ShapePoint[] _shapePoints;
    /// <summary>
    /// Holds squared distances parallel to the intersections list during
    /// GetSegmentIntersectionPoints and is emptied at the end of each call.
    /// </summary>
    protected List<float> tmpDistances;
    protected List<ShapePoint> tmpSlicePoints1;
    protected List<ShapePoint> tmpSlicePoints2;
    #endregion

    #region Properties
    public GameObject shape
	{
		get { return _shape; }
	}

	public ShapePoint[] shapePoints
	{
		get { return _shapePoints; }
    }

    public Material[] shapeMaterials
    {
        get { return _shapeMaterials; }
    }

    public MeshFilter meshFilter
    {
        get { return _meshFilter; }
    }

    public MeshRenderer meshRenderer
    {
        get { return _meshRenderer; }
    }

    public MeshCreator meshCreator
    {
        get { return _meshCreator; }
    }
    #endregion
    
    #region Init
    public DynamicShape Init(ShapePoint[] points, Material[] materials, MeshCreatorSettings meshSettings, MeshCreator mainMeshCreator = null)
    {
        this._shapePoints       = points;
        this._shapeMaterials    = materials;

        // The child sits at local origin with identity rotation, so mesh vertices built from the
        // points line up with this object's local space.
        _shape						= new GameObject("Shape");
		shape.layer					= gameObject.layer;
        shape.transform.parent      = transform;
        shape.transform.localPosition = Vector3.zero;
        shape.transform.localRotation = Quaternion.identity;

        // Colliders go on the root object rather than the child, so AddBoxCollider takes its
        // branch that fits the box to the mesh bounds.
        shapeColliderHost = gameObject;

        _meshCreator                 = shape.AddComponent<MeshCreator>();
        meshCreator.settings    = meshSettings;

        if (meshCreator != null)
        {
            // UpdateMaterials reads _meshRenderer, so both components must be fetched before
            // CreateShape runs.
            _meshFilter                  = shape.GetComponent<MeshFilter>();
            _meshRenderer                = shape.GetComponent<MeshRenderer>();
            
            CreateShape(points, mainMeshCreator);
        }

        return this;
    }

    protected virtual void Awake()
    {

    }

    protected virtual void Start()
    {
        
    }

    protected virtual void Update()
    {
    
    }
    #endregion

    #region Create
    protected void CreateShape(ShapePoint[] points, MeshCreator mainMeshCreator = null)
    {
        // When a main MeshCreator is given, the mesh is built from it and the points argument is
        // not read.
        if (mainMeshCreator != null)
        {
            meshCreator.Create(mainMeshCreator);
        }
        else
        {
            int pointsLength = points.Length;

            Vector3[] vertices = new Vector3[pointsLength];

            for (int i = 0; i < pointsLength; i++)
            {
                vertices[i] = new Vector3(points[i].x, points[i].y, 0);
            }

            meshCreator.Create(vertices);

            Vector2 minOffset = meshCreator.minTextureOffset;
            Vector2 maxOffset = meshCreator.maxTextureOffset;

            // A single random t is applied to both axes; with min (0,0), max (2,4) and t 0.5 the
            // offset is (1,2).
            Vector2 extraTextureOffset = minOffset + (maxOffset - minOffset) * Random.Range(0, 1f);

            meshCreator.InitMainShapeExtraTextureOffset(extraTextureOffset);
        }

        UpdateMaterials();
    }

    protected void CutShape(ShapePoint[] remaingShapePoints, ShapePoint[] removedShapePoints, Vector2 p1, Vector2 p2, bool usingFirstShape, bool firstShapeIsToTheRightOfCut, MeshCreator mainMeshCreator = null)
    {
        int remaingShapePointsLength = remaingShapePoints.Length;

        Vector3[] vertices      = new Vector3[remaingShapePointsLength];
        // The cut flags run parallel to the vertices, one flag for each remaining outline point.
        int[] cuts              = new int[remaingShapePointsLength];

        for (int i = 0; i < remaingShapePointsLength; i++)
        {
            vertices[i] = new Vector3(remaingShapePoints[i].x, remaingShapePoints[i].y, 0);
            cuts[i]     = remaingShapePoints[i].cut;
        }

        meshCreator.Cut(vertices, removedShapePoints, cuts, p1, p2, usingFirstShape, firstShapeIsToTheRightOfCut, mainMeshCreator);

        UpdateMaterials();
    }

    protected void UpdateMaterials()
    {
        List<MeshCreator.MCMaterialType> materialTypes = meshCreator.materialTypes;

        // Only the count is compared, so the materials are rebuilt only when the number of
        // material types changes.
        if (materialTypes.Count == meshRenderer.sharedMaterials.Length)
        {
            return;
        }

        Material[] materials        = new Material[materialTypes.Count];
        int nextMaterialPointer     = 0;

        // The order is Bottom, Top, Cut, mapped to shapeMaterials[0], [1] and [2]; for types {Top,
        // Cut} the result is [shapeMaterials[1], shapeMaterials[2]].
        if (materialTypes.Contains(MeshCreator.MCMaterialType.Bottom))
        {
            materials[nextMaterialPointer++] = shapeMaterials[0];
        }

        if (materialTypes.Contains(MeshCreator.MCMaterialType.Top))
        {
            materials[nextMaterialPointer++] = shapeMaterials[1];
        }

        if (materialTypes.Contains(MeshCreator.MCMaterialType.Cut))
        {
            materials[nextMaterialPointer++] = shapeMaterials[2];
        }

        meshRenderer.sharedMaterials = materials;
    }

    /// <summary>
    /// Reads downVertices in pairs, so its length is expected to be even. Each pair consumes one
    /// shape point: the odd vertex takes that point's type and cut. The next even vertex is Iron
    /// only when both ends of that edge were Iron, and the first vertex is Normal.
    /// </summary>
    ShapePoint[] CreateShapePointsFromDownVertices(Vector3[] downVertices)
    {
        int pointer             = 0;

        int shapePointLength    = shapePoints.Length;

        ShapePointType type = ShapePointType.Normal;
        ShapePoint[] points = new ShapePoint[downVertices.Length];

        for (int i = 0; i < downVertices.Length; i++)
        {
            Vector3 vertex = downVertices[i];
            points[i]       = new ShapePoint(vertex.x, vertex.y, type, i, 0);

            i++;

            ShapePoint point1 = shapePoints[pointer];
            ShapePoint point2 = shapePoints[(pointer + 1) % shapePointLength];

            vertex          = downVertices[i];
            points[i]       = new ShapePoint(vertex.x, vertex.y, point1.type, i, point1.cut);

            type = point1.type == ShapePointType.Iron && point2.type == ShapePointType.Iron ? ShapePointType.Iron : ShapePointType.Normal;

            pointer++;
        }

        return points;
    }
    #endregion

    #region Actions
    /// <summary>
    /// Tests the segment against every edge, including the closing one, with a tolerance of 0.1.
    /// Each hit is inserted into intersections sorted by squared distance from point1. The search
    /// relies on tmpDistances holding only this call's distances, so intersections is expected to
    /// arrive empty.
    /// </summary>
    public void GetSegmentIntersectionPoints(Vector2 point1, Vector2 point2, ref List<IntersectionPoint> intersections)
    {
        ShapePoint point3, point4;
        IntersectionPoint intersection;

        int pointLength = shapePoints.Length;

        float intersectionDistance  = 0;
        int targetIndex             = 0;

        for (int i = 0; i < pointLength; i++)
        {
            point3 = shapePoints[i];
            point4 = shapePoints[(i+1) % pointLength];

            bool isIntersecting = iSlash.Math.SegmentsIntersection(point1, point2, point3, point4, out intersection, 0.1f);

            if (isIntersecting)
            {
                intersectionDistance    = iSlash.Math.DistanceSquared(point1, new Vector2(intersection.x, intersection.y));

                targetIndex = 0;

                // Finds the first slot whose stored distance is not smaller; hits at distances 4,
                // 1 and 9 end up ordered [1, 4, 9].
                for (; targetIndex < intersections.Count && intersectionDistance > tmpDistances[targetIndex]; targetIndex++) {}

                if (tmpDistances == null)
                {
                    tmpDistances = new List<float>(pointLength);
                }

                tmpDistances.Insert(targetIndex, intersectionDistance);
                intersections.Insert(targetIndex, intersection);
            }
        }

        if (tmpDistances != null)
        {
            tmpDistances.Clear();
        }
    }

    /// <summary>
    /// Returns the first hit in edge order, which is not necessarily the hit closest to point1.
    /// </summary>
    public bool GetSegmentIntersectionPoint(Vector2 point1, Vector2 point2, out IntersectionPoint intersection)
    {
        ShapePoint point3, point4;

        int pointLength = shapePoints.Length;

        for (int i = 0; i < pointLength; i++)
        {
            point3 = shapePoints[i];
            point4 = shapePoints[(i+1) % pointLength];

            bool isIntersecting = iSlash.Math.SegmentsIntersection(point1, point2, point3, point4, out intersection, 0.1f);

            if (isIntersecting)
            {
                return true;
            }
        }

        intersection = IntersectionPoint.zero;

        return false;
    }

    /// <summary>
    /// Calculates slices
    /// </summary>
    /// <param name="point1">Point1</param>
    /// <param name="point2">Point2</param>
    /// <param name="slices1">Polygon containing the slice of the first half of the shape.</param>
    /// <param name="slices2">Polygon containing the slice of the second part of the shape.</param>
    /// <returns>True if the method proceeds.</returns>
    public bool GetSlices(IntersectionPoint point1, IntersectionPoint point2, out ShapePoint[] slices1, out ShapePoint[] slices2, out bool shapeIsToTheRightOfCut)
    {
        slices1 = slices2 = null;
        shapeIsToTheRightOfCut = false;

        // Each intersection is mapped to the shape point it matches by its o-coordinates or its
        // own coordinates; -1 means no match, and the method fails with null slices.
        point1.index    = GetRealPointIndex(point1);
        point2.index    = GetRealPointIndex(point2);

        if (point1.index == -1 || point2.index == -1)
        {
            return false;
        }

        // e1 becomes the intersection with the lower point index. When both share an index, the
        // flag is false and point2 is taken as e1.
        shapeIsToTheRightOfCut = point1.index < point2.index;
        
        IntersectionPoint e1, e2;

        if (shapeIsToTheRightOfCut)
        {
            e1 = point1;
            e2 = point2;
        }
        else
        {
            e1 = point2;
            e2 = point1;
        }

        int cut1		= shapePoints[e1.index].cut;
        int cut2		= shapePoints[e2.index].cut;
        // A new cut point gets cut 2 when the vertex starting its edge already has cut 1 or 2;
        // otherwise it gets 1 or -1 depending on the slice.
        bool u1			= cut1 == 1 || cut1 == 2;
        bool u2			= cut2 == 1 || cut2 == 2;
        
        int newPointIndex;

        if (tmpSlicePoints1 == null)
        {
            tmpSlicePoints1 = new List<ShapePoint>(shapePoints.Length);
        }

        if (tmpSlicePoints2 == null)
        {
            tmpSlicePoints2 = new List<ShapePoint>(shapePoints.Length);
        }

        ShapePoint point;

        newPointIndex = 0;

        for (int i = 0; i < shapePoints.Length; i++)
        {
            point = shapePoints[i];

            point.index = newPointIndex++;

            tmpSlicePoints1.Add(point);

            if (e1.index == i)
            {
                tmpSlicePoints1.Add(new ShapePoint(e1.x, e1.y, ShapePointType.Normal, newPointIndex++, u1 ? 2 : 1));
                tmpSlicePoints1.Add(new ShapePoint(e2.x, e2.y, e2.type, newPointIndex++, u2 ? 2 : -1));
                // Jumping to e2.index skips the points between the cuts. With 6 points, e1 at 1
                // and e2 at 4, slice 1 is p0, p1, E1, E2, p5.
                i = e2.index;
            }
        }

        newPointIndex = 0;

        tmpSlicePoints2.Add(new ShapePoint(e1.x, e1.y, e1.type, newPointIndex++, u1 ? 2 : -1));

        // Slice 2 covers the other side: for the same example it is E1, p2, p3, p4, E2, with
        // indices renumbered from 0.
        for (int i = e1.index + 1; i < shapePoints.Length; i++)
        {
            point = shapePoints[i];

            point.index = newPointIndex++;

            tmpSlicePoints2.Add(point);

            if (e2.index == i)
            {
                tmpSlicePoints2.Add(new ShapePoint(e2.x, e2.y, ShapePointType.Normal, newPointIndex++, u2 ? 2 : 1));
                break;
            }
        }

        // A cut that lands exactly on an existing vertex would otherwise leave two identical
        // neighbouring points.
        ClearDublicatePoints(ref tmpSlicePoints1);
        ClearDublicatePoints(ref tmpSlicePoints2);

        slices1 = tmpSlicePoints1.ToArray();
        slices2 = tmpSlicePoints2.ToArray();

        tmpSlicePoints1.Clear();
        tmpSlicePoints2.Clear();

        return true;
    }

    /// <summary>
    /// Compacts in place, keeping each point that differs from the last kept one, so only adjacent
    /// duplicates collapse. The first and last points are not compared. For example, [A,A,B,B,C]
    /// becomes [A,B,C].
    /// </summary>
    void ClearDublicatePoints(ref List<ShapePoint> array)
    {
        if (array.Count <= 1)
        {
            return;
        }

        ShapePoint point1, point2;

        int writeIndex = 0;

        for (int readIndex = 1; readIndex < array.Count; readIndex++)
        {
            point1 = array[readIndex];
            point2 = array[writeIndex];

            if (point2.x != point1.x || point2.y != point1.y)
            {
                if (writeIndex != readIndex)
                {
                    array[writeIndex + 1] = array[readIndex];
                }

                writeIndex++;
            }
        }

        // Turns the last kept index into a count; in the example, writeIndex goes from 2 to 3 and
        // everything from index 3 on is removed.
        writeIndex++;

        if (writeIndex < array.Count)
        {
            array.RemoveRange(writeIndex, array.Count - writeIndex);
        }
    }

    int GetRealPointIndex(IntersectionPoint intersectionPoint)
    {
        for (int i = 0; i < shapePoints.Length; i++)
        {
            ShapePoint point = shapePoints[i];

            // Uses exact float equality, and the first matching point wins.
            if ( (point.x == intersectionPoint.ox && point.y == intersectionPoint.oy) || (point.x == intersectionPoint.x && point.y == intersectionPoint.y) )
            {
                return i;
            }
        }

        return -1;
    }

    public bool PointIsInside(Vector2 point)
    {
        return iSlash.Math.PointInPolygon(point, shapePoints);
    }
    #endregion

    #region Collider
    public void AddCollider(ShapeColliderType colliderType, Mesh mesh = null, bool isTrigger = false)
    {
        // Allows at most one collider; later calls do nothing while one exists.
        if (currentShapeCollider != null || colliderType == ShapeColliderType.None)
        {
            return;
        }

        if (colliderType == ShapeColliderType.BoxCollider)
        {
            AddBoxCollider(isTrigger);
        }
        else if (colliderType == ShapeColliderType.MeshCollider)
        {
            AddMeshCollider(mesh, isTrigger);
        }
    }

    void AddBoxCollider(bool isTrigger = false)
    {
        BoxCollider boxCollider = shapeColliderHost.AddComponent<BoxCollider>();

        if (shapeColliderHost != shape)
        {
            // The mesh bounds are in the child's space, which matches the root's space because the
            // child sits at local origin with identity rotation.
            boxCollider.center  = meshFilter.mesh.bounds.center;
            boxCollider.size    = meshFilter.mesh.bounds.size;
        }

        boxCollider.isTrigger   = isTrigger;
        currentShapeCollider        = boxCollider;
    }

    void AddMeshCollider(Mesh mesh, bool isTrigger = false, bool convex = true)
    {
        MeshCollider meshCollider = shapeColliderHost.AddComponent<MeshCollider>();

        meshCollider.sharedMesh = mesh;
        // Convex defaults to true, and a null mesh is allowed; UpdateCollider later assigns the
        // filter's shared mesh.
        meshCollider.convex     = convex;
        meshCollider.isTrigger  = isTrigger;

        currentShapeCollider = meshCollider;
    }

    /// <summary>
    /// Call this after the mesh changes, for example after a cut, so the collider follows the new
    /// shape; it does nothing when no collider was added.
    /// </summary>
    public void UpdateCollider()
    {
        if (currentShapeCollider is MeshCollider)
        {
            ((MeshCollider)currentShapeCollider).sharedMesh = meshFilter.sharedMesh;
        }
        else if (currentShapeCollider is BoxCollider)
        {
            BoxCollider boxCollider = (BoxCollider)currentShapeCollider;
            Bounds bounds    = meshFilter.sharedMesh.bounds;

            boxCollider.center = bounds.center;
            boxCollider.size   = bounds.size;
        }
    }
    #endregion
}
