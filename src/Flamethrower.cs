/*
 * Models a flamethrower that either sits on a boundary shape or floats with the formation, may
 * follow a path or rotate, and switches its flame on and off on a timer. Init sets sizes and
 * movement state before the base initialisation, then gives the flame its size. A free-floating
 * unit copies the wobble of any other flamethrower at almost the same spot, so the two move as
 * one. UpdateLogic handles movement and the flame timer, and UpdateTransform applies the wobble
 * only to the drawn transform. CheckKickStatus uses the flame outline, or a circle around the
 * unit, to decide whether shapes still block it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Flamethrower : MoveableObject
{
	public static readonly float radius = 0.15f;

	[Header("Linked Objects")]
	public FlamethrowerFlame flame;

	private bool _isFlameEnabled;
	private bool _isFlameOn;

	private float _flameLoopDelay;
	private float _flameDurationOn;
	private float _flameDurationOff;

	private float durationTrackTime;

	private float laviAnimTime;

	private Vector3 _laviPosAnimStart;
	private Vector3 _laviPosAnimFactor;

	private float _laviRotAnimStart;
	private float _laviRotAnimFactor;

	/// <summary>
	/// Radius of the circle used in kick checks for rotating or paired units: 80% of the flame
	/// size.
	/// </summary>
	private float _autoKickCheckRadius;

	/// <summary>
	/// Set when this unit copied its wobble from another flamethrower at the same spot.
	/// </summary>
	private bool _isEngagedWithOtherFlamethrower;

	public Vector3 laviPosAnimStart
	{
		get { return _laviPosAnimStart; }
	}

	public Vector3 laviPosAnimFactor
	{
		get { return _laviPosAnimFactor; }
	}

	public float laviRotAnimStart
	{
		get { return _laviRotAnimStart; }
	}

	public float laviRotAnimFactor
	{
		get { return _laviRotAnimFactor; }
	}

	public void Init(GameController controller, BoundaryShape shape, Transform parent, int formationId, Vector2 position,
		float flameSize, float flameAngle, MoveableRotateType rotationType, PathData pathData = null, bool unbinded = false)
	{
		// Moving means either a path with points or a rotating type with a positive rotation
		// speed; the speed is read before base.Init.
		_isMoving = pathData != null && pathData.points != null && pathData.points.Count > 0 ||
		            (rotationType != MoveableRotateType.DoNotRotate && _rotationSpeed > 0f);
		_rotationAngle = flameAngle;

		// Example: a flame size of 2 gives a kick-check radius of 1.6.
		_autoKickCheckRadius = flameSize * 0.8f;

		UpdateSizes();

		base.Init(controller, shape, parent, formationId, position, 0f, flameAngle, rotationType, pathData, unbinded);

		// The flame is set up after base.Init and starts off, with no animation.
		flame.Init(this, flameSize);
		ChangeFlameStatus(false, false);

		if (unbinded)
		{
			Flamethrower nearestFlameThrower = GetNearestFlamethrower();
			if (nearestFlameThrower == null)
			{
				_laviPosAnimStart = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
				_laviPosAnimFactor = new Vector3(Random.Range(1f, 3f), Random.Range(1f, 3f), Random.Range(1f, 3f));

				_laviRotAnimStart = Random.Range(0f, 3.5f);
				_laviRotAnimFactor = Random.Range(1f, 2f);
			}
			else
			{
				// Copying phases and frequencies makes both units wobble in step.
				_laviPosAnimStart = nearestFlameThrower._laviPosAnimStart;
				_laviPosAnimFactor = nearestFlameThrower._laviPosAnimFactor;

				_laviRotAnimStart = nearestFlameThrower._laviRotAnimStart;
				_laviRotAnimFactor = nearestFlameThrower._laviRotAnimFactor;

				_isEngagedWithOtherFlamethrower = true;
			}
		}
	}

	/// <summary>
	/// On a shape, shapes of the same formation are searched first; every unit then falls back to
	/// the controller's free list.
	/// </summary>
	private Flamethrower GetNearestFlamethrower()
	{
		if (_boundaryShape != null)
		{
			List<BoundaryShape> boundaryShapesForColorFormation =
				_gameController.GetBoundaryShapes(_formationId);
			foreach (BoundaryShape boundaryShape in boundaryShapesForColorFormation)
			{
				Flamethrower nearestFlamethrower = GetNearestFlamethrower(boundaryShape.flamethrowers);
				if (nearestFlamethrower != null)
					return nearestFlamethrower;
			}
		}

		return GetNearestFlamethrower(_gameController.flamethrowers);
	}

	/// <summary>
	/// Returns the first other unit within 0.1 on both world x and y, not the closest one; a null
	/// list yields null.
	/// </summary>
	private Flamethrower GetNearestFlamethrower(List<Flamethrower> flamethrowers)
	{
		if (flamethrowers != null)
		{
			Vector3 myPosition = transform.position;
			foreach (Flamethrower flamethrower in flamethrowers)
			{
				if (flamethrower != this)
				{
					Vector3 anotherPosition = flamethrower.transform.position;
					if (Mathf.Abs(anotherPosition.x - myPosition.x) < 0.1f && Mathf.Abs(anotherPosition.y - myPosition.y) < 0.1f)
						return flamethrower;
				}
			}
		}

		return null;
	}

	public void SetFlame(bool onAtStart, float loopDelay, float onDuration, float offDuration)
	{
		// Calling this enables the flame; the start state is applied at once, without the start
		// animation.
		this._isFlameEnabled = true;

		this._flameLoopDelay = loopDelay;
		this._flameDurationOn = onDuration;
		this._flameDurationOff = offDuration;

		if (_isFlameEnabled)
		{
			ChangeFlameStatus(onAtStart, false);
		}

		durationTrackTime = 0f;
	}

	protected override void UpdateLogic(float delta)
	{
		// Units without a shape drift with the formation. Moving units follow their path, or
		// rotate in place with zero displacement.
		if (_boundaryShape == null)
			UpdatePosition(_gameController.formationVelocity * delta);
		if (_isMoving)
		{
			if (path != null)
				UpdatePositionByPath(delta, false);
			else
				UpdateFreeMovementRotation(delta, Vector3.zero, 1f);
		}

		UpdateFlame(delta);
	}

	protected override void UpdateTransform(float delta)
	{
		// This is the same render-only wobble as pods use: the offsets go into the transform write
		// and are undone afterwards, so the logical position and rotation stay unchanged.
		if (_unbinded && !_isKicked)
		{
			laviAnimTime += delta;

			Vector3 oldPos = _position;
			_position += new Vector3(
				Mathf.Sin(_laviPosAnimFactor.x * laviAnimTime + _laviPosAnimStart.x) * 0.025f,
				Mathf.Sin(_laviPosAnimFactor.y * laviAnimTime + _laviPosAnimStart.y) * 0.025f,
				Mathf.Sin(_laviPosAnimFactor.z * laviAnimTime + _laviPosAnimStart.z) * 0.04f);

			Quaternion oldRot = _rotation;
			_rotation = Quaternion.Euler(0f, 0f,
				_rotationAngle + Mathf.Sin(_laviRotAnimStart + laviAnimTime * _laviRotAnimFactor) * 5f);

			base.UpdateTransform(delta);

			_position = oldPos;
			_rotation = oldRot;
		}
		else
			base.UpdateTransform(delta);
	}

	protected override bool CheckKickStatus(List<BoundaryShape> boundaryShapes)
	{
		// The base result is ignored. Bound units return true; a free unit returns false while it
		// still touches any shape.
		base.CheckKickStatus(boundaryShapes);

		if (_unbinded)
		{
			// Rotating or paired units test a circle of _autoKickCheckRadius around their world
			// position, in each shape's frame.
			if (_rotateType != MoveableRotateType.DoNotRotate || _isEngagedWithOtherFlamethrower)
			{
				Vector3 position = transform.position;
				foreach (BoundaryShape boundaryShape in boundaryShapes)
				{
					bool isCollide = iSlash.Math.CircleCollidesSegments(boundaryShape.shapePoints,
						position - boundaryShape.transform.position, _autoKickCheckRadius);
					if (isCollide)
						return false;
				}
			}
			else
			{
				// A fixed single unit tests its flame outline instead. Hit points are refreshed
				// first, then each edge is checked, wrapping the last point to the first: with 4
				// points the edges are 0-1, 1-2, 2-3 and 3-0.
				flame.UpdateHitPoints();
				Vector2[] flameHitPoints = flame.hitPoints;
				int flameHitPointsCount = flameHitPoints.Length;
				foreach (BoundaryShape boundaryShape in boundaryShapes)
				{
					Vector2 point, p1, p2;
					// The offset is zero when this unit has a shape; otherwise the tested shape's
					// world position is subtracted to reach its frame.
					Vector2 boundaryShapePosition = _boundaryShape != null
						? Vector2.zero
						: (Vector2)boundaryShape.transform.position;
					for (int i = 0; i < flameHitPointsCount; i++)
					{
						p1 = flameHitPoints[i] - boundaryShapePosition;
						p2 = flameHitPoints[(i + 1) % flameHitPointsCount] - boundaryShapePosition;

						bool isCollide = iSlash.Math.SegmentCollidesSegments(boundaryShape.shapePoints, p1, p2, out point);
						if (isCollide)
							return false;
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// The schedule matches the pod beam: loop delay first, then each phase flips once its time is
	/// strictly past its duration. With both durations at zero, the flame keeps its start state.
	/// </summary>
	private void UpdateFlame(float delta)
	{
		if (_isFlameEnabled)
		{
			if (_flameLoopDelay <= 0f)
			{
				if (_flameDurationOn > 0f || _flameDurationOff > 0f)
				{
					if (_isFlameOn)
					{
						durationTrackTime += delta;
						if (durationTrackTime > _flameDurationOn)
						{
							ChangeFlameStatus(false);
							durationTrackTime = 0f;
						}
					}
					else
					{
						durationTrackTime += delta;
						if (durationTrackTime > _flameDurationOff)
						{
							ChangeFlameStatus(true);
							durationTrackTime = 0f;
						}
					}
				}
			}
			else
			{
				_flameLoopDelay -= delta;
				if (_flameLoopDelay <= 0f)
					durationTrackTime = 0f;
			}
		}
	}

	protected override Vector2 GetBoundaryShapeIntersectionVector(Vector2 position, float angle)
	{
		if (_boundaryShape == null)
			return Vector2.zero;

		Vector2 intersectionVector = Vector2.zero;
		float distance = 0f;
		iSlash.Math.CircleSegmentIntersectionVector(_boundaryShape.shapePoints, true, position, radius, ref distance,
			ref intersectionVector);
		return intersectionVector;
	}

	private void ChangeFlameStatus(bool status, bool withAnimation = true)
	{
		// The early return avoids replaying or re-stopping the flame; withAnimation only affects
		// turning on.
		if (_isFlameOn == status)
			return;

		_isFlameOn = status;

		if (status)
			flame.Play(withAnimation);
		else
			flame.Stop();
	}

	private void KillFlame()
	{
		ChangeFlameStatus(false);
		// Disabling keeps UpdateFlame from turning the flame back on.
		_isFlameEnabled = false;
	}

	public bool IsFlameCollideWithSegment(Vector2 point1, Vector2 point2, out Vector3 worldCollidePosition)
	{
		return flame.CollideWithSegment(point1, point2, out worldCollidePosition);
	}

	public void Destroy()
	{
		Detach();
		Destroy(gameObject);
	}

	protected override void OnDetached()
	{
		base.OnDetached();

		// The flame is killed before the unit leaves its shape's list or the controller's.
		KillFlame();

		if (_boundaryShape != null)
			_boundaryShape.DetachObject(this);
		else
			_gameController.DetachObject(this);
	}

	protected override void PrepareForDestroy(bool triggeredByGame)
	{
		// Unlike pods, the flame is killed whatever triggered the destruction.
		KillFlame();
		base.PrepareForDestroy(triggeredByGame);
	}

	/// <summary>
	/// Write-only; forwards the debug flag to the flame.
	/// </summary>
	public bool isDebugMode
	{
		set { flame.isDebugMode = value; }
	}
}
