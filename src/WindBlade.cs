/*
 * Builds a ring of shrinking blades that orbit a centre on a circle, moved along a path or by free
 * rotation through the MoveableObject base. Init creates the blades, a dashed radius line and a
 * trail, then leaves the root transform unrotated, so rotation lives only in UpdateBlades, which
 * places each blade on the circle from _rotationAngle. UpdateBladePoints turns each blade's
 * rectangle template into outline points in the parent's space, which IsBladeCollideWithSegment
 * tests against segments. Kick detaches everything and flings the blades and core as physics
 * bodies.
 */
using UnityEngine;
using iSlash;
using PigeonCoopToolkit.Effects.Trails;
using Vectrosity;

public class WindBlade : MoveableObject {
	public static readonly float podRadius = 0.15f;

	[System.NonSerialized]
	public bool isDebugMode = false;
	
	[Header("Materials")]
	public Material lineMaterial;

	[Header("Prefabs")]
	public GameObject bladePrefab;
	public GameObject trailPrefab;

	[Header("Settings")]
	public float bladeScale = 1.2f;
	public float bladeScaleDown = 0.1f;
	public float bladeSpace = 0.0f;
	public ShapeColliderType shapeColliderType = ShapeColliderType.BoxCollider;
	public ShapeColliderType removedShapeColliderType = ShapeColliderType.BoxCollider;

	private Transform[] blades;
	private SmoothTrail trail;
	private ShapePoint[][] bladePoints;
	private ShapePoint[][] oBladePoints;
	private int _bladeCount = 5;
	
	private float _radius;
	private float _unitAngle;
	private Vector2 bladeSize = Vector2.zero;
	private Transform line;
	private bool isBladePointsDirty;

	public void Init (GameController controller, BoundaryShape shape, Transform parent, int formationId, Vector2 position, float length, float angle, int bladeCount, MoveableRotateType rotationType, PathData pathData = null) {
		_isMoving = (pathData != null && pathData.points != null && pathData.points.Count > 0 || (rotationType != MoveableRotateType.None && _rotationSpeed > 0));
		_rotationAngle = angle;
		_bladeCount = bladeCount;
		
		_radius = length;
		// Arc length per degree on a circle of this radius, 2πr/360; with length 1 it is about
		// 0.01745, and UpdateBlades divides blade widths by it to get angular spacing.
		_unitAngle = length * 2.0f * Mathf.PI / 360.0f;

		CreateBlades();
		UpdateSizes();

		Init(controller, shape, parent, formationId, position, 0, angle, rotationType, pathData, false);
		
		// The root stays unrotated because UpdateBladePoints adds blade local positions to
		// _position without applying any root rotation.
		transform.localRotation = Quaternion.identity;
		UpdateBladePoints();
	}

	private void CreateBlades () {
		blades = new Transform[_bladeCount];
		for (int i = 0; i < _bladeCount; i ++) {
			blades[i] = Object.Instantiate(bladePrefab).transform;
			// Each later blade is smaller by bladeScaleDown, e.g. 1.2, 1.1, 1.0 with the defaults.
			blades[i].localScale = new Vector3(bladeScale - i * bladeScaleDown, bladeScale - i * bladeScaleDown, bladeScale - i * bladeScaleDown);
			blades[i].parent = transform;
		}
		// Dividing the first blade's bounds by its scale recovers the unscaled blade size used for
		// spacing and hit outlines.
		bladeSize = (Vector2)blades[0].GetComponent<MeshRenderer>().bounds.size / bladeScale;

		bladePoints = new ShapePoint[_bladeCount][];
		oBladePoints = new ShapePoint[_bladeCount][];

		for (int i = 0; i < _bladeCount; i ++) {
			float tempScale = bladeScale - i * bladeScaleDown;
			// Five corners with the last repeating the first close the rectangle; the modulo in
			// GetBladeSegmentIntersectionPoint makes the final edge zero length.
			oBladePoints[i] = new ShapePoint[5];
			oBladePoints[i][0] = new ShapePoint(-bladeSize.x * 0.5f * tempScale, bladeSize.y * 0.5f * tempScale, ShapePointType.Normal, 0, 0);
			oBladePoints[i][1] = new ShapePoint(bladeSize.x * 0.5f * tempScale, bladeSize.y * 0.5f * tempScale, ShapePointType.Normal, 1, 0);
			oBladePoints[i][2] = new ShapePoint(bladeSize.x * 0.5f * tempScale, -bladeSize.y * 0.5f * tempScale, ShapePointType.Normal, 2, 0);
			oBladePoints[i][3] = new ShapePoint(-bladeSize.x * 0.5f * tempScale, -bladeSize.y * 0.5f * tempScale, ShapePointType.Normal, 3, 0);
			oBladePoints[i][4] = new ShapePoint(-bladeSize.x * 0.5f * tempScale, bladeSize.y * 0.5f * tempScale, ShapePointType.Normal, 4, 0);

			// A separate array per blade, so UpdateBladePoints can overwrite it while the
			// unrotated template stays intact.
			bladePoints[i] = (ShapePoint[])oBladePoints[i].Clone();
		}

		Vector3[] points = new Vector3[2];
		points[0] = new Vector3(0.1f, 0.0f, 0.0f);
		points[1] = new Vector3(_radius - 0.2f, 0.0f, 0.0f);

		VectorLine line = new VectorLine("Dashline", points, new Material(lineMaterial), Config.dashlineThickness, LineType.Continuous);
		line.layer = LayerMask.NameToLayer(Config.layerName3D);
		line.textureScale = 1;
		line.material.color = new Color(1, 1, 1, 0.5f);
		line.Draw3D();
		this.line = line.vectorObject.transform;
		this.line.parent = transform;
		this.line.localPosition = Vector3.zero;

		trail = Object.Instantiate(trailPrefab).GetComponent<SmoothTrail>();
		trail.transform.parent = blades[_bladeCount - 1].transform;
		trail.transform.localPosition = new Vector3(-0.1f, 0, 0);
		trail.Emit = true;

		UpdateBlades();
	}

	private float GetBladeScale (int number, int totalCount) {
		// If the smallest blade would fall below 30% of bladeScale, the step is reset so the total
		// shrink is 70%; e.g. scale 1.2, 10 blades, step 0.1 gives 0.2 < 0.36, so the step becomes
		// 0.084. This changes the field itself.
		if (bladeScale - totalCount * bladeScaleDown < bladeScale * 0.3f) {
			bladeScaleDown = bladeScale * 0.7f / totalCount;
		}
		
		return bladeScale - number * bladeScaleDown;
	}

	void UpdateBlades () {
		float currentAngle = _rotationAngle % 360;
		float moveDirection = _rotateType == MoveableRotateType.CW ? 1 : -1;
		float subAngle = 0;
		for (int i = 0; i < blades.Length; i ++) {
			if (i > 0) {
				// Each blade trails the one before by its own scaled width plus bladeSpace, turned
				// into degrees; e.g. width 0.2, scale 1.1, radius 1 adds about 12.6°. The sign
				// follows the rotation direction.
				subAngle += moveDirection * (bladeSize.x * (bladeScale - bladeScaleDown * i) + bladeSpace) / _unitAngle;
			}
			float tempAngle = currentAngle + subAngle;
			float radAngle = tempAngle * Mathf.Deg2Rad;
			blades[i].localPosition = new Vector3(Mathf.Cos(radAngle) * _radius, Mathf.Sin(radAngle) * _radius, 0);
			// Turns the blade tangent to the circle, facing the direction of travel.
			blades[i].localRotation = Quaternion.Euler(0, 0, tempAngle - moveDirection * 90);
		}

		line.localRotation = Quaternion.Euler(0, 0, currentAngle);
	}

	protected override void UpdateTransform (float delta) {
		transform.localPosition = _position;
		UpdateBlades();
	}

	protected override void UpdateLogic (float delta) {
		if (_isMoving) {
			if (path != null) {
				UpdatePositionByPath(delta, false);
			} else {
				UpdateFreeMovementRotation(delta, Vector3.zero);
			}

			isBladePointsDirty = true;
			// Recomputed right after movement so collision tests see the current pose.
			UpdateBladePoints();
		}
	}

	private void UpdateBladePoints () {
		for (int i = 0; i < _bladeCount; i ++) {
			for (int j = 0; j < oBladePoints[i].Length; j ++) {
				// Rotates the template by the blade's own angle, then offsets by the root position
				// and the blade's place on the circle.
				bladePoints[i][j] = ShapePoint.Rotate(oBladePoints[i][j], blades[i].localEulerAngles.z) + (Vector2)_position + (Vector2)blades[i].localPosition;
			}
		}
	}
	
	protected override Vector2 GetBoundaryShapeIntersectionVector (Vector2 position, float angle) {
		Vector2 intersectionVector = Vector2.zero;
		float distance = 0;
		// The hidden core is treated as a circle of podRadius against the boundary outline.
		Math.CircleSegmentIntersectionVector(_boundaryShape.shapePoints, true, position, podRadius, ref distance, ref intersectionVector);
		return intersectionVector;
	}

	public bool IsBladeCollideWithSegment (Vector2 point1, Vector2 point2, out Vector3 worldCollidePoint) {
		if (isBladePointsDirty) {
			UpdateBladePoints();
			isBladePointsDirty = false;
		}
		
		IntersectionPoint mIntersection;
		bool intersectionExist = GetBladeSegmentIntersectionPoint(point1, point2, out mIntersection);
		Matrix4x4 TM = boundaryShape.transform.localToWorldMatrix;
		// Converts the hit from boundary-shape space to world at the blades' depth; with no hit
		// this yields the shape origin, so callers must check the return value.
		worldCollidePoint = TM.MultiplyPoint(new Vector3(mIntersection.x, mIntersection.y, blades[0].position.z));
		return intersectionExist;
	}
	
	private bool GetBladeSegmentIntersectionPoint (Vector2 point1, Vector2 point2, out IntersectionPoint intersection) {
		ShapePoint mPoint1, mPoint2;
		for (int i = 0; i < _bladeCount; i ++) {
			int bladePointCount = bladePoints[i].Length;
			for (int j = 0; j < bladePointCount; j ++) {
				mPoint1 = bladePoints[i][j];
				mPoint2 = bladePoints[i][(j + 1) % bladePointCount];

				// The first edge crossed wins, checked from the largest blade down, with a
				// tolerance of 0.1.
				if (iSlash.Math.SegmentsIntersection(point1, point2, mPoint1, mPoint2, out intersection, 0.1f)) {
					return true;
				}
			}
		}

		intersection = IntersectionPoint.zero;
		return false;
	}

	public override void Kick (Vector3 force, Vector3 torque, bool autoKick = false) {
		// A second kick is ignored.
		if (_isKicked) {
			return;
		}

		_isKicked = true;

		Detach();

		if (shadow != null) {
			shadow.SetActive(false);
		}

		// Disabling the component stops further movement and blade updates while the parts fly
		// off.
		this.enabled = false;
		
		// Blade parts
		foreach (Transform blade in blades) {
			KickPart(blade.gameObject, blade.gameObject, force * UnityEngine.Random.Range(1.0f, 1.4f), torque * UnityEngine.Random.Range(1.0f, 1.25f), true);
		}

		// Core part (Hidden)
		KickPart(gameObject, parts[0], force, torque, false);
	}

	private void KickPart (GameObject part, GameObject model, Vector3 force, Vector3 torque, bool useRandomForce) {
		part.transform.parent = null;

		Rigidbody mrigidbody = part.GetComponent<Rigidbody>();
		if (mrigidbody == null) {
			mrigidbody = part.AddComponent<Rigidbody>();
		}
	
		if (useRandomForce) {
			// Only blades get a random left or right sign on the horizontal push.
			force.x *= Duello.Utils.PlusOrMinus();
		}
		mrigidbody.AddForce(force, ForceMode.Impulse);
		mrigidbody.AddTorque(torque, ForceMode.Impulse);

		// Remover is given the model so it can clean up the part.
		Remover remover = part.AddComponent<Remover>();
		remover.model = model;
	}

	protected override void OnDetached () {
		base.OnDetached();
		
		// Hides the radius line and stops the trail before releasing this object from its boundary
		// shape.
		line.gameObject.SetActive(false);
		trail.Emit = false;
		_boundaryShape.DetachObject(this);
	}
}
