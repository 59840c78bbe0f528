/*
 * A star that moves inside a boundary shape, either along a path or freely, reflecting off the
 * shape's sides and off iron edges and obstacles marked as obstacles for objects. Each frame's
 * movement is split into five substeps. Its size yields a radius, used against walls, and a hit
 * radius (radius times a multiplier), used for segment hits; UpdateSizes recomputes both after any
 * rescale. A star can explode, turn into another type by spawning a replacement through the
 * boundary shape, be kicked off the shape (notifying its add-ons), and draw Vectrosity debug
 * circles.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Vectrosity;

using iSlash;

public class Star : MoveableObject
{
	/// <summary>
	/// Substeps per frame: a 0.02 s frame moves in five steps of 0.004 s.
	/// </summary>
	protected const int COLLIDE_ITERATION = 5;

	public enum StarType
	{
		None = 0,
		Standard,
		Fast,
		Big,
		Ghost,
		Doom,
		Comet,
		Mother,
		Bamboo,
		Saw,
		
		/// <summary>
		/// Child types are numbered from 100, so MotherChild is 100, CometChild 101 and DoomChild
		/// 102.
		/// </summary>
		MotherChild = 100,
		CometChild,
		DoomChild
	}
	
	public enum StarAngleType
	{
		Random = 0,
		Range,
		Particular
	}
	
	public enum StarStatus
	{
		Normal,
		Changing,
		Frozen
	}
	
	protected StarType _type = StarType.Standard;
	public StarType type { get { return _type;}}
	
	protected StarStatus _starCoreStatus;
	public StarStatus starCoreStatus { get { return _starCoreStatus;}}

	// Star's hit radius multiplier
	protected float _hitRadiusMultiplier = 1;

	/// <summary>
	/// _radius is the larger half-extent of the size; _hitRadius is _radius times
	/// _hitRadiusMultiplier.
	/// </summary>
	protected float _radius;
	protected float _hitRadius;

	[SerializeField] protected bool _explodable = true;
	[SerializeField] protected bool _freezable = true;
	[SerializeField] protected bool _changableToBamboo = true;
	[SerializeField] protected bool _collidableWithObstacle = true;

	[Space(10)]
	[SerializeField] protected Vector3 _iceBlockSize = Vector3.one;
	[SerializeField] protected Vector3 _iceBlockOffset = Vector3.zero;

	protected float _scale = 1;

	private List<StarAddOn> addOns;

	[Header("Star Settings")]
	[SerializeField] protected MoveableRotateType rotateType;
	[Space(10)]
	[SerializeField] protected bool _sliceable;

	[Header("Star Animations")]
	[SerializeField] protected AnimationClip changeInAnim;
	[SerializeField] protected AnimationClip changeOutAnim;

	public float radius { get { return _radius;}}
	public virtual float radiusForSlice { get { return _radius;}}
	public float hitRadius { get { return _hitRadius;}}
	public bool sliceable { get { return _sliceable;}}
	public bool explodable { get { return _explodable;}}
	public bool freezable { get { return _freezable;}}
	public bool changableToBamboo { get { return _changableToBamboo;}}
	public bool collidableWithObstacle { get { return _collidableWithObstacle;}}
	public bool isDetached { get { return _isDetached;}}

	protected Animation animation;
	protected Vector3 _originalModelScale;

	private ShapePoint[] _screenBound;

	protected bool _isDebugMode = false;
	private VectorLine _debugCircle;
	private VectorLine _debugCenter;
	private VectorLine _debugHitRadius;

	public bool isDebugMode
	{
		get { return _isDebugMode;}
		set { DebugMode(value);}
	}

	protected override void Awake()
	{
		base.Awake ();

		animation = GetComponent<Animation>();
		// Caches the first part's unscaled size; SetScale always multiplies from this, so repeated
		// calls don't compound.
		_originalModelScale = _parts[0].transform.localScale;
	}

	public virtual void Init (GameController controller, BoundaryShape shape, Transform parent, int formationId, Vector2 position, float velocityAngle, PathData pathData, bool changing, float scale)
	{
		// The public overload always passes unbinded as false, so these stars collide with the
		// boundary shape's outline.
		Init (controller, shape, parent, formationId, position, velocityAngle, pathData, changing, scale, false);
	}

	protected virtual void Init (GameController controller, BoundaryShape shape, Transform parent, int formationId, Vector2 position, float velocityAngle, PathData pathData, bool changing, float scale, bool unbinded)
	{
		Init (controller, shape, parent, formationId, position, velocityAngle, 0, rotateType, pathData, unbinded);

		SetScale (scale);
		if (unbinded)
		{
			// Embed screen shape
			float pScale = Device.contentScale;
			// Screen size divided by content scale gives the screen rectangle in the star's local
			// units.
			float sw = Device.orthoScreenWidth / pScale;
			float sh = Device.orthoScreenHeight / pScale;

			// Closed five-point polygon, first point repeated last: top-left, top-right,
			// bottom-right, bottom-left, with the bottom raised by 0.5/pScale. With sw 6, sh 10
			// and pScale 1 the corners are (±3, 5) and (±3, -4.5).
			_screenBound = new ShapePoint[5];
			_screenBound[0] = new ShapePoint (-0.5f * sw, 0.5f * sh, ShapePointType.Normal, 0, 0);
			_screenBound[1] = new ShapePoint (0.5f * sw, 0.5f * sh, ShapePointType.Normal, 1, 0);
			_screenBound[2] = new ShapePoint (0.5f * sw, -0.5f * sh + 0.5f / pScale, ShapePointType.Normal, 2, 0);
			_screenBound[3] = new ShapePoint (-0.5f * sw, -0.5f * sh + 0.5f / pScale, ShapePointType.Normal, 3, 0);
			_screenBound[4] = new ShapePoint (-0.5f * sw, 0.5f * sh, ShapePointType.Normal, 4, 0);

			// Unbinded stars skip obstacle collision in GetFreeMovementPositionAndVelocity.
			_collidableWithObstacle = false;
		}
		
		if (changing)
		{
			PlayChangeOutAnim();
		}
	}
	
	public virtual void SetScale (float scale)
	{
		// Returns early on an unchanged scale; since _scale starts at 1, SetScale(1) on a fresh
		// star does nothing.
		if (_scale == scale)
			return;

		_scale = scale;
		_parts[0].transform.localScale = _originalModelScale * scale;
		if (shadow != null)
			shadow.transform.localScale = new Vector3 (shadowScale * scale, shadowScale * scale, 1);
		// Radius and hit radius are recomputed from the new size before the z position is taken.
		UpdateSizes ();

		// Place star on top of the ironedge if collides
		_position.z = GetShapeOnZ ();
	}

	/// <summary>
	/// Sets the speed of the star to defined speed.
	/// </summary>
	/// <param name="speed">Speed.</param>
	public virtual void SetSpeed(float speed, float rotationSpeed)
	{
		_speed = speed;
		_rotationSpeed = rotationSpeed;
	}

	public virtual void SetHitRadiusMultiplier (float multiplier)
	{
		_hitRadiusMultiplier = multiplier;
		// Radius 0.4 with multiplier 1.5 gives a hit radius of 0.6; the multiplier is stored so
		// UpdateSizes reapplies it after a resize.
		_hitRadius = _radius * multiplier;
	}

	protected override void UpdateLogic (float delta)
	{
		if (!_isMoving)
			return;

		// Collision checking is done in several iterations per frame
		float collideDelta = delta / COLLIDE_ITERATION;

		// Use path to move the star if has path
		if (path != null)
		{
			// Moving star ignore the SideEdge collision
			for (int i = 1; i <= COLLIDE_ITERATION; i++)
			{
				// Stars with a path advance in the same five substeps.
				UpdatePositionByPath (collideDelta, false);
			}
		}
		// If star does not have path then manualy move it by its velocity
		else
		{
			Vector3 oldPos = _position;
			for (int i = 1; i <= COLLIDE_ITERATION; i++)
			{
				bool isCollideEdge;
				// Each substep reads _position and _velocity and writes them back through the out
				// parameters, so the substeps chain; only the last one passes true, which
				// re-checks an obstacle push against the shape.
				GetFreeMovementPositionAndVelocity (collideDelta, i == COLLIDE_ITERATION, out _position, out _velocity, out isCollideEdge);
			}
			// Rotation uses the whole frame's displacement and delta, not each substep's.
			UpdateFreeMovementRotation (delta, _position - oldPos);
		}
	}

	public void GetFreeMovementPositionAndVelocity (float delta, bool overrideShapeCollision, out Vector3 newPosition, out Vector3 newVelocity, out bool isCollideEdge)
	{
		// Calculate the new position in direction of new velocity
		Vector3 tempPos = new Vector3 (_position.x + _velocity.x * delta, _position.y + _velocity.y * delta, _position.z);
		bool collidedWithShape = false;
		bool collidedWithObstacle = false;
		
		// Check collision with line, when object runs out of shape, calculate new position and new velocity
		collidedWithShape = CollideWithShape (tempPos, out newPosition, out newVelocity);
		
		// After an obstacle push on the final substep the position goes through CollideWithShape
		// again, so the star ends inside the shape.
		if (_collidableWithObstacle)
		{
			// Check collision with obstacle - collideStateOffsetMultipliers is ignored
			if (IsCollideWithObstacle (newPosition, out newPosition, out newVelocity) && overrideShapeCollision)
			{
				// If star wants to go outside after collision with obstacle then go back to shape again
				collidedWithObstacle = CollideWithShape (newPosition, out newPosition, out newVelocity);
			}
		}
		
		// True when the first shape check hit, or when the re-check after an obstacle push hit the
		// shape; an obstacle hit alone does not set it.
		isCollideEdge = collidedWithShape || collidedWithObstacle;
	}

	/// <summary>
	/// Observe the shape and/or obstacles to calculate object position and velocity, this function can override current position and velocity
	/// after getting result of collision.
	/// If object collides with edge, then newPosition will be calculated as oldPosition + intersectionVector and new velocity will be 
	/// assigned by reflectVector.
	/// </summary>
	private bool IsCollideWithObstacle (Vector3 position, out Vector3 newPosition, out Vector3 newVelocity)
	{
		// Copying the whole vector keeps z; only x and y change below.
		newPosition = position;
		Vector2 intersectionVector = GetObstacleIntersectionVector (position);
		if (intersectionVector.x != 0 || intersectionVector.y != 0)
		{
			// Subtracting the intersection vector moves the star back out of the obstacle; the new
			// velocity comes from Math.ReflectVector with the perpendicular of that vector.
			newPosition.x = newPosition.x - intersectionVector.x;
			newPosition.y = newPosition.y - intersectionVector.y;
			newVelocity = Math.ReflectVector (_velocity, Math.GetVectorPerpendicular (intersectionVector));
			return true;
		}
		else
		{
			newPosition.x = position.x;
			newPosition.y = position.y;
			newVelocity = _velocity;
			return false;
		}
	}
	
	public bool IsCollideWithSegment (Vector2 point1, Vector2 point2, out Vector3 collidePoint)
	{
		Vector2 collidePoint2D;
		// Tests with _hitRadius, not _radius, so the multiplier widens or narrows segment hits;
		// the local contact point is returned in world space.
		if (Math.CircleCollidesSegment (_position, _hitRadius, point1, point2, out collidePoint2D))
		{
			collidePoint = ConvertLocalPointToWorldPoint (collidePoint2D);
			return true;
		}
		collidePoint = Vector3.zero;
		return false;
	}

	/// <summary>
	/// Observes the closest boundary shape side, check the distance between object and segment - if it is greater than hitRadius then
	/// set vector = 0, otherwise set vector of intersection.
	/// Returns pre-calculated vector
	/// </summary>
	protected override Vector2 GetBoundaryShapeIntersectionVector (Vector2 position, float angle)
	{
		Vector2 intersectionVector = Vector2.zero;
		float distance = 0;

		// Bound stars test against the boundary shape's points, unbinded ones against the screen
		// rectangle built in Init; both use _radius.
		Math.CircleSegmentIntersectionVector (!_unbinded ? _boundaryShape.shapePoints : _screenBound, true, position, _radius, ref distance, ref intersectionVector);
		return intersectionVector;
	}
	
	/// <summary>
	/// Observes the closest boundary shape side, check the distance between object and segment - if it is greater than hitRadius then
	/// set vector = 0, otherwise set vector of intersection.
	/// Returns intersect vector result
	/// </summary>
	protected Vector2 GetObstacleIntersectionVector (Vector2 position)
	{
		Vector2 intersectionVector = Vector2.zero;
		// distance and intersectionVector are passed by ref to every call in both loops, so each
		// call sees the values left by the earlier ones.
		float distance = 0;
		
		// Check iron edges
		List<IronEdge> ironEdges = _boundaryShape.ironEdges;
		if (ironEdges != null)
		{
			foreach (IronEdge ironEdge in ironEdges)
			{
				if (ironEdge.obstacleForObject)
				{
					Math.CircleSegmentIntersectionVector (ironEdge.shape.shapePoints, false, position, _radius, ref distance, ref intersectionVector);
				}
			}
		}
		
		// Check obstacles
		List<Obstacle> obstacles = _boundaryShape.obstacles;
		if (obstacles != null)
		{
			foreach (Obstacle obstacle in obstacles)
			{
				if (obstacle.obstacleForObject)
				{
					Math.CircleSegmentIntersectionVector (obstacle.shape.shapePoints, false, position, _radius, ref distance, ref intersectionVector);
				}
			}
		}

		return intersectionVector;
	}

	public virtual void Explode ()
	{
		GameObject explosionPrefab = AssetManager.Instance.GetGameObject ("Star Explosion");
		// Each missing piece ends the method early; if the helper component is absent the
		// explosion object stays, but no shake, haptic, sound or detach follows.
		if (explosionPrefab == null)
			return;
		
		GameObject explosion = (GameObject)Instantiate (explosionPrefab);
		if (explosion == null)
			return;
		
		Transform exTrans = explosion.transform;
		exTrans.parent = _boundaryShape.fxContainer;
		exTrans.localPosition = position;
		exTrans.localRotation = Quaternion.Euler (0, 0, UnityEngine.Random.Range (0f, 360f));
		
		StarExplosionHelper starExplosion = explosion.GetComponent<StarExplosionHelper> ();
		if (starExplosion == null)
			return;
		
		starExplosion.star = this;
		_boundaryShape.Shake (0.125f, 0.75f, 0, true);
		HapticFeedback.Impact (HapticFeedback.ImpactType.Heavy, false);
		_soundManager.Play ("Star Explode");
		Detach ();
	}

	public virtual void ChangeTo (StarType type)
	{
		// Ignores a change to the current type and any change requested while a change animation
		// runs.
		if (_type == type || _starCoreStatus == StarStatus.Changing)
			return;

		Transform bonus = ((GameObject)Instantiate (AssetManager.Instance.GetGameObject ("Bamboo Bonus Anim"))).transform;
		bonus.parent = _boundaryShape.fxContainer;
		bonus.localPosition = new Vector3 (_position.x, _position.y, _position.z - 0.1f);
		bonus.localRotation = Quaternion.identity;

		// Heading in degrees, so the replacement keeps the direction: velocity (0, 1) gives 90.
		float velocityAngle = Mathf.Atan2 (_velocity.y, _velocity.x) * Mathf.Rad2Deg;
		Star newStar = _boundaryShape.AddStar (type, _position, velocityAngle, null, true);
		// newStar.radius is read before rescaling; the ratio is clamped to [0.725, 1], so old
		// radius 0.3 against new 0.5 gives 0.6, raised to 0.725.
		newStar.SetScale (Mathf.Clamp(_radius / newStar.radius, 0.725f, 1f));
		// Keeps this star's speed but the replacement's own rotation speed.
		newStar.SetSpeed (_speed, newStar.rotationSpeed);
		_boundaryShape.RemoveStar (this);

		_soundManager.Play ("Star Bamboo Convert");
	}

	private void PlayChangeOutAnim ()
	{
		// Starts only from Normal; the animation event OnChangeOutAnimDidFinish returns the status
		// to Normal.
		if (_starCoreStatus != StarStatus.Normal)
			return;

		_starCoreStatus = StarStatus.Changing;

		_innerCoreSpeedFactor = 0;
		_SetInnerCoreSpeedFactor (1.0f, 2.0f, null);

		transform.localScale = Vector3.one * 0.5f;
		animation.Play (changeOutAnim.name);
	}
	
	/// <summary>
	/// This is Anim Event which is called when Change Out animation ends.
	/// </summary>
	public void OnChangeOutAnimDidFinish ()
	{
		_starCoreStatus = StarStatus.Normal;
	}

	protected void SetColor (Color color, float time)
	{
		// With a positive time each part's material color is tweened under the game tween id;
		// otherwise it is set at once. Reading .material gives each renderer its own material
		// instance.
		if (time > 0)
		{
			for (int i = 0; i < _parts.Length; i++)
				HOTween.To (_parts[i].GetComponent<Renderer>().material, time, new TweenParms().IntId(Config.tweenIdGame).Prop("color", color).UpdateType(UpdateType.Update));
		}
		else
		{
			for (int i = 0; i < _parts.Length; i++)
				_parts[i].GetComponent<Renderer>().material.color = color;
		}
	}

	/// <summary>
	/// Slice the star, here base function just breaks a model into 2 parts.
	/// </summary>
	public void Slice (Plane[] slicePlane)
	{
		// Forwards with zero force and torque; the virtual overload below does nothing, so
		// subclasses supply the slicing.
		Slice (slicePlane, Vector3.zero, Vector3.zero);
	}

	public virtual void Slice (Plane[] slicePlane, Vector3 baseSliceForce, Vector3 baseSliceTorque)
	{

	}

	public override void Kick (Vector3 force, Vector3 torque, bool autoKick = false)
	{
		base.Kick (force, torque, autoKick);
		// After the base kick the star is detached from the boundary shape, then every add-on gets
		// OnStarDetached.
		_boundaryShape.DetachObject (this);

		if (addOns != null)
		{
			addOns.ForEach(a => a.OnStarDetached());
		}
	}
	
	public void AddAddOn (StarAddOn addOn)
	{
		if (addOns == null)
			addOns = new List<StarAddOn>();
		// The list is created on the first add.
		addOns.Add(addOn);
	}
	
	public void RemoveAddOn (StarAddOn addOn)
	{
		addOns.Remove(addOn);
	}

	public override void UpdateSizes ()
	{
		base.UpdateSizes();
		
		Vector2 halfSize = _size / 2;
		// Size (0.8, 0.6) gives half (0.4, 0.3), so the radius is 0.4 and the hit radius 0.4 times
		// the multiplier.
		_radius = Mathf.Max (halfSize.x, halfSize.y);
		_hitRadius = _radius * _hitRadiusMultiplier;

		// Debug circles are rebuilt so they match the new radius.
		if (_isDebugMode)
		{
			RemoveDebugCircle ();
			DrawDebugCircle (_radius);
		}
	}

	protected override void PrepareForDestroy (bool triggeredByGame)
	{
		base.PrepareForDestroy (triggeredByGame);
		
		// Removes the debug lines along with the star.
		RemoveDebugCircle ();
	}

	/////////////////////////////
	///// DEBUG FUNCTIONS ///////
	/////////////////////////////
	
	public void DebugMode (bool enable)
	{
		if (_isDebugMode == enable)
			return;

		if (enable)
		{
			DrawDebugCircle (_radius);
		}
		else
		{
			RemoveDebugCircle ();
		}

		_isDebugMode = enable;
	}

	private void DrawDebugCircle (float radius)
	{
		// Nothing is drawn for a star that has no parent.
		if (transform.parent == null)
			return;

		// The lines are built only once; later calls redraw only the main circle. The hit-radius
		// circle exists only if it differed from the radius at build time, and keeps that size.
		if (_debugCircle == null)
		{
			Material lineMaterial = AssetManager.Instance.GetMaterial ("DebugLine");
			_debugCircle = new VectorLine ("_debug", new Vector3[32], Color.green, lineMaterial, Screen.width / 450f, LineType.Continuous);
			Transform trans = _debugCircle.vectorObject.transform;
			trans.parent = transform;
			trans.localPosition = Vector3.zero;
			_debugCircle.layer = gameObject.layer;

			_debugCenter = new VectorLine ("_debug_center", new Vector3[9], Color.red, lineMaterial, Screen.width / 100f, LineType.Continuous);
			_debugCenter.vectorObject.transform.parent = trans;
			_debugCenter.vectorObject.transform.localPosition = Vector3.zero;
			_debugCenter.layer = _debugCircle.layer;
			_debugCenter.MakeCircle (Vector3.zero, 0.03f);
			_debugCenter.Draw3DAuto ();

			if (_radius != _hitRadius)
			{
				_debugHitRadius = new VectorLine ("_debug_hit", new Vector3[32], Color.red, lineMaterial, Screen.width / 350f, LineType.Continuous);
				_debugHitRadius.vectorObject.transform.parent = trans;
				_debugHitRadius.vectorObject.transform.localPosition = Vector3.zero;
				_debugHitRadius.layer = _debugCircle.layer;
				_debugHitRadius.MakeCircle (Vector3.zero, _hitRadius);
				_debugHitRadius.Draw3DAuto ();
			}
		}

		Vector3 scale = transform.localScale;
		// Scales the radius by the average of the root x and y scale: radius 0.4 at scale (0.5,
		// 0.5) draws 0.2.
		_debugCircle.MakeCircle (Vector3.zero, radius * (scale.x + scale.y) / 2);
		_debugCircle.Draw3DAuto ();

	}

	private void RemoveDebugCircle ()
	{
		if (_debugCircle != null)
			VectorLine.lineManager.RemoveLine (_debugCircle);
		
		if (_debugCenter != null)
			VectorLine.lineManager.RemoveLine (_debugCenter);
		
		if (_debugHitRadius != null)
			VectorLine.lineManager.RemoveLine (_debugHitRadius);

		// Clearing the fields makes the next DrawDebugCircle build every line again.
		_debugCircle = null;
		_debugCenter = null;
		_debugHitRadius = null;
	}
}
