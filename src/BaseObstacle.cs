/*
 * Drives an obstacle that sits on a boundary shape. Init builds its ObstacleShape mesh and
 * collider and then hands off to the moveable base, whose per-frame UpdateLogic calls back here to
 * advance along a path in five sub-steps or rotate in place, and then ticks the active action
 * mode. Along a path, when the obstacle blocks objects, free stars are tested against its edges
 * after each sub-step, and the path state is reversed or restored to keep it from pressing into
 * one. Fire and invisible modes share one set of timer fields and toggle on an interval after a
 * delay. Slicing, tinting, the creation tween and the thunderbolt shatter all work on the shared
 * _shape, so Init must run before any of them.
 */
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

using UnityEngine;

public class BaseObstacle : MoveableObject 
{
	/// <summary>
	/// Number of sub-steps each path update is split into; with delta 0.1 each sub-step advances by
	/// 0.02.
	/// </summary>
	protected const int COLLIDE_ITERATION = 5;

	protected ObstacleShape _shape;
	/// <summary>
	/// Fetched once in Init; SetGlow and SetColor tint these, so a material that fire mode later
	/// swaps into the renderer is not among them.
	/// </summary>
	private Material[] _shapeMaterials;

	#region Fire Variables
	[Header("Fire Settings")]
	public Material fireMaterial;
	public GameObject fireAnimPrefab;

	private bool _isBlinking;
	private float _glow;
	
	/// <summary>
	/// Target tint of SetGlow at strength 1; strength 0 leaves the plain _color.
	/// </summary>
	private Color _glowColor = new Color (0.52f, 0.945f, 0.094f);
	private Color _color = Color.white;

	/// <summary>
	/// Non-null only while the creation tween runs; it keeps ShowWithElectricityAnim from
	/// restarting and tells StopCreateAnimation whether there is anything to undo.
	/// </summary>
	private Tweener[] createTweeners;
	private Tweener _blinkTweener;
	
	/// <summary>
	/// Selects what UpdateObstacleActionMode ticks; StopActions resets it to None.
	/// </summary>
	private LevelObjectActionSettings.ActionMode _actionMode;

	/// <summary>
	/// Marks a toggle in progress; once _actionModeStatusChangeTime drops below zero, _isInvisible
	/// or _isBurning is set from it and it returns to None.
	/// </summary>
	private ActionModeChangeStatus _actionModeChangeStatus;
	private float _actionModeStatusChangeTime;
	/// <summary>
	/// An interval of zero or less disables toggling; the delay counts down before the first
	/// toggle, and _actionModeTime accumulates toward the interval.
	/// </summary>
	private float _actionModeInterval;
	private float _actionModeDelay;
	private float _actionModeTime;
	
	private bool _isInvisible;
	
	// Fire
	private bool _isBurning;

	/// <summary>
	/// While set, UpdateFireMode only counts down _dragonBreathBreakTime, then restores fire if
	/// _isBurningWhenDragonBreathActived is set.
	/// </summary>
	private bool _isDragonBreathActive;
	private bool _isBurningWhenDragonBreathActived;
	private float _dragonBreathBreakTime;
	
	[System.NonSerialized]
	public float _fireAmount = 0;
	private Color _defaultColor = Color.white;
	private Color _fireColor = new Color (0.9333f, 0.835f, 0.274f);
	
	private Material _fireMaterialInstance;
	
	protected FireObstacleAnimation _fireAnim;

	[Header("General Settings")]
	public bool obstacleForObject = true;
	public bool obstacleForBlade = true;

	public ShapeColliderType shapeColliderType = ShapeColliderType.BoxCollider;

	/// <summary>
	/// Collider type given to the piece cut off by the first Slice overload.
	/// </summary>
	public ShapeColliderType removedShapeColliderType = ShapeColliderType.BoxCollider;

	public Vector3 fireAnimOffset = new Vector3 (0, 0, 0.1f);

	private enum ActionModeChangeStatus
	{
		None = 0,
		WillOn = 1,
		WillOff = 2
	}
	#endregion
	/// <summary>
	/// Radius of the probe circle that GetBoundaryShapeIntersectionVector tests against the
	/// boundary edges.
	/// </summary>
	private const float _collideRadius = 0.1f;

	#region Base Getters
	public ObstacleShape shape { get { return _shape; } }

	public float shapeAreaPercentage { get { return _shape.areaPercentage; } }

	public float collideRadius { get { return _collideRadius; } }

	public bool isBurning { get { return _isBurning; } }

	public bool isInvisible { get { return _isInvisible; } }

	public float glow 
	{
		get { return _glow; }
		// Equal values are skipped, so repeating a glow does not rewrite every material.
		set { if(_glow != value) SetGlow (value); }
	}

	public Color color
	{
		get { return _color; }
		// A different color goes through SetColor, which stores it but leaves the materials alone
		// while blinking.
		set { if(_color != value) SetColor (value); }
	}
	#endregion

	#region Instance Initial Methods
	public void Init (GameController controller, BoundaryShape shape, Transform parent, int formationId, Vector3[] points, 
	                    Vector2 position, float angle, MoveableRotateType rotationType, PathData pathData = null, bool unbinded = false)
	{	 
		// Moving when a non-empty path is given, or when a rotation type is set and _rotationSpeed
		// is positive; && binds tighter than ||, so these are two separate alternatives.
		_isMoving = pathData != null && pathData.points != null && pathData.points.Count > 0 || rotationType != MoveableRotateType.None && _rotationSpeed > 0;
		_rotationAngle = angle;

		if (unbinded) 
		{
			// Unbinded obstacles are pushed 0.05 from the shape and stop blocking objects.
			distanceFromShape = 0.05f;
			obstacleForObject = false;
		}

		// The ObstacleShape must sit on this GameObject, and it is built from the points before
		// sizes or a collider are read from its mesh.
		_shape = GetComponent<ObstacleShape> ();
		_shape.Init (points, position, angle);
		_shape.shape.gameObject.layer = shape.gameObject.layer;

		// The shape mesh becomes the only part, and its materials are cached for tinting.
		_parts = new GameObject[]{ _shape.shape.gameObject };
		_shapeMaterials = _shape.meshRenderer.materials;

		// Sizes come from the freshly built mesh, so this must follow _shape.Init.
		UpdateSizes ();

		_shape.AddCollider (shapeColliderType);
	
		base.Init (controller, shape, parent, formationId, position, 0, _rotationAngle, rotationType, pathData, unbinded);
	}

	#endregion

	protected override void UpdateLogic (float delta)
	{
		// A non-moving obstacle skips movement but still ticks its action mode.
		if (_isMoving) 
		{
			if(path != null)
			{
				if(obstacleForObject)
					UpdateObstaclePathLogicWithCollide (delta);
				else
					UpdateObstaclePathLogicWithoutCollide (delta);
			}
			else
			{
				UpdateFreeMovementRotation (delta, Vector3.zero);
			}
		}
		
		UpdateObstacleActionMode (delta);
	}

	// Handle sin, spiral rotation only, do not move
	protected override void UpdateFreeMovementRotation (float delta, Vector3 positionDiff, float speedFactor = 1f)
	{
		base.UpdateFreeMovementRotation( delta, positionDiff, speedFactor);
		
		// Refreshes the shape points from the new pose; the star collision tests read these
		// points.
		_shape.UpdateShapePointsByPositionAndAngle (_position, _rotationAngle);
	}

	private void UpdateObstaclePathLogicWithoutCollide(float delta)
	{
		// Same five sub-steps as the colliding version, with no star checks.
		float delta2 = delta / COLLIDE_ITERATION;
		
		for (int i = 1; i <= COLLIDE_ITERATION; i++) 
		{
			UpdatePositionByPath (delta2);
		}
	}
	
	/// <summary>
	/// After each sub-step, every star without its own path is tested against the obstacle's edges.
	/// If a star touches and its predicted next position would still touch, the obstacle reverses
	/// its path direction and steps up to three times to get clear. If that fails, it restores its
	/// saved path state and tries three steps in the original direction. If it still touches, the
	/// saved pose and state are restored. Once one star has been handled, the remaining sub-steps
	/// of the frame are skipped.
	/// </summary>
	private void UpdateObstaclePathLogicWithCollide(float delta)
	{
		bool isUpdated = false;
		
		iSlash.ShapePoint[] shapePoints = _shape.shapePoints;
		float delta2 = delta / COLLIDE_ITERATION;
		for (int i = 1; i <= COLLIDE_ITERATION; i++) 
		{
			UpdatePositionByPath (delta2);
			
			if(_boundaryShape.stars != null)
			{
				foreach(Star star in _boundaryShape.stars)
				{
					// Stars that follow their own path are ignored.
					if(!star.hasPath)
					{
						Vector3 starPosition = star.position;
						float starRadius = star.radius;
						
						bool isIntersect = iSlash.Math.CircleCollidesSegments (shapePoints, starPosition, starRadius);
						if(isIntersect)
						{
							Vector3 starNextPosition;
							Vector3 starVelocity;
							bool starCanMove;
							
							// Predicts this sub-step's star move; if the star cannot move or would
							// move clear, the obstacle is left as it is.
							star.GetFreeMovementPositionAndVelocity (delta2, true, out starNextPosition, out starVelocity, out starCanMove);
							if(starCanMove)
							{
								bool willIntersect = iSlash.Math.CircleCollidesSegments (shapePoints, starNextPosition, starRadius);
								if(willIntersect)
								{									
									bool isUpdatedTemp = false;
									// Saved so that either fallback can undo the escape steps.
									Vector3 tempPosition = _position;
									float tempAngle = _rotationAngle;
									float tempTimeOnPath = timeOnPath;
									float tempPositionOnPath = positionOnPath;
									iSlash.Direction tempDirectionOnPath = directionOnPath;									

									// First escape try: run the path backwards from the current
									// pose.
									directionOnPath = directionOnPath == iSlash.Direction.Reverse ? iSlash.Direction.Forward : iSlash.Direction.Reverse;
									for(int j = 0; j < 3; j++)
									{
										// Uses the full frame delta, not delta2, so each escape
										// step moves five times as far as a sub-step.
										UpdatePositionByPath (delta, true);
										
										// Tested against the star's current position, not the
										// predicted one.
										isIntersect = iSlash.Math.CircleCollidesSegments (shapePoints, starPosition, starRadius);
										if(!isIntersect)
										{
											isUpdatedTemp = true;
											break;
										}
									}
										
									if(!isUpdatedTemp)
									{
										// Second try: return to the saved pose and state, then
										// push on in the original direction.
										timeOnPath = tempTimeOnPath;
										positionOnPath = tempPositionOnPath;
										directionOnPath = tempDirectionOnPath;

										UpdatePositionAndRotation (tempPosition, tempAngle);
											
										for(int j = 0; j < 3; j++)
										{
											UpdatePositionByPath (delta, true);
											
											isIntersect = iSlash.Math.CircleCollidesSegments (shapePoints, starPosition, starRadius);
											if(!isIntersect)
											{
												isUpdatedTemp = true;
												break;
											}
										}
									}
										
									if(!isUpdatedTemp)
									{
										// Neither try cleared the star, so the obstacle is put
										// back exactly where it was before the escape attempts.
										UpdatePositionAndRotation (tempPosition, tempAngle);
										
										timeOnPath = tempTimeOnPath;
										positionOnPath = tempPositionOnPath;
										directionOnPath = tempDirectionOnPath;
									}
									
									// Set whether or not an escape worked, which ends this frame's
									// sub-steps.
									isUpdated = true;
									break;
								}
							}
						}
					}
				}
				
				if(isUpdated)
					break;
			}
		}
	}
	
	protected override void UpdatePositionAndRotation (Vector3 newPosition, float angle)
	{
		base.UpdatePositionAndRotation (newPosition, angle);
		
		// Every pose change also moves the shape points, keeping the collision data in step with
		// the transform.
		_shape.UpdateShapePointsByPositionAndAngle (newPosition, angle);
	}

	/// <summary>
	/// Tests a circle of _collideRadius at the given position against the boundary's edges and
	/// returns the vector the math helper reports, or zero when there is no hit.
	/// </summary>
	protected override Vector2 GetBoundaryShapeIntersectionVector (Vector2 position, float angle)
	{
		Vector2 intersectionVector = Vector2.zero;
		float t = 0;
		if (iSlash.Math.CircleSegmentIntersectionVector (_boundaryShape.shapePoints, true, position, _collideRadius, ref t, ref intersectionVector)) 
		{
			return intersectionVector;
		}

		return Vector2.zero;
	}

	/// <summary>
	/// Walks each edge of the closed polygon, wrapping the last point back to the first (for 4
	/// points: 0-1, 1-2, 2-3, 3-0), and returns the first edge this shape reports as intersecting.
	/// An empty array or no hit returns false with a zero intersection.
	/// </summary>
	bool GetShapeIntersection (iSlash.ShapePoint[] points, out iSlash.IntersectionPoint intersection)
	{
		int count = points.Length;
		iSlash.ShapePoint point1;
		iSlash.ShapePoint point2;
		for (int i = 0; i < count; i++) 
		{
			point1 = points[i];
			point2 = points[(i + 1) % count];
			if(_shape.GetSegmentIntersectionPoint (new Vector2 (point1.x, point1.y), new Vector2 (point2.x, point2.y), out intersection))
			{
				return true;
			}
		}
		
		intersection = iSlash.IntersectionPoint.zero;
		return false;
	}

	protected override void OnDetached ()
	{
		base.OnDetached ();

		// Stops the creation tween and the action mode before the boundary shape detaches it.
		StopActions ();

		_boundaryShape.DetachObject (this);
	}

	public void ShowWithElectricityAnim ()
	{
		if (createTweeners != null)
			return;
		
		ShowElectricityAnim ();

		createTweeners = new Tweener[2];
		// Both tweens play From the given values back to the current ones over 0.2 seconds,
		// scaling down from 1.35 and fading from the given tint; only the color tween reports
		// completion.
		createTweeners [0] = HOTween.From (transform, 0.2f, 
		                                   new TweenParms().Prop ("localScale", new Vector3 (1.35f, 1.35f, 1.35f)).Ease (EaseType.EaseOutSine));


		createTweeners [1] = HOTween.From (_shape.meshRenderer.material, 0.2f, 
				                           new TweenParms().Prop("color", new Color(0.149f, 0.972f, 1f, 1f)).OnComplete(OnCreateAnimDidFinish));
	}

	/// <summary>
	/// Clears the guard, then ends the creation effect with a short board shake and a medium haptic
	/// pulse.
	/// </summary>
	void OnCreateAnimDidFinish ()
	{
		createTweeners = null;

		_boundaryShape.Shake (0.1f, 0.15f, 0, false, false);

		HapticFeedback.Impact (HapticFeedback.ImpactType.Medium);
	}

	void StopCreateAnimation ()
	{
		if (createTweeners == null)
			return;

		foreach(Tweener tw in createTweeners)
		{
			HOTween.Kill(tw);
		}

		createTweeners = null;

		// A tween killed midway would leave scale and tint partway, so they are forced to unit
		// scale and white.
		transform.localScale = Vector3.one;
		_shape.meshRenderer.material.color = Color.white;
	}

	/// <summary>
	/// Cuts the shape along the segment. On success, the cut-off piece gets
	/// removedShapeColliderType and is hidden while the obstacle is invisible, the remaining
	/// shape's sizes and collider are rebuilt, and any creation tween is cancelled. When the shape
	/// reports no cut, false is returned and nothing else is done here.
	/// </summary>
	public virtual bool Slice (Vector2 point1, Vector2 point2, iSlash.ShapePoint[] shapePoints, bool isRemovedShapePoints, out RemovedObstacle removedObstacle)
	{
		bool isSlice = _shape.Slice (point1, point2, shapePoints, isRemovedShapePoints, out removedObstacle);
		if(isSlice)
		{
			if(removedObstacle != null)
			{
				removedObstacle.shapeColliderType = removedShapeColliderType;
				
				if(_isInvisible)
					removedObstacle.shape.SetActive (false);
			}

			UpdateSizes ();
			_shape.UpdateCollider ();

			StopCreateAnimation ();

			HapticFeedback.Impact (HapticFeedback.ImpactType.Medium);
		}
		
		return isSlice;
	}

	/// <summary>
	/// Plane-based variant: the same rebuild on success, but without the removed-piece setup or the
	/// haptic pulse.
	/// </summary>
	public bool Slice (Vector2 point1, Vector2 point2, Plane[] slicePlanes, iSlash.ShapePoint[] removedShapePoints, out GameObject removedShape)
	{
		bool isSlice = _shape.Slice (point1, point2, slicePlanes, removedShapePoints, out removedShape);
		if(isSlice)
		{
			UpdateSizes ();
			_shape.UpdateCollider ();

			StopCreateAnimation ();
		}
		
		return isSlice;
	}

	public override void UpdateSizes ()
	{
		_size = _shape.meshFilter.mesh.bounds.size;
		_center = _shape.meshFilter.mesh.bounds.center;
		// Pivot as a fraction of each axis; with center.x 0 and size.x 2, pivot.x is (0 + 1) / 2 =
		// 0.5.
		_pivot = new Vector3 ((_center.x + _size.x * 0.5f) / _size.x, (_center.y + _size.y * 0.5f) / _size.y, (_center.z + _size.z * 0.5f) / _size.z);
	}

	public void StartBlink ()
	{
		// Set before glow so that SetColor calls made during the blink leave the materials to the
		// glow tween.
		_isBlinking = true;
		glow = 0.5f;
		// Loops forever between 0.5 and 1 until StopBlink kills it and tweens glow to zero.
		_blinkTweener = HOTween.To (this, 0.7f, new TweenParms().IntId (iSlash.Config.tweenIdGame).Prop ("glow", 1f).Loops (-1, LoopType.Yoyo));
	}

	/// <summary>
	/// Kills the looping tween, then fades glow to zero over time; _isBlinking clears only when
	/// that fade completes.
	/// </summary>
	public void StopBlink (float time = 0.5f)
	{
		if (_blinkTweener != null)
			HOTween.Kill (_blinkTweener);

		HOTween.To (this, time, new TweenParms().IntId (iSlash.Config.tweenIdGame).Prop ("glow", 0f).OnComplete (OnBlinkDidFinish));
	}

	void OnBlinkDidFinish ()
	{
		_isBlinking = false;
	}

	/// <summary>
	/// Mixes the stored base color toward _glowColor, so strength 0.5 gives the midpoint; only the
	/// cached materials are written.
	/// </summary>
	void SetGlow (float strength)
	{
		_glow = strength;
		
		foreach (Material mat in _shapeMaterials) 
		{
			mat.color = Color.Lerp (_color, _glowColor, strength);
		}
	}

	/// <summary>
	/// Detaches, fades the glow out, flashes the screen and prepares the shatter; the bolt and
	/// shatter coroutines follow after 0.25 seconds.
	/// </summary>
	public void DestroyByThunderbolt ()
	{
		Detach ();
		
		StopBlink (0.2f);
		
		EventManager.FadeToBlack (0.4f, 0.1f, 0.15f);
		
		_shape.InitShatterToolkit ();

		StartCoroutine (PlayThunderboltAnimation (0.25f));
	}

	IEnumerator PlayThunderboltAnimation (float delay)
	{
		yield return StartCoroutine (Ixtefen.Utils.WaitForSecondsIgnoreTimeScale (delay));
		
		Vector3 shapeCenterWorldPoint = GetShapeWorldCenterPoint ();
		
		// Calculate Position
		Transform boltAnim = ((GameObject)Instantiate (AssetManager.Instance.GetGameObject ("Thunderbolt Anim"))).transform;
		// Setting parent keeps the world rotation, so the prefab's own rotation is saved and
		// reapplied as the local rotation.
		var oRot = boltAnim.localRotation;
		boltAnim.parent = _boundaryShape.fxContainer;
		boltAnim.position = shapeCenterWorldPoint;
		boltAnim.localRotation = oRot;
		
		// Shake Board
		_boundaryShape.Shake (0.075f, 0.75f, 0, false, false);
		
		HapticFeedback.Impact (HapticFeedback.ImpactType.Heavy);

		// The shatter follows after another 0.25 seconds, using the mesh and center taken now.
		StartCoroutine (PlayShatterAnimation (0.25f, _shape.meshFilter.mesh, shapeCenterWorldPoint));

		HapticFeedback.Impact (HapticFeedback.ImpactType.Medium);
	}
	
	IEnumerator PlayShatterAnimation (float delay, Mesh shapeMesh, Vector3 shapeCenterWorldPoint)
	{
		yield return StartCoroutine (Ixtefen.Utils.WaitForSecondsIgnoreTimeScale (delay));
		
		EventManager.FadeToWhite (0.1f, 0.1f);
		
		ShowSmokeAnim ();
		
		int shatterCount = 3;
		
		// Shifts the obstacle 0.1 along negative local z before breaking it.
		gameObject.transform.Translate (0, 0, -0.1f);
		
		// SlicePiece's random force and torque scatter the fragments of the three-cut shatter.
		SlicePiece p = _shape.shape.AddComponent<SlicePiece> ();
		p.force = new Vector3 (-2f, 3f, -1f);
		p.EnableRandomForce (new Vector3 (2f, 6f, -3f));
		p.torque = new Vector3 (0f, 0f, 0f);
		p.EnableRandomTorque (new Vector3 (15, 15, 15));
		
		_shape.shatter.Cuts = shatterCount;
		_shape.shatter.Shatter (shapeCenterWorldPoint);
		
		// _shape is cleared before Destroy, so no method that reads it may run on this obstacle
		// afterwards.
		_shape = null;
		Destroy ();
	}

	public bool GetSegmentIntersectionPoint (Vector2 point1, Vector2 point2, out iSlash.IntersectionPoint intersection)
	{
		return _shape.GetSegmentIntersectionPoint (point1, point2, out intersection);
	}

	public void SetObstacleSettings (LevelObjectActionSettings settings)
	{
		// None, or any mode other than Invisible or Fire, leaves the obstacle without an action
		// mode.
		LevelObjectActionSettings.ActionMode mode = settings.actionMode;
		if (mode == LevelObjectActionSettings.ActionMode.None)
			return;
		else if (mode == LevelObjectActionSettings.ActionMode.Invisible) 
		{
			SetInvisibleMode (settings.modeInterval, settings.modeDelay, settings.isModeOn);
		}
		else if (mode == LevelObjectActionSettings.ActionMode.Fire) 
		{
			SetFireModeEnabled (settings.modeInterval, settings.modeDelay, settings.isModeOn);
		}
	}

	void UpdateObstacleActionMode (float delta)
	{
		if (_actionMode == LevelObjectActionSettings.ActionMode.Fire) {
			UpdateFireMode (delta);
		} else if (_actionMode == LevelObjectActionSettings.ActionMode.Invisible) {
			UpdateInvisibleMode (delta);
		}
	}

	void SetInvisibleMode (float interval, float delay, bool isOn)
	{
		_actionMode = LevelObjectActionSettings.ActionMode.Invisible;
		
		_actionModeInterval = interval;
		_actionModeDelay = delay;
		_actionModeChangeStatus = ActionModeChangeStatus.None;
		
		SetInvisible (isOn);
	}
	
	void SetInvisible (bool invisible)
	{
		// Returns when nothing changes, so the event fires only on real transitions.
		if (_isInvisible == invisible)
			return;

		_isInvisible = invisible;

		// Hides the shape mesh object rather than this GameObject, so updates keep running while
		// invisible.
		_shape.shape.gameObject.SetActive (!invisible);

		EventManager.ObjectActionVisibilityChanged (this, !invisible);
	}
	
	/// <summary>
	/// With interval 3 and delay 1, the first second only drains the delay, then visibility flips
	/// every 3 seconds. Each flip arms a timer (0.5 s when showing, 0.75 s when hiding) after which
	/// _isInvisible is rewritten from the pending status, matching what SetInvisible already set.
	/// </summary>
	void UpdateInvisibleMode (float delta)
	{
		if (_actionModeInterval > 0) 
		{
			if (_actionModeDelay > 0) {
				_actionModeDelay -= delta;
			} else {
				_actionModeTime += delta;
				if (_actionModeTime >= _actionModeInterval) {
					if (_isInvisible) 
					{
						_actionModeChangeStatus = ActionModeChangeStatus.WillOff;
						_actionModeStatusChangeTime = 0.5f;
						
						SetInvisible (false);
					}
					else
					{
						_actionModeChangeStatus = ActionModeChangeStatus.WillOn;
						_actionModeStatusChangeTime = 0.75f;
						
						SetInvisible (true);
					}

					_actionModeTime = 0;
				}
			}

			if (_actionModeChangeStatus != ActionModeChangeStatus.None) 
			{
				_actionModeStatusChangeTime -= delta;
				if(_actionModeStatusChangeTime < 0)
				{
					_isInvisible = _actionModeChangeStatus == ActionModeChangeStatus.WillOn;
					_actionModeChangeStatus = ActionModeChangeStatus.None;
				}
			}
		}
	}

	/// <summary>
	/// Swaps fireMaterial into the slot of the last Top material type (slot 1 if there is none),
	/// spawns the fire animation under this transform and shows or hides fire at once. If either
	/// asset field is empty, only a warning is logged and _fireAnim stays unset.
	/// </summary>
	protected virtual void SetFireModeEnabled (float interval, float delay, bool isOn)
	{
		_actionMode = LevelObjectActionSettings.ActionMode.Fire;

		_actionModeInterval = interval;
		_actionModeDelay = delay;
		
		// _isBurning takes isOn even when the fire assets are missing.
		_isBurning = isOn;
		
		_actionModeTime = 0;
		_actionModeChangeStatus = ActionModeChangeStatus.None;
		
		if (fireMaterial != null && fireAnimPrefab != null) 
		{
			int index = 1;
			List<MeshCreator.MCMaterialType> materialTypes = _shape.meshCreator.materialTypes;
			for(int i = 0; i < materialTypes.Count; i++)
			{
				if(materialTypes[i] == MeshCreator.MCMaterialType.Top)
				{
					index = i;
				}
			}
			
			Material[] materials = _shape.meshRenderer.materials;
			materials[index] = fireMaterial;
			_shape.meshRenderer.materials = materials;

			// The tint and blend edits below go to this material read from the renderer, not to
			// the fireMaterial field.
			_fireMaterialInstance = _shape.meshRenderer.materials[index];
			_fireMaterialInstance.SetFloat ("_Blend", Random.Range (0f, 1f));
			
			Transform fireAnimTransform = ((GameObject)Instantiate (fireAnimPrefab)).transform;
			fireAnimTransform.parent = transform;
			fireAnimTransform.localPosition = Vector3.zero;
			fireAnimTransform.localRotation = Quaternion.identity;

			_fireAnim = fireAnimTransform.GetComponent<FireObstacleAnimation> ();
			_fireAnim.Init (_shape, fireAnimOffset);

			if(isOn)
				ShowFire ();
			else
				HideFire ();
		}
		else 
		{
			Debug.LogWarning ("Fire Material and Fire Animastion is not setted!");
		}
	}
	
	void OnFireEnabled ()
	{
		_isBurning = true;
	}
	
	/// <summary>
	/// A time of 0 applies the fire tint at once; a positive time tweens _fireAmount to 1.
	/// </summary>
	void ShowFire (float time= 0)
	{
		_fireAnim.Play ();
		SetTextureFireAmount (1, time);

		EventManager.ObjectActionFireStatusChanged (this, true);
	}
	
	void HideFire (float time = 0)
	{
		_fireAnim.Stop (time);
		
		SetTextureFireAmount (0, time);

		EventManager.ObjectActionFireStatusChanged (this, false);
	}
	
	/// <summary>
	/// A positive time tweens the field by name and reapplies it on every update; otherwise it is
	/// set immediately.
	/// </summary>
	void SetTextureFireAmount (float amount, float time)
	{
		if (time > 0) {
			HOTween.To (this, time, new TweenParms ().Prop ("_fireAmount", amount).OnUpdate (UpdateTextureFireAmount));
		} else {
			SetTextureFireAmount (amount);
		}
	}
	
	void SetTextureFireAmount (float amount)
	{
		_fireAmount = amount;
		// An amount of 0.5 gives the color halfway between _defaultColor and _fireColor, and a
		// blend of 0.5.
		_fireMaterialInstance.SetColor ("_Color", Color.Lerp (_defaultColor, _fireColor, amount));
		_fireMaterialInstance.SetFloat ("_Blend", amount);
	}
	
	void UpdateTextureFireAmount ()
	{
		SetTextureFireAmount (_fireAmount);
	}
	
	/// <summary>
	/// Dragon breath takes priority, and while it is active the interval timer does not advance.
	/// Otherwise this is the same cycle as invisible mode, with fire tweening over 1 second;
	/// _isBurning keeps its old value until the 0.5 s or 0.75 s status timer runs out.
	/// </summary>
	void UpdateFireMode (float delta)
	{
		if (_isDragonBreathActive) 
		{
			_dragonBreathBreakTime -= delta;
			if (_dragonBreathBreakTime <= 0) {
				_dragonBreathBreakTime = 0;
				_isDragonBreathActive = false;
			
				// Fire returns over 1 second only when _isBurningWhenDragonBreathActived is set.
				if (_isBurningWhenDragonBreathActived) {
					_isBurning = true;
					ShowFire (1);
				}
			}
		}
		else if (_actionModeInterval > 0) 
		{
			if (_actionModeDelay > 0) {
				_actionModeDelay -= delta;
			} else {
				_actionModeTime += delta;
				if (_actionModeTime >= _actionModeInterval) {
					if (_isBurning) 
					{
						_actionModeChangeStatus = ActionModeChangeStatus.WillOff;
						_actionModeStatusChangeTime = 0.5f;
						
						HideFire (1);
					}
					else
					{
						_actionModeChangeStatus = ActionModeChangeStatus.WillOn;
						_actionModeStatusChangeTime = 0.75f;
						
						ShowFire (1);
					}
				
					_actionModeTime = 0;
				}
			}
			
			if (_actionModeChangeStatus != ActionModeChangeStatus.None) 
			{
				_actionModeStatusChangeTime -= delta;
				if(_actionModeStatusChangeTime < 0)
				{
					_isBurning = _actionModeChangeStatus == ActionModeChangeStatus.WillOn;
					_actionModeChangeStatus = ActionModeChangeStatus.None;
				}
			}
		}
	}

	/// <summary>
	/// A time of zero or less applies the color at once; otherwise the color property is tweened
	/// linearly, with each step going through its setter.
	/// </summary>
	void SetColor (Color color, float time)
	{
		if (time <= 0)
			SetColor (color);
		else
			HOTween.To (this, time, new TweenParms().Prop ("color", color).Ease (EaseType.Linear));
	}
	
	public void SetColor (Color color)
	{
		_color = color;
		
		// While blinking, the color is only stored, and the next glow update blends from it.
		if (_isBlinking)
			return;

		foreach (Material mat in _shapeMaterials) 
		{
			mat.color = color;
		}
	}

	void ShowSmokeAnim ()
	{
		Transform smokeAnimTransform = ((GameObject)Instantiate (AssetManager.Instance.GetGameObject ("Obstacle Smoke"))).transform;
		smokeAnimTransform.parent = _boundaryShape.fxContainer;
		smokeAnimTransform.localPosition = Vector3.zero;
		smokeAnimTransform.localRotation = Quaternion.identity;

		ObstacleSmoke smoke = smokeAnimTransform.GetComponent<ObstacleSmoke> ();
		smoke.Play (_shape);
	}
	
	void ShowElectricityAnim ()
	{
		Transform elecAnimTransform = ((GameObject)Instantiate (AssetManager.Instance.GetGameObject ("Obstalce Electricity"))).transform;
		elecAnimTransform.parent = _boundaryShape.fxContainer;
		elecAnimTransform.localPosition = Vector3.zero;
		elecAnimTransform.localRotation = Quaternion.identity;
		
		ObstacleElectricity elec = elecAnimTransform.GetComponent<ObstacleElectricity> ();
		elec.Init (_shape);
	}
	
	/// <summary>
	/// Maps the local mesh-bounds center through this transform into world space; the bolt and the
	/// shatter use this point.
	/// </summary>
	public Vector3 GetShapeWorldCenterPoint ()
	{
		Matrix4x4 matrix = transform.localToWorldMatrix;
		
		Vector3 center = _shape.meshFilter.mesh.bounds.center;

		return matrix.MultiplyPoint (center);
	}
	
	private void StopActions ()
	{
		// Setting the mode to None stops the ticking, but any burning or invisible state stays as
		// it is.
		StopCreateAnimation ();

		_actionMode = LevelObjectActionSettings.ActionMode.None;
	}

}
