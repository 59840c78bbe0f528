/*
 * Models a floating pod that can project an electric beam to another pod of the same formation,
 * found by id, and cycles that beam on and off with timers. UpdateLogic moves the pod by formation
 * drift, by path, or by free motion with obstacle bounces, links to the target pod on its first
 * pass, and drives the on/off schedule. UpdateTransform adds a hover wobble and keeps the beam
 * endpoints on both pods. A retain count lets a pod show its electricity animation while its own
 * beam, or any beam aimed at it, is on. Detaching or game-driven destruction tears down the beam
 * and cuts every pod that targets this one.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElectricPod : MoveableObject
{
	/// <summary>
	/// Collision radius used for obstacle and boundary intersection tests.
	/// </summary>
	public static readonly float radius = 0.15f;

	public enum ElectricPodAngleType
	{
		Random,
		Range,
		Particular
	}

	protected const int COLLIDE_ITERATION = 5;

	[Header("Linked Objects")]
	public ParticleSystem electricityAnim;

	[Header("Prefabs")]
	public GameObject electricityPrefab;

	private int _id = -1;
	/// <summary>
	/// A negative child id disables the beam in SetElectricity.
	/// </summary>
	private int _childPodId = -1;

	private ElectricPod _childPod;

	private bool _isElectricityEnabled;
	private bool _isElectricityOn;
	private bool _electricityOnAtStart;

	private float _electricityLoopDelay;
	private float _electricityDurationOn;
	private float _electricityDurationOff;

	/// <summary>
	/// Counts the sources keeping this pod's electricity animation alive: one for its own beam when
	/// on, plus one for each master beam aimed at it that is on.
	/// </summary>
	private int _electricityRetainCount;

	/// <summary>
	/// Set once this pod has sent an 'on' to its child, so an 'off' is only sent after a matching
	/// 'on'.
	/// </summary>
	private bool childOnTriggerFired;
	
	/// <summary>
	/// When set, an unbinded pod's beam only becomes kick-ready after its formation has no boundary
	/// shapes left.
	/// </summary>
	private bool _waitShapesToDiscard;

	private float durationTrackTime;

	/// <summary>
	/// Elapsed wobble time; advances only while unbinded and not kicked.
	/// </summary>
	private float laviAnimTime;

	private Vector3 laviPosAnimStart;
	private Vector3 laviPosAnimFactor;

	private float laviRotAnimStart;
	private float laviRotAnimFactor;

	private PodElectricity _electricity;

	private GameSoundManager _gameSoundManager;

	public int id
	{
		get { return _id; }
	}

	public int childPodId
	{
		get { return _childPodId; }
	}

	public PodElectricity electricity
	{
		get { return _electricity; }
	}

	public bool isElectricityOn
	{
		get { return _isElectricityOn; }
	}

	public void Init(int id, int color, GameController controller, BoundaryShape shape, Transform parent,
		int formationId, Vector2 position, PathData pathData = null, bool unbinded = false, bool moving = false,
		float velocityAngle = 0f, bool waitShapesToDiscard = false)
	{
		this._id = id;

		// A path counts only when it has at least one point. Unbinded pods move only along a path:
		// for example, moving = true with unbinded = true and no path leaves _isMoving false.
		bool usePath = pathData != null && pathData.points != null && pathData.points.Count > 0;
		this._isMoving = (moving || usePath) && (!unbinded || (unbinded && usePath));
		
		_waitShapesToDiscard = waitShapesToDiscard;

		if (unbinded)
		{
			// Random phases and frequencies give each unbinded pod its own wobble.
			laviPosAnimStart = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
			laviPosAnimFactor = new Vector3(Random.Range(1f, 3f), Random.Range(1f, 3f), Random.Range(1f, 3f));

			laviRotAnimStart = Random.Range(0f, 360f);
			laviRotAnimFactor = Random.Range(2f, 3.5f);
		}

		// A pod can be created without a controller; it then holds no sound manager, and every
		// later sound call is skipped.
		if (controller != null)
		{
			_gameSoundManager = controller.soundManager;
			_gameSoundManager.EnablePodElectricitySound();
		}

		this.Init(controller, shape, parent, formationId, position, velocityAngle, 0f, MoveableRotateType.DoNotRotate,
			pathData, unbinded);
	}

	/// <summary>
	/// Call this after Init, because the beam is parented under this pod's parent and uses its
	/// local z. The child pod is not looked up here; UpdateLogic does that on its first pass, so
	/// the target may be created later in the same setup.
	/// </summary>
	public void SetElectricity(int childPodId, bool onAtStart, float loopDelay, float onDuration, float offDuration)
	{
		this._childPodId = childPodId;
		this._isElectricityEnabled = childPodId >= 0;

		if (this._isElectricityEnabled)
		{
			_electricity = (GameObject.Instantiate(electricityPrefab) as GameObject).GetComponent<PodElectricity>();
			// The beam sits 0.05 nearer the camera than the pod on z.
			_electricity.Init(this, transform.parent, transform.localPosition.z - 0.05f);
		}

		this._electricityOnAtStart = onAtStart;
		this._electricityLoopDelay = loopDelay;
		this._electricityDurationOn = onDuration;
		this._electricityDurationOff = offDuration;

		durationTrackTime = 0f;
	}

	protected override void UpdateLogic(float delta)
	{
		// Pods outside any shape drift with the whole formation.
		if (_boundaryShape == null)
			UpdatePosition(_gameController.formationVelocity * delta);

		if (_isMoving)
		{
			if (path != null)
				UpdatePositionByPath(delta, false);
			else if (_boundaryShape != null)
			{
				// The rotation follows the actual displacement left after obstacle and shape
				// collisions.
				Vector3 oldPosition = _position;
				GetFreeMovementPositionAndVelocity(delta, out _position, out _velocity);

				UpdateFreeMovementRotation(delta, _position - oldPosition, 1f);
			}
			else
				UpdateFreeMovementRotation(delta, _gameController.formationVelocity * delta, 1f);
		}

		if (_isElectricityEnabled)
		{
			// The first pass looks up the child. If no pod in the formation has that id, the beam
			// is disabled so the search does not repeat every frame.
			if (_childPod == null && !ConnectPod(_childPodId))
				_isElectricityEnabled = false;
			else
			{
				// The loop delay counts down first and resets the tracker when it expires; after
				// that, each phase flips once its time is strictly past its duration. Example:
				// with delay 1, on 0.5, off 2, starting off, the beam turns on at about 3 s, off
				// at 3.5 s and on again at 5.5 s. With both durations at zero, the beam keeps its
				// start state.
				if (_electricityLoopDelay <= 0f)
				{
					if (_electricityDurationOn > 0f || _electricityDurationOff > 0f)
					{
						if (_isElectricityOn)
						{
							durationTrackTime += delta;
							if (durationTrackTime > _electricityDurationOn)
							{
								SetElectricityStatus(false);
								durationTrackTime = 0f;
							}
						}
						else
						{
							durationTrackTime += delta;
							if (durationTrackTime > _electricityDurationOff)
							{
								SetElectricityStatus(true);
								durationTrackTime = 0f;
							}
						}
					}
				}
				else
				{
					_electricityLoopDelay -= delta;
					if (_electricityLoopDelay <= 0f)
						durationTrackTime = 0f;
				}
			}
		}
	}

	protected override void UpdateTransform(float delta)
	{
		// The wobble is applied only for the base transform write and then undone, so it never
		// accumulates in _position or _rotation or affects movement logic. It offsets x and y by
		// up to 0.025, z by up to 0.04, and the angle by up to 5 degrees.
		if (_unbinded && !_isKicked)
		{
			laviAnimTime += delta;

			Vector3 oldPos = _position;
			_position += new Vector3(
				Mathf.Sin(laviPosAnimFactor.x * laviAnimTime + laviPosAnimStart.x) * 0.025f,
				Mathf.Sin(laviPosAnimFactor.y * laviAnimTime + laviPosAnimStart.y) * 0.025f,
				Mathf.Sin(laviPosAnimFactor.z * laviAnimTime + laviPosAnimStart.z) * 0.04f);

			Quaternion oldRot = _rotation;
			_rotation = Quaternion.Euler(0f, 0f, _rotationAngle + Mathf.Sin(laviRotAnimStart + laviAnimTime * laviRotAnimFactor) * 5f);

			base.UpdateTransform(delta);

			_position = oldPos;
			_rotation = oldRot;
		}
		else
			base.UpdateTransform(delta);
			
		// Endpoints are refreshed every frame from both pods' world positions, so the beam follows
		// either pod.
		if (_childPod != null)
			_electricity.SetPoints(transform.position, _childPod.transform.position);
	}

	public void GetFreeMovementPositionAndVelocity(float delta, out Vector3 newPosition, out Vector3 newVelocity)
	{
		// Only x and y advance by velocity; z is kept.
		Vector3 position = new Vector3(_position.x + _velocity.x * delta, _position.y + _velocity.y * delta, _position.z);

		// Obstacles are resolved first, and the result is then passed through CollideWithShape,
		// whose out values replace both outputs.
		IsCollideWithObstacle(position, out newPosition, out newVelocity);
		CollideWithShape(newPosition, out newPosition, out newVelocity);
	}

	/// <summary>
	/// When an obstacle overlaps, the position is pushed out by the intersection vector and the
	/// velocity is reflected about that vector's perpendicular. Otherwise position and velocity
	/// pass through unchanged.
	/// </summary>
	private bool IsCollideWithObstacle(Vector3 position, out Vector3 newPosition, out Vector3 newVelocity)
	{
		newPosition = position;
		Vector2 intersectionVector = GetObstacleIntersectionVector(position);
		if (intersectionVector.x != 0f || intersectionVector.y != 0f)
		{
			newPosition.x -= intersectionVector.x;
			newPosition.y -= intersectionVector.y;

			newVelocity = iSlash.Math.ReflectVector(_velocity, iSlash.Math.GetVectorPerpendicular(intersectionVector));
			return true;
		}

		newPosition.x = position.x;
		newPosition.y = position.y;

		newVelocity = _velocity;
		return false;
	}

	protected Vector2 GetObstacleIntersectionVector(Vector2 position)
	{
		Vector2 intersectionVector = Vector2.zero;
		float distance = 0f;

		// Only iron edges and obstacles flagged as obstacles for objects count. The same distance
		// and vector are passed by reference to every call, so the result is whatever the helper
		// leaves after the last flagged entry; a zero vector means no overlap.
		List<IronEdge> ironEdges = _boundaryShape.ironEdges;
		if (ironEdges != null)
		{
			foreach (IronEdge ironEdge in ironEdges)
			{
				if (ironEdge.obstacleForObject)
					iSlash.Math.CircleSegmentIntersectionVector(ironEdge.shape.shapePoints, false, position, radius, ref distance,
						ref intersectionVector);
			}
		}

		List<Obstacle> obstacles = _boundaryShape.obstacles;
		if (obstacles != null)
		{
			foreach (Obstacle obstacle in obstacles)
			{
				if (obstacle.obstacleForObject)
					iSlash.Math.CircleSegmentIntersectionVector(obstacle.shape.shapePoints, false, position, radius,
						ref distance, ref intersectionVector);
			}
		}

		return intersectionVector;
	}

	protected override Vector2 GetBoundaryShapeIntersectionVector(Vector2 position, float angle)
	{
		// With no shape there is nothing to collide with; angle is not used here.
		if (_boundaryShape == null)
			return Vector2.zero;

		Vector2 intersectionVector = Vector2.zero;
		float distance = 0f;
		iSlash.Math.CircleSegmentIntersectionVector(_boundaryShape.shapePoints, true, position, radius, ref distance,
			ref intersectionVector);

		return intersectionVector;
	}

	public bool IsElectricityCollideWithSegment(Vector2 point1, Vector2 point2, out Vector3 worldCollidePoint)
	{
		// With the beam off or its points not yet set, this returns false with a zero point. When
		// the pod has a shape, the incoming segment is converted from shape space to world space
		// to match the beam points, and the hit point takes the beam's z.
		if (_isElectricityOn)
		{
			Vector3[] points = _electricity.points;
			if (points != null)
			{
				if (_boundaryShape != null)
				{
					point1 = _boundaryShape.ShapeToWorldPoint(point1);
					point2 = _boundaryShape.ShapeToWorldPoint(point2);
				}

				Vector2 shapeCollidePoint;
				if (iSlash.Math.SegmentsIntersection(point1, point2, points[0], points[1], out shapeCollidePoint))
				{
					worldCollidePoint = shapeCollidePoint;
					worldCollidePoint.z = _electricity.transform.position.z;

					return true;
				}
			}
		}

		worldCollidePoint = Vector3.zero;
		return false;
	}

	private bool ConnectPod(int podId)
	{
		// Pods on a shape search every shape of the same formation, not only their own; loose pods
		// search the controller's list filtered by formation.
		_childPod = _boundaryShape != null ? FindPodOnShape(podId) : FindPodOutOfShape(podId);

		// The child is first told the current state, which is off at first, so nothing is sent
		// before any 'on'. SetElectricityStatus then applies the start state and forwards an 'on'
		// to the child if needed.
		SetChildElectricityStatus(_isElectricityOn);
		SetElectricityStatus(_electricityOnAtStart);

		return _childPod != null;
	}

	private ElectricPod FindPodOnShape(int id)
	{
		List<BoundaryShape> boundaryShapes = _gameController.boundaryShapes;
		if (boundaryShapes != null)
		{
			foreach (BoundaryShape boundaryShape in boundaryShapes)
			{
				if (boundaryShape.formationId == _formationId)
				{
					ElectricPod pod = FindPod(boundaryShape.electricPods, id);
					if (pod != null)
						return pod;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the first pod with a matching id; a null list yields null.
	/// </summary>
	private ElectricPod FindPod(List<ElectricPod> pods, int id)
	{
		if (pods != null)
		{
			foreach (ElectricPod pod in pods)
			{
				if (pod.id == id)
					return pod;
			}
		}

		return null;
	}

	private ElectricPod FindPodOutOfShape(int id)
	{
		foreach (ElectricPod pod in _gameController.electricPods)
		{
			if (pod.formationId == _formationId && pod.id == id)
				return pod;
		}

		return null;
	}

	public void DetachFromChildPod()
	{
		if (_childPod == null)
			return;

		SetElectricityStatus(false);
		// Disabling the beam as well keeps UpdateLogic from reconnecting to a pod with the same
		// id.
		_isElectricityEnabled = false;
		_childPod = null;
	}

	/// <summary>
	/// Called by a master pod whose beam targets this pod; only the animation changes, not this
	/// pod's own beam.
	/// </summary>
	public void OnMasterElectricityStatusChanged(bool status)
	{
		_electricityRetainCount += status ? 1 : -1;
		UpdateElectricityAnimStatus();
	}

	private void SetElectricityStatus(bool status)
	{
		// The early return keeps the retain count balanced, since each real change adds or removes
		// exactly one.
		if (_isElectricityOn == status)
			return;

		_isElectricityOn = status;

		_electricityRetainCount += status ? 1 : -1;
		UpdateElectricityAnimStatus();

		// The child is told as well, so its animation plays while the beam hits it.
		SetChildElectricityStatus(status);

		if (_electricity != null)
		{
			_electricity.SetActive(status);
			// Endpoints are set immediately on turning on, so the beam does not show stale points
			// until the next transform update.
			if (status)
				if (_childPod)
					_electricity.SetPoints(transform.position, _childPod.transform.position);
		}

		if (_gameSoundManager != null)
		{
			if (status)
				_gameSoundManager.OnPodElectricityStart(this);
			else
				_gameSoundManager.OnPodElectricityStop(this);
		}
	}

	private void SetChildElectricityStatus(bool status)
	{
		if (_childPod)
		{
			// An 'off' is forwarded only after an 'on' was sent. For example, ConnectPod's first
			// call with the beam off sends nothing, so this pod never lowers the child's count
			// below what it added.
			if (childOnTriggerFired || status)
			{
				if (status)
					childOnTriggerFired = true;

				_childPod.OnMasterElectricityStatusChanged(status);
			}
		}
	}

	private void KillElectricity()
	{
		// The beam is switched off through the normal path first, so the child and the sound
		// manager receive their stop before the beam object is destroyed.
		SetElectricityStatus(false);

		if (_electricity != null)
		{
			_electricity.Destroy();
			_electricity = null;
		}

		_isElectricityEnabled = false;
	}

	/// <summary>
	/// Cuts every master pod whose beam targets this id. On a shape, only that shape's pods are
	/// checked; loose pods are also matched by formation.
	/// </summary>
	private void RemoveAllConnections()
	{
		if (_boundaryShape != null)
		{
			foreach (ElectricPod pod in _boundaryShape.electricPods)
			{
				if (pod.childPodId == _id)
					pod.DetachFromChildPod();
			}
		}
		else
		{
			foreach (ElectricPod pod in _gameController.electricPods)
			{
				if (pod.formationId == _formationId && pod.childPodId == _id)
					pod.DetachFromChildPod();
			}
		}
	}

	private void UpdateElectricityAnimStatus()
	{
		// Any positive count keeps the animation playing; the true argument makes Play and Stop
		// cover child particle systems too.
		if (_electricityRetainCount > 0)
			electricityAnim.Play(true);
		else
			electricityAnim.Stop(true);
	}

	protected override bool CheckKickStatus(List<BoundaryShape> boundaryShapes)
	{
		// The base result is ignored. This returns false when there is no beam or when either end
		// is moving, and true only when no blocking condition below matches.
		base.CheckKickStatus(boundaryShapes);

		if (_electricity != null && !IsMovingElectricity())
		{
			if (_unbinded)
			{
				if (!_waitShapesToDiscard)
				{
					// Beam ends are moved into each shape's frame by subtracting the shape's
					// position; the beam blocks while it still crosses any shape's outline.
					Vector3[] points = _electricity.points;
					foreach (BoundaryShape boundaryShape in boundaryShapes)
					{
						Vector2 point;

						Vector3 shapePosition = boundaryShape.transform.position;
						Vector2 p1 = points[0] - shapePosition;
						Vector2 p2 = points[1] - shapePosition;

						bool isCollide = iSlash.Math.SegmentCollidesSegments(boundaryShape.shapePoints, p1, p2, out point);
						if (isCollide)
							return false;
					}
				}
				else
				{
					// While waiting for shapes, the result stays false as long as the formation
					// has any boundary shape.
					List<BoundaryShape> boundaryShapesForColorFormation =
						_gameController.GetBoundaryShapes(_formationId);
					if (boundaryShapesForColorFormation != null && boundaryShapesForColorFormation.Count > 0)
						return false;
				}
			}

			return true;
		}

		return false;
	}

	public override void Kick(Vector3 force, Vector3 torque, bool autoKick = false)
	{
		base.Kick(force, torque, autoKick);

		// Auto kicks travel down the chain with x mirrored at each step. A force of (2, 1, 0)
		// reaches the child as (-2, 1, 0) and the grandchild as (2, 1, 0); non-auto kicks stay on
		// this pod.
		if (autoKick && _childPod != null)
		{
			force.x *= -1;
			_childPod.Kick(force, torque, true);
		}
	}

	public bool IsMovingElectricity()
	{
		// The child's movement counts too, so a still pod with a moving target is treated as
		// moving.
		return _isMoving || (_childPod != null && _childPod.isMoving);
	}

	public void Destroy()
	{
		Detach();
		Destroy(gameObject);
	}

	protected override void OnDetached()
	{
		// The beam is killed, masters aimed at this pod are cut, and then the pod leaves its
		// shape's list or the controller's.
		base.OnDetached();

		KillElectricity();
		RemoveAllConnections();

		if (_boundaryShape)
			_boundaryShape.DetachObject(this);
		else
			_gameController.DetachObject(this);
	}

	protected override void PrepareForDestroy(bool triggeredByGame)
	{
		// Game-driven destruction does the full teardown. Otherwise only a playing beam sound is
		// stopped, and links are left as they are.
		if (triggeredByGame)
		{
			KillElectricity();
			RemoveAllConnections();
		}
		else if (_gameSoundManager != null)
		{
			if (_isElectricityOn)
				_gameSoundManager.OnPodElectricityStop(this);
		}

		base.PrepareForDestroy(triggeredByGame);
	}
}
