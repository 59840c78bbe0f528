/*
 * Builds a slim four-sided iron strip along one boundary edge, from a chosen boundary point to the
 * next, and keeps it looking right on that edge. Init reads the neighbouring boundary points and
 * the mesh settings, derives the strip's outline, pose and tilt, then passes them to the base
 * Init. _slope is set there and reused later to tilt the fire animation. Theme colour is applied
 * at once if the theme is ready, otherwise by the theme-ready event subscribed while enabled.
 */
using UnityEngine;
using iSlash;

public class IronEdge : BaseObstacle {

    /// <summary>
    /// Mean squared length of the strip's long sides, refreshed by UpdateSizes.
    /// </summary>
    float _lengthSqr;
    public float lengthSqr { get { return _lengthSqr; } }

    /// <summary>
    /// Tilt in degrees about the local x axis; it stays 0 unless the boundary has a slide, and 0
    /// means no tilt is applied.
    /// </summary>
    float _slope;

    /// <summary>
    /// Kept out of Unity serialization, so it is not saved with the object and starts false.
    /// </summary>
    [System.NonSerialized]
    public bool isDebugMode;

    const float defaultWidth = 0.12f;

    /// <summary>
    /// The strip covers the edge from pointIndex to pointIndex+1, while the point before it and the
    /// point after the edge shape the cut ends. Indices wrap: with 5 points and pointIndex 4 the
    /// edge runs 4 to 0, d is point 1 and the previous point is 3; with pointIndex 0 the previous
    /// point is 4.
    /// </summary>
    public void Init(GameController controller, BoundaryShape boundaryShape, Transform parent, int pointIndex) {
        ObstacleShape obstacleShape = GetComponent<ObstacleShape>();

        ShapePoint[] boundaryShapePoints = boundaryShape.shapePoints;
        int n = boundaryShapePoints.Length;

        boundaryShapePoints[pointIndex].type = ShapePointType.Iron;

        int prevIndex = pointIndex - 1;

        if (prevIndex < 0)
            prevIndex += n;

        ShapePoint prev = boundaryShapePoints[prevIndex];
        ShapePoint next = boundaryShapePoints[(pointIndex + 1) % n];

        Vector2 a = prev.ToVector2();
        Vector2 b = boundaryShapePoints[pointIndex].ToVector2();
        Vector2 c = next.ToVector2();
        Vector2 d = boundaryShapePoints[(pointIndex + 2) % n].ToVector2();

        MeshCreatorSettings meshSettings = obstacleShape.meshSettings;
        MeshCreatorSettings boundaryMeshSettings = boundaryShape.meshSettings;

        float width = defaultWidth;
        float slideWidth = 0f;
        float slideHeight = 0f;

        // A cut of 0 or -1 lets the strip follow the boundary's upper inset, and the strip widens
        // to the slanted face: inset 0.1 and height 0.1 give width about 0.141 and _slope 45,
        // while inset 0.2 with height 0.1 gives _slope about 26.6.
        if (boundaryShapePoints[pointIndex].cut == 0 || boundaryShapePoints[pointIndex].cut == -1) {
            slideWidth = boundaryMeshSettings.upperInset; // slide width

            if (slideWidth > 0) {
                slideHeight = boundaryMeshSettings.upperHeight;
                width = Mathf.Sqrt(slideHeight * slideHeight + slideWidth * slideWidth);
				
                _slope = 90f - Mathf.Atan(slideWidth / slideHeight) * 180f / Mathf.PI;

                obstacleForObject = false;
            }
        }

        // With no slide the strip keeps the default width and gets a small corner bevel.
        if (slideWidth == 0) {
            obstacleForObject = true;

			meshSettings.cornerBevel = 0.025f;
        }

        // Half of each corner angle sets how the strip's ends are cut; a negative result is folded
        // by adding 180, so -30 becomes 150.
        float angleA = 180f - Math.AngleBetweenTwoLines(a, b, c) * 0.5f;
        float angleC = Math.AngleBetweenTwoLines(b, c, d) * 0.5f;

		if(angleA < 0f)
			angleA = 180f + angleA;
		
		if(angleC < 0f)
			angleC = 180f + angleC;

        float angleARad = angleA * Mathf.Deg2Rad;
        float angleCRad = angleC * Mathf.Deg2Rad; 

        float bcX = (c.x - b.x);
        float bcY = (c.y - b.y);

        float angle = Mathf.Atan2(bcY, bcX) * Mathf.Rad2Deg;

        float fullWidth = Mathf.Sqrt(bcX * bcX + bcY * bcY);
        float fullHeight = meshSettings.upperHeight + meshSettings.bevelHeight + meshSettings.baseHeight;

        // The pivot centres the top edge on x and puts it half a width above y, with the lower
        // corners a further width plus 0.1 below. Each lower corner shifts along x by cot(angle)
        // times width: 90 degrees gives almost no shift and 45 degrees shifts it by one width.
        Vector3 pivot = new Vector3(-fullWidth * 0.5f, width * 0.5f, fullHeight * 0.5f);

        Vector3[] shapePoints = new Vector3[4];

        shapePoints[0] = pivot;
        shapePoints[1] = new Vector3(pivot.x + fullWidth, pivot.y, pivot.z);
        shapePoints[2] = new Vector3(pivot.x + fullWidth - 1f / Mathf.Tan(angleCRad) * width, pivot.y - width - 0.1f, pivot.z);
        shapePoints[3] = new Vector3(pivot.x - 1f / Mathf.Tan(angleARad) * width, pivot.y - width - 0.1f, pivot.z);

        // The strip is placed at the edge midpoint, moved half its width against the normal at
        // angle+90 degrees.
        float angleRad = (angle + 90f) * Mathf.Deg2Rad;

        Vector2 position = new Vector2(
            (b.x + c.x) * 0.5f - Mathf.Cos(angleRad) * width * 0.5f,
            (b.y + c.y) * 0.5f - Mathf.Sin(angleRad) * width * 0.5f);

		Init(controller, boundaryShape, parent, boundaryShape.formationId, shapePoints, position, angle, MoveableRotateType.DoNotRotate);

		// Only a sloped strip moves its inner shape: it is raised by the bevel height plus half
		// the slide height and rotated by _slope about x.
		if(_slope != 0f) {
			_shape.shape.transform.localPosition = new Vector3(0f, width * 0.5f - slideWidth * 0.5f, boundaryMeshSettings.bevelHeight + slideHeight * 0.5f);
			_shape.shape.transform.localRotation = Quaternion.Euler(_slope, 0f, 0f);
		}

		// Shadows stay off while attached; OnDetached turns them back on.
		_shape.meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

		// If the theme is not ready yet, OnUpdateTheme applies the colour once the assets arrive.
		if(ThemeManager.Instance.isCurrentThemeReady)
			ApplyThemeSettings();
    }

	protected override void SetFireModeEnabled(float interval, float delay, bool isOn) {
		base.SetFireModeEnabled(interval, delay, isOn);

		// The fire animation leans 20 degrees less than the strip, so with no slide it sits at
		// -20.
		_fireAnim.transform.localRotation = Quaternion.Euler(_slope - 20f, 0f, 0f);
	}

    protected override void Update() {
        base.Update();

        // Traces the outline in red each frame at the object's depth; the modulo joins the last
        // point back to the first.
        if (isDebugMode) {
            int next = 0;
            int count = _shape.shapePoints.Length;

            for (int i = 0; i < count; i++) {
                next = (i + 1) % count;

                Debug.DrawLine(new Vector3(_shape.shapePoints[i].x, _shape.shapePoints[i].y, transform.position.z),
                    new Vector3(_shape.shapePoints[next].x, _shape.shapePoints[next].y, transform.position.z),
                    Color.red);
            }
        }
    }

    public override void UpdateSizes() {
        base.UpdateSizes();

        if (_shape != null) {
            ShapePoint[] shapePoints = _shape.shapePoints;

            // For four or more points this averages the first and third edges, the strip's top and
            // bottom sides; otherwise only the first edge counts.
            if (shapePoints.Length > 3)
                _lengthSqr = (ShapePoint.DistanceSquared(shapePoints[0], shapePoints[1]) + ShapePoint.DistanceSquared(shapePoints[2], shapePoints[3])) * 0.5f;
            else
                _lengthSqr = ShapePoint.DistanceSquared(shapePoints[0], shapePoints[1]);
        }
    }

    protected override void OnDetached() {
        _shape.meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

        base.OnDetached();
    }

    private void ApplyThemeSettings() {
        Color? themeColor = ThemeManager.Instance.currentThemeData.ironEdgeColor;

        // A null theme colour falls back to white.
        SetColor(themeColor != null ? (Color)themeColor : Color.white);
    }

    private void OnUpdateTheme(string themeId) {
        ApplyThemeSettings();
    }

    protected override void OnEnable() {
        base.OnEnable();

        // Removing the handler in both OnDisable and OnDestroy is harmless: a new delegate with
        // the same target and method matches the stored one, and removing one that is not attached
        // does nothing.
        EventManager.OnThemeAssetsReady += new EventManager.ThemeAction(OnUpdateTheme);
    }

    protected override void OnDisable() {
        base.OnDisable();

        UnsubscribeEvent();
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        UnsubscribeEvent();
    }

    private void UnsubscribeEvent() {
        EventManager.OnThemeAssetsReady -= new EventManager.ThemeAction(OnUpdateTheme);
    }
}
