/*
 * Keeps an obstacle's outline in two frames and cuts it along a line. oShapePoints hold the
 * outline around the obstacle's own origin, and _shapePoints hold the same points rotated by
 * _angle and moved to _position, which is the frame the slice line is tested in. Each Slice finds
 * where the line crosses the outline, keeps one piece, rebuilds oShapePoints from it and returns
 * the other piece as a new object. One overload does this through CutShape and a RemovedObstacle,
 * the other through the ShatterTool hulls set up by InitShatterToolkit. Areas are tracked so
 * callers can see how much remains.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixtefen;
using iSlash;

// Logic around old object for slice and create new object
public class ObstacleShape : DynamicShape {

    /// <summary>
    /// Outline in the obstacle's unrotated local frame, the source for every placement update.
    /// </summary>
    private ShapePoint[] oShapePoints;

    /// <summary>
    /// Last position applied; only its x and y affect the outline.
    /// </summary>
    private Vector3 _position;
    public Vector3 position { get { return _position; } }

    private float _angle;

    private float _originalArea;
    public float originalArea { get { return _originalArea; } }

    private float _currentArea;
    public float currentArea { get { return _currentArea; } }

    /// <summary>
    /// Remaining fraction of the starting area, e.g. 2 of 8 gives 0.25; a zero original area yields
    /// infinity or NaN rather than an error.
    /// </summary>
    public float areaPercentage { get { return _currentArea / _originalArea; } }

    // Management
    protected ShatterTool _shatter;
    public ShatterTool shatter { get { return _shatter; } }

    [Header("Shape Settings")]

    public MeshCreatorSettings meshSettings;

    [Header("Materials")]
    public Material frontMaterial;
    public Material backMaterial;
    public Material insideMaterial;

    [Space(5)]
    public Material frontMaterialMid;
    public Material backMaterialMid;
    public Material insideMaterialMid;

    [Space(5)]
    public Material frontMaterialLow;
    public Material backMaterialLow;
    public Material insideMaterialLow;

	/// <summary>
	/// Reused by both Slice overloads and emptied on both of their return paths, so one cut's
	/// intersections do not carry into the next.
	/// </summary>
	private List<IntersectionPoint> tmpIntersections = new List<IntersectionPoint>(3);

    /// <summary>
    /// points are local to the obstacle; position and angle then place them.
    /// </summary>
    public ObstacleShape Init(Vector3[] points, Vector2 position, float angle) {
        int n = points.Length;

        ShapePoint[] shapePoints = new ShapePoint[n];

        for (int i = 0; i < n; i++)
            shapePoints[i] = new ShapePoint(points[i].x, points[i].y, ShapePointType.Normal, i, 0);

        Material[] materials = null;

        // Medium quality uses the mid set when all three exist. Otherwise any non-High quality
        // falls to the low set when it is complete, so Medium without mid materials can still get
        // the low set. The full set is the fallback. Order is back, front, inside.
        if (QualityManager.qualitySettings.materialQuality == QualityManager.QualityLevel.Medium && frontMaterialMid != null && backMaterialMid != null && insideMaterialMid != null)
            materials = new Material[] { backMaterialMid, frontMaterialMid, insideMaterialMid };
        else if (QualityManager.qualitySettings.materialQuality != QualityManager.QualityLevel.High && frontMaterialLow != null && backMaterialLow != null && insideMaterialLow != null)
            materials = new Material[] { backMaterialLow, frontMaterialLow, insideMaterialLow };
        else
            materials = new Material[] { backMaterial, frontMaterial, insideMaterial };

        base.Init(shapePoints, materials, meshSettings, null);

        // The local copy is taken before placement because the update overwrites _shapePoints from
        // it. A first call at (0,0) with angle 0 returns early, which is fine since the unmoved
        // outline already matches that pose.
        oShapePoints = (ShapePoint[])_shapePoints.Clone();
        UpdateShapePointsByPositionAndAngle(position, angle);
        _originalArea = _currentArea = Math.ShapeArea(_shapePoints);

        return this;
    }

    public void InitShatterToolkit() {
        // Runs once: the tool and its helpers are added to _shape a single time. The mesh-based
        // Slice calls _shatter, which is assigned here.
        if (_shatter != null)
            return;

        _shatter = _shape.AddComponent<ShatterTool>();
        _shatter.FillCut = true;
        _shatter.SendPreSplitMessage = true;
        _shatter.SendPostSplitMessage = true;

        _shape.AddComponent<TargetUvMapper>();
        _shape.AddComponent<HierarchyHandler>();
    }

    public void ChangeColor(Color color) {
        foreach (Material material in _shapeMaterials)
            material.color = color;
    }

    public void UpdateShapePointsByPositionAndAngle(Vector3 position, float angle) {
        // Skips the work when the pose is unchanged; the z of the position is neither compared nor
        // used for the points.
        if (_position.x == position.x && _position.y == position.y && _angle == angle)
            return;

        _position = position;
        _angle = angle;

        // Each placed point is rebuilt from the local copy, so repeated moves do not pile up
        // rounding.
        for (int i = 0; i < oShapePoints.Length; i++)
            _shapePoints[i] = ShapePoint.Rotate(oShapePoints[i], angle) + (Vector2)position;
    }

    /// <summary>
    /// Cuts along point1-point2, given in the same frame as _shapePoints. When shapePoints is
    /// given, it decides which piece stays: with isRemovedShapePoints the piece whose centre lies
    /// outside them stays, otherwise the piece whose centre lies inside. With null, the first piece
    /// stays. Returns false and a null piece when the line crosses the outline fewer than two
    /// times.
    /// </summary>
    public bool Slice(Vector2 point1, Vector2 point2, ShapePoint[] shapePoints, bool isRemovedShapePoints, out RemovedObstacle removedObstacle) {
		GetSegmentIntersectionPoints(point1, point2, ref tmpIntersections);

        if (tmpIntersections.Count > 1) {
            IntersectionPoint intersectionPoint1 = tmpIntersections[0];
            IntersectionPoint intersectionPoint2 = tmpIntersections[1];

            ShapePoint[] slice1;
            ShapePoint[] slice2;

            bool slice1Clockwise;

            GetSlices(intersectionPoint1, intersectionPoint2, out slice1, out slice2, out slice1Clockwise);

            if (slice1 == null)
                Debug.Log("--- ERROR");

            bool anyColorShape1; // Exception for Hexagon shape

            if (shapePoints != null)
                anyColorShape1 = isRemovedShapePoints ? !Math.PointInPolygon(Math.GetShapeCenter(slice1), shapePoints) :
                    Math.PointInPolygon(Math.GetShapeCenter(slice1), shapePoints);
            else
                anyColorShape1 = true;

			ShapePoint[] removedSlice = null;

            if (anyColorShape1) {
                _shapePoints = slice1;
                removedSlice = slice2;
            } else {
                _shapePoints = slice2;
                removedSlice = slice1;
            }

            _currentArea = Math.ShapeArea(_shapePoints);

            // Clear unused shapePoints
            Vector2 basePoint = _position;
            // Both pieces go back to the local frame by subtracting the position and rotating by
            // -_angle, undoing UpdateShapePointsByPositionAndAngle; the local array is reused only
            // when the point count is unchanged.
            int n = _shapePoints.Length;

            if (n != oShapePoints.Length)
                oShapePoints = new ShapePoint[n];

            for (int i = 0; i < n; i++)
                oShapePoints[i] = ShapePoint.Rotate(_shapePoints[i] - basePoint, -_angle);

            // removedSlice is converted in place, so the array produced by GetSlices is itself
            // changed.
            for (int i = 0; i < removedSlice.Length; i++)
                removedSlice[i] = ShapePoint.Rotate(removedSlice[i] - basePoint, -_angle);

            // The cut line is converted the same way, so CutShape works entirely in the local
            // frame.
            Vector2 localPoint1 = Math.RotateVector(point1 - basePoint, -_angle);
            Vector2 localPoint2 = Math.RotateVector(point2 - basePoint, -_angle);

			CutShape(oShapePoints, removedSlice, localPoint1, localPoint2, anyColorShape1, slice1Clockwise);

			// The cut-off piece becomes a separate object that shares this shape's materials, mesh
			// settings and mesh creator. It takes this object's position and rotation so its local
			// points line up.
			GameObject removedPiece = new GameObject("_Removed_Piece");
			removedPiece.layer = gameObject.layer;
			removedObstacle = removedPiece.AddComponent<RemovedObstacle>();
			removedObstacle.Init(removedSlice, _shapeMaterials, meshSettings, _meshCreator);

            removedObstacle.gameObject.layer = gameObject.layer;

            Transform removedObstacleTransform = removedPiece.transform;
            removedObstacleTransform.position = transform.position;
            removedObstacleTransform.rotation = transform.rotation;
			tmpIntersections.Clear();

            return true;
        }

        removedObstacle = null;
		tmpIntersections.Clear();
        return false;
    }

    /// <summary>
    /// Mesh-based cut: the ShatterTool splits the mesh by slicePlanes while the outline is split
    /// along point1-point2, and the piece whose centre lies outside removedShapePoints stays.
    /// Returns false and a null piece unless the line crosses twice and the split yields more than
    /// one hull.
    /// </summary>
    public bool Slice(Vector2 point1, Vector2 point2, Plane[] slicePlanes, ShapePoint[] removedShapePoints, out GameObject removedShape) {
		GetSegmentIntersectionPoints(point1, point2, ref tmpIntersections);

        if (tmpIntersections.Count > 1) {
            IList<IHull> hulls;

            // Get hulls from Shatter tool
            _shatter.Split(slicePlanes, out hulls);

            // Is cuttable?
            if (hulls.Count > 1) {
                // Intersections
                IntersectionPoint intersectionPoint1 = tmpIntersections[0]; // INTERSECTION POINT 1
                IntersectionPoint intersectionPoint2 = tmpIntersections[1]; // INTERSECTION POINT 2

                // Slices
                ShapePoint[] slice1Points;
                ShapePoint[] slice2Points;
                bool isFirstClockwise;

                GetSlices(intersectionPoint1, intersectionPoint2, out slice1Points, out slice2Points, out isFirstClockwise);

                // Exception for Hexagon shape
                bool anyColorShape = !Math.PointInPolygon(Math.GetShapeCenter(slice1Points), removedShapePoints);

                // Set current ShapePoints
                _shapePoints = anyColorShape ? slice1Points : slice2Points;

                // Clear unused shapePoints
                int n = _shapePoints.Length;
                // Unlike the other overload, this one always reallocates the local array.
                oShapePoints = new ShapePoint[n];

                for (int i = 0; i < n; i++)
                    oShapePoints[i] = ShapePoint.Rotate(_shapePoints[i] - (Vector2)_position, -_angle);

                _currentArea = Math.ShapeArea(_shapePoints);

                IHull resultHull = hulls[0];
                IHull removedHull = hulls[1];

                // Sort hulls by current shapePoints because TriangulationTools swap some of them and this cause mistake
                Mesh resultMesh = resultHull.GetMesh();
                Mesh removedMesh;

                // Keeping the first piece with rising intersection indexes, or the second piece
                // with falling ones, makes hulls[1] the kept hull, so the pair is swapped.
                if ((anyColorShape && intersectionPoint1.index < intersectionPoint2.index) || (!anyColorShape && intersectionPoint1.index > intersectionPoint2.index)) {
                    Utils.Swap(ref resultHull, ref removedHull);

                    removedMesh = resultMesh;
                    resultMesh = resultHull.GetMesh();
                } else
                    removedMesh = removedHull.GetMesh();

                // Set new mesh and hull
                _meshFilter.sharedMesh = resultMesh;
                shatter.SetNewHull(resultHull);

                // Create new removed shape
                removedShape = new GameObject("Obstacle_Removed");
                // The removed piece gets only a mesh filter and a renderer sharing this shape's
                // materials, with no collider, and copies this object's position, scale and local
                // rotation.
                removedShape.layer = gameObject.layer;
                Transform t = removedShape.transform;

                t.position = transform.position;
                t.localScale = transform.localScale;
                t.localRotation = transform.localRotation;

                // Create removed part
                MeshFilter meshFilter = removedShape.AddComponent<MeshFilter>();
                meshFilter.sharedMesh = removedMesh;
                MeshRenderer meshRenderer = removedShape.AddComponent<MeshRenderer>();
                meshRenderer.sharedMaterials = _shapeMaterials;

				tmpIntersections.Clear();
                return true;
            }
        }

        removedShape = null;
		tmpIntersections.Clear();
        return false;
    }
}
