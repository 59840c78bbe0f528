/*
 * Moves a shape-bound object in one of three ways: along a path built from PathData (spline or
 * straight-line polyline), bouncing freely inside a boundary shape, or drifting with the
 * controller's formation velocity. Each frame Update scales deltaTime by two speed factors, caps
 * it at MAX_DELTA, runs UpdateLogic, writes the cached position and rotation to the transform,
 * then polls for an auto kick. Rotation follows _rotateType: constant spin, easing toward the
 * heading, or spin proportional to distance on the path. Kick ends movement, enables the collider,
 * disables this component and hands the parts to rigidbodies. Subclasses supply the overlap vector
 * and the auto-kick test; here both report nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Ixtefen;
using Ixtefen.Tweens;

public class MoveableObject : ObjectOnShape
{
    /// <summary>
    /// Per-frame cap on the scaled delta, so a long frame counts as at most 0.05 s: a 0.1 s frame
    /// moves the object as if 0.05 s passed.
    /// </summary>
    protected const float MAX_DELTA = 0.05f;

    protected Vector3 _position = Vector3.zero;
    protected Vector3 _velocity = Vector3.zero;
    protected float _rotationAngle;
    protected float _rotationAngleTo;
    protected Quaternion _rotation = Quaternion.identity;
    protected float _coreSpeedFactor = 1.0f;
    [NonSerialized]
    public float _innerCoreSpeedFactor = 1.0f;
    protected MoveableRotateType _rotateType;
    protected bool _isKicked;
    protected bool _isDetached;
    /// <summary>
    /// Scaled time gathered since the last auto-kick check.
    /// </summary>
    private float _autoKickTime;
    private const float AutoKickCheckTime = 0.15f;

    // Path variables
    protected Vector3[] path;
    protected float pathTotalLength;
    protected iSlash.Direction directionOnPath;
    /// <summary>
    /// percentOnPath is the path parameter from 0 to 1, positionOnPath the distance covered from
    /// the start, timeOnPath the elapsed time from 0 to durationOnPath.
    /// </summary>
    protected float percentOnPath;
    protected float positionOnPath;
    protected float durationOnPath;
    protected float timeOnPath;
    protected int splineSegments;
    /// <summary>
    /// Spline samples per unit of path length, used when advancing along the curve at constant
    /// speed.
    /// </summary>
    protected const int splineSegmentsUnit = 150;
    protected bool closedPath;
    protected bool _hasPath;
    protected bool isSpline = true;

    /// <summary>
    /// A value of -1 means the spawn pose on the path has not been computed; the cached values are
    /// reused on later SetPath calls.
    /// </summary>
    private float oTimeOnPath = -1;
    private float oPositionOnPath;
    private float oPercentOnPath;
    private float oRotationAngleOnPath;
    private Vector3 oPosition;

    /// <summary>
    /// Time since the last direction change, the count of quick changes in a row, and whether the
    /// object has been halted as stuck.
    /// </summary>
    protected float directionChangeTime;
    protected int shortDirectionChangeCount;
    protected bool stacked;

    [Header("Moveable Object Settings")]
    [SerializeField]
    protected bool _isMoving = true;
    [SerializeField]
    protected float _speed;
    [SerializeField]
    protected float _rotationSpeed = 100.0f;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    protected float rotationResponseOnRoute = 0.1f;
    [SerializeField]
    protected bool fallApartWhenKick = true;
    
    /// <summary>
    /// Taken from the serialized values in Init, so SetMovementSpeedMultiplier always scales from
    /// these.
    /// </summary>
    protected float defaultSpeed;
    protected float defaultRotationSpeed;

    public bool isMoving
    {
        get
        {
            return _isMoving;
        }
    }

    public bool isRotating
    {
        get
        {
            return _rotateType != MoveableRotateType.DoNotRotate;
        }
    }

    public float rotationAngle
    {
        get
        {
            return _rotationAngle;
        }
    }

    public float rotationSpeed
    {
        get
        {
            return _rotationSpeed;
        }
    }

    public Vector3 position
    {
        get
        {
            return _position;
        }
    }

    public Vector3 velocity
    {
        get
        {
            return _velocity;
        }
    }

    public Quaternion rotation
    {
        get
        {
            return _rotation;
        }
    }

    public bool hasPath
    {
        get
        {
            return _hasPath;
        }
    }

    public override Vector3 center
    {
        get
        {
            // The local center offset turned by the current angle, so it tracks the object's
            // rotation.
            return iSlash.Math.RotateVector(_center, _rotationAngle);
        }
    }

    public float currentSpeed
    {
        get
        {
            // Speed after both factors: speed 2 with core 0.5 and inner 1 gives 1.
            return _speed * _coreSpeedFactor * _innerCoreSpeedFactor;
        }
    }

    public float coreSpeedFactor
    {
        get
        {
            return _coreSpeedFactor;
        }

        // SetCoreSpeedFactor tweens this setter by the name "coreSpeedFactor".
        set
        {
            _coreSpeedFactor = value;
        }
    }

    /******************************************************************************
     * Protected Methods
     ******************************************************************************/

    protected void Init(GameController controller, BoundaryShape shape, Transform parent, int formationId,
        Vector2 position, float velocityAngle, float rotationAngle, MoveableRotateType rotationType, PathData pathData, bool unbinded = false)
    {
        Quaternion rotation = Quaternion.AngleAxis(rotationAngle, Vector3.forward);
        base.Init(controller, shape, parent, formationId, position, rotation, unbinded);

        // The collider stays off while moving; only Kick turns it on.
        SetCollider(false);

        // Captured before any multiplier is applied, so later scaling does not compound.
        defaultSpeed = _speed;
        defaultRotationSpeed = _rotationSpeed;

        _position = transform.localPosition;
        _rotation = rotation;
        _rotateType = rotationType;

        // Initial free-movement velocity from an angle in degrees: 90 degrees at speed 3 gives (0,
        // 3).
        float rad = velocityAngle * Mathf.Deg2Rad;
        _velocity.x = Mathf.Cos(rad) * _speed;
        _velocity.y = Mathf.Sin(rad) * _speed;

        // Runs last because a valid path zeroes _velocity and places the object at its spawn point
        // on the path.
        SetPath(pathData);
    }

    /// <summary>
    /// Empty override that keeps the base Start from running.
    /// </summary>
    protected override void Start()
    {
    }

    protected override void Update()
    {
        // At 60 fps with both factors 1 the delta is about 0.0167; with a factor of 0 the delta is
        // 0 and all movement and spin freeze.
        float delta = Mathf.Min(Time.deltaTime * _coreSpeedFactor * _innerCoreSpeedFactor, MAX_DELTA);
        UpdateLogic(delta);
        UpdateTransform(delta);
        CheckKickStatus(delta);
    }

    protected virtual void UpdateLogic(float delta)
    {
        // Without a shape the object drifts with the formation each frame, whether or not it moves
        // on its own.
        if(_boundaryShape == null)
        {
            UpdatePosition(_gameController.formationVelocity * delta);
        }

        if(_isMoving)
        {
            // A path takes priority over free bouncing.
            if(path != null)
            {
                UpdatePositionByPath(delta);
            }
            else if(_boundaryShape != null)
            {
                Vector3 position;
                // The proposed step is corrected by the boundary; rotation is then driven by the
                // step actually taken.
                CollideWithShape(new Vector3(_position.x + _velocity.x * delta, _position.y + _velocity.y * delta, _position.z), out position, out _velocity);
                UpdateFreeMovementRotation(delta, position - _position);
                _position = position;
            }
            else
            {
                // With no shape, the frame's drift with the formation is the move.
                UpdateFreeMovementRotation(delta, _gameController.formationVelocity * delta);
            }
        }
    }

    protected virtual void UpdateTransform(float delta)
    {
        // The delta is unused here; subclasses may use it.
        transform.localPosition = _position;
        transform.localRotation = _rotation;
    }

    /******************************************************************************
     * Logic Functions
     ******************************************************************************/

    public void Move(Vector2 position)
    {
        // Adds an offset rather than setting a position, and writes the transform at once.
        UpdatePosition(position);
        UpdateTransform(Time.deltaTime);
    }

    protected void UpdatePosition(Vector3 position)
    {
        // With a path the points are shifted instead, and the next path update carries the object
        // with them.
        if(!_hasPath)
        {
            _position.x += position.x;
            _position.y += position.y;
        }
        else
        {
            for(int i = 0; i < path.Length; ++ i)
            {
                path[i].x += position.x;
                path[i].y += position.y;
            }
        }
    }

    private void CheckKickStatus(float delta)
    {
        // Only unbound objects that are not yet kicked are checked.
        if(!_unbinded || _isKicked)
        {
            return;
        }

        // The test runs every 0.15 s of scaled time, not every frame.
        _autoKickTime += delta;
        if(_autoKickTime > AutoKickCheckTime)
        {
            _autoKickTime = 0;
            if(CheckKickStatus(_gameController.boundaryShapes))
            {
                // An auto kick reuses the controller's last slice force and torque.
                Kick(_gameController.lastSliceForce, _gameController.lastSliceTorque, true);
            }
        }
    }

    /// <summary>
    /// Base objects never auto-kick; subclasses override this test.
    /// </summary>
    protected virtual bool CheckKickStatus(List<BoundaryShape> boundaryShapes)
    {
        return false;
    }

    /******************************************************************************
     * Movment Functions
     ******************************************************************************/

    protected virtual void UpdateFreeMovementRotation(float delta, Vector3 positionDiff, float speedFactor = 1.0f)
    {
        if(_rotateType == MoveableRotateType.CW)
        {
            // CW lowers the z angle and CCW raises it, at _rotationSpeed degrees per second scaled
            // by speedFactor.
            _rotationAngle -= _rotationSpeed * delta * speedFactor;
            _rotation = Quaternion.Euler(0, 0, _rotationAngle);
        }
        else if(_rotateType == MoveableRotateType.CCW)
        {
            _rotationAngle += _rotationSpeed * delta * speedFactor;
            _rotation = Quaternion.Euler(0, 0, _rotationAngle);
        }
        else if (_rotateType == MoveableRotateType.ByDirection)
        {
            // Near-zero steps keep the previous target, so the heading does not jump to 0 when the
            // object stops.
            if (Mathf.Abs(positionDiff.x) > 0.000001f || Mathf.Abs(positionDiff.y) > 0.000001f)
            {
                _rotationAngleTo = iSlash.Math.Angle2D(1, 0, positionDiff.x, positionDiff.y);
            }

            if (rotationResponseOnRoute == 1.0f)
            {
                _rotationAngle = _rotationAngleTo;
            }
            else if (_rotationAngleTo != _rotationAngle)
            {
                // The target is moved by whole turns until it lies within 180 degrees of the
                // current angle, so easing takes the short way: current 350 and target 10 become
                // target 370, and with response 0.1 the angle moves 2 degrees to 352.
                _rotationAngleTo %= 360;

                while (true)
                {
                    if (Mathf.Abs(_rotationAngle - _rotationAngleTo) > 180)
                    {
                        if (_rotationAngleTo > _rotationAngle)
                        {
                            _rotationAngleTo -= 360;
                        }
                        else
                        {
                            _rotationAngleTo += 360;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                _rotationAngle += (_rotationAngleTo - _rotationAngle) * rotationResponseOnRoute * speedFactor;
            }

            _rotation = Quaternion.Euler(0, 0, _rotationAngle);
        }
    }

    protected bool CollideWithShape(Vector3 position, out Vector3 newPosition, out Vector3 newVelocity)
    {
        newPosition = position;
        // A subclass returns how far the object overlaps the boundary; zero means no contact.
        Vector2 v = GetBoundaryShapeIntersectionVector(position, _rotationAngle);

        if(v.x != 0 || v.y != 0)
        {
            // The position is pushed back by the overlap, and the velocity is reflected with
            // iSlash.Math.ReflectVector against the perpendicular of the overlap vector.
            newPosition.x -= v.x;
            newPosition.y -= v.y;
            newVelocity = iSlash.Math.ReflectVector(_velocity, iSlash.Math.GetVectorPerpendicular(v));

            return true;
        }
        else
        {
            // No contact: position and velocity pass through unchanged.
            newPosition.x = position.x;
            newPosition.y = position.y;
            newVelocity = _velocity;

            return false;
        }
    }

    /******************************************************************************
     * Path Functions
     ******************************************************************************/

    protected void UpdatePositionByPath(float delta, bool ignoreStack = false)
    {
        // Snapshot of the state, restored below if the new point overlaps the boundary.
        float previousTimeOnPath = timeOnPath;
        float previousPercentOnPath = percentOnPath;
        float previousPositionOnPath = positionOnPath;
        float previousRotationAngle = _rotationAngle;
        Vector3 previousPosition = _position;

        bool patternChanged = false;
        bool directionChanged = false;

        if(directionOnPath == iSlash.Direction.Forward)
        {
            timeOnPath += delta;
            // Past the end, a closed path wraps to its start and an open path clamps at its end
            // and reverses.
            if(timeOnPath > durationOnPath)
            {
                if(closedPath)
                {
                    timeOnPath = 0;
                    positionOnPath = 0;
                    percentOnPath = 0;
                    patternChanged = true;
                }
                else
                {
                    timeOnPath = durationOnPath;
                    positionOnPath = pathTotalLength;
                    percentOnPath = 1;
                    directionChanged = true;
                }
            }
        }
        else
        {
            timeOnPath -= delta;
            // Mirror of the forward case for reverse travel past the start.
            if(timeOnPath < 0)
            {
                if(closedPath)
                {
                    timeOnPath = durationOnPath;
                    positionOnPath = pathTotalLength;
                    percentOnPath = 1;
                    patternChanged = true;
                }
                else
                {
                    timeOnPath = 0;
                    percentOnPath = 0;
                    positionOnPath = 0;
                    directionChanged = true;
                }
            }
        }

        // Closed paths advance linearly in time; open paths ease with SineEaseInOut, slowing near
        // both ends. At half the duration both give 0.5.
        float pathPercent = closedPath ? timeOnPath / durationOnPath : Tweens.SineEaseInOut(timeOnPath / durationOnPath);
        // Distance still to cover this step, clamped so the object never moves against its
        // direction of travel.
        float deltaPosition = pathTotalLength * pathPercent - positionOnPath;
        if((directionOnPath == iSlash.Direction.Forward && deltaPosition < 0) || (directionOnPath == iSlash.Direction.Reverse && deltaPosition > 0))
        {
            deltaPosition = 0;
        }

        Vector3 point;
        if(isSpline)
        {
            float dPosition;
            // On a spline the parameter is advanced by arc length through the sampled segments, so
            // speed stays even along the curve; dPosition is the distance actually covered.
            percentOnPath = iSlash.Math.SplinePercentWithConstantSpeed(path, percentOnPath, deltaPosition, splineSegments, out dPosition);
            positionOnPath += dPosition;
            point = iTween.PointOnPath(path, percentOnPath);
        }
        else
        {
            // A polyline takes the percent straight from the eased time.
            percentOnPath = pathPercent;
            positionOnPath = pathTotalLength * percentOnPath;
            point = iSlash.Math.PointOnLine(path, pathTotalLength, percentOnPath);
        }

        // Spin here is proportional to the distance moved divided by speed, so it reverses sign
        // when the object turns back.
        if(_rotateType == MoveableRotateType.PinponOnPath || _rotateType == MoveableRotateType.ReversePinponOnPath)
        {
            float dPos;
            if(!patternChanged)
            {
                dPos = positionOnPath - previousPositionOnPath;
            }
            else
            {
                // After a wrap, positionOnPath has jumped by the path length, which is added back:
                // length 10, previous 9.8, now 0.1 forward gives 0.3.
                if (directionOnPath == iSlash.Direction.Forward)
                {
                    dPos = positionOnPath + pathTotalLength - previousPositionOnPath;
                }
                else
                {
                    dPos = positionOnPath - previousPositionOnPath - pathTotalLength;
                }
            }
            float deltaAngle = dPos / _speed * _rotationSpeed;
            if(_rotateType == MoveableRotateType.PinponOnPath)
            {
                deltaAngle = -deltaAngle;
            }

            _rotationAngle += deltaAngle;
        }
        else if(_rotateType == MoveableRotateType.ByDirection)
        {
            // The heading is not updated at either end of the path.
            if(timeOnPath > 0 && timeOnPath < durationOnPath)
            {
                float x = point.x - _position.x;
                float y = point.y - _position.y;

                if (Mathf.Abs(x) > 0.000001f || Mathf.Abs(y) > 0.000001f)
                {
                    _rotationAngleTo = iSlash.Math.Angle2D(1, 0, x, y);

                    // Adds 180 when travelling in reverse with no direction change this step, or
                    // forward with a change this step.
                    if (directionOnPath == iSlash.Direction.Reverse && !directionChanged || directionOnPath == iSlash.Direction.Forward && directionChanged)
                    {
                        _rotationAngleTo += 180;
                    }
                }

                if (rotationResponseOnRoute == 1.0f)
                {
                    _rotationAngle = _rotationAngleTo;
                }
                else if(_rotationAngleTo != _rotationAngle)
                {
                    _rotationAngleTo %= 360;

                    while (true)
                    {
                        if (Mathf.Abs(_rotationAngle - _rotationAngleTo) > 180)
                        {
                            if (_rotationAngleTo > _rotationAngle)
                            {
                                _rotationAngleTo -= 360;
                            }
                            else
                            {
                                _rotationAngleTo += 360;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    _rotationAngle += (_rotationAngleTo - _rotationAngle) * rotationResponseOnRoute;
                }
            }
        }
        else if(_rotateType == MoveableRotateType.CW || _rotateType == MoveableRotateType.CCW)
        {
            // Constant spin: negative for CW, positive for CCW.
            _rotationAngle += _rotationSpeed * delta * (_rotateType == MoveableRotateType.CW ? -1 : 1);
        }

        // Set point and angle
        UpdatePositionAndRotation(point, _rotationAngle);
        // If the new point overlaps the boundary, the step is undone and treated as a turn-around.
        Vector2 v = GetBoundaryShapeIntersectionVector(point, _rotationAngle);
        if (v.x != 0 || v.y != 0)
        {
            directionChanged = true;
            timeOnPath = previousTimeOnPath;
            percentOnPath = previousPercentOnPath;
            positionOnPath = previousPositionOnPath;

            UpdatePositionAndRotation(previousPosition, previousRotationAngle);
            _rotationAngle = previousRotationAngle;
        }

        // Direction Change
        if(directionChanged)
        {
            // Each turn-around flips the travel direction.
            directionOnPath = directionOnPath == iSlash.Direction.Forward ? iSlash.Direction.Reverse : iSlash.Direction.Forward;

            if(!ignoreStack)
            {
                // Turn-arounds less than 0.2 s apart are counted; the fourth in a row tweens the
                // core speed to 0 over 0.5 s and marks the object stacked. Any slower change
                // resets the count, and once stacked every change takes the reset branch.
                if (!stacked && directionChangeTime < 0.2f)
                {
                    ++ shortDirectionChangeCount;
                    if (shortDirectionChangeCount > 3)
                    {
                        SetCoreSpeedFactor(0, 0.5f);
                        stacked = true;
                    }
                }
                else
                {
                    shortDirectionChangeCount = 0;
                }

                // Restarts the timer that measures the gap to the next turn-around.
                directionChangeTime = 0;
            }
        }
        else if(!ignoreStack)
        {
            // With ignoreStack the timer is left untouched.
            directionChangeTime += delta;
        }
    }

    protected virtual void SetPath(PathData data)
    {
        // A null PathData or fewer than two points leave the object without a path, using free
        // movement or drift.
        if(data == null)
        {
            return;
        }

        List<Vector3> points = data.points;
        if(points == null || points.Count < 2)
        {
            return;
        }
        
        _hasPath = true;
        int pathLength = points.Count;
        // All points are set to the shape's z so the path lies in the shape's plane.
        float z = GetShapeOnZ();
        path = points.ToArray();
        for(int i = 0; i < pathLength; ++ i)
        {
            path[i].z = z;
        }

        directionOnPath = data.reverseDir ? iSlash.Direction.Reverse : iSlash.Direction.Forward;
        // Two points are always a straight line, whatever data.spline says.
        isSpline = pathLength > 2 ? data.spline : false;
        // The path is closed when its first and last points share x and y; z is ignored.
        closedPath = path[0].x == path[pathLength - 1].x && path[0].y == path[pathLength - 1].y;
        pathTotalLength = 0;
        // Velocity is cleared because path movement does not use it.
        _velocity = Vector3.zero;

        if(closedPath)
        {
            // A closed path never turns back, so the pinpon spins become plain constant spins.
            if(_rotateType == MoveableRotateType.PinponOnPath)
            {
                _rotateType = MoveableRotateType.CW;
            }
            else if(_rotateType == MoveableRotateType.ReversePinponOnPath)
            {
                _rotateType = MoveableRotateType.CCW;
            }
        }

        if(isSpline)
        {
            pathTotalLength = iTween.PathLength(path);
            // The cast applies to the length before multiplying: length 2.7 gives 2 × 150 = 300
            // segments, and length 0.5 gives the floor of 150.
            splineSegments = Mathf.Max((int)pathTotalLength * splineSegmentsUnit, splineSegmentsUnit);
        }
        else
        {
            pathTotalLength = iSlash.Math.LineLength(path);   
        }
        // Seconds of scaled time for one pass: length 6 at speed 2 takes 3 s.
        durationOnPath = pathTotalLength / _speed;

        // Set initial position and rotation on the path to display on spawn
        if(oTimeOnPath == -1)
        {
            GetInitialPathPosition(
                data.positionOnPath,
                out oPositionOnPath,
                out oPercentOnPath,
                out oTimeOnPath,
                out oRotationAngleOnPath,
                out oPosition
            );
        }
        
        positionOnPath = oPositionOnPath;
        percentOnPath = oPercentOnPath;
        timeOnPath = oTimeOnPath;

        _rotationAngle = oRotationAngleOnPath;
        _rotationAngleTo = _rotationAngle;
        UpdatePositionAndRotation(oPosition, oRotationAngleOnPath);
        // The transform is written at once so the object appears at its spawn pose on the first
        // frame.
        UpdateTransform(0.01f);
    }

    /// <summary>
    /// Replays path motion in 0.016 s steps from the start and keeps the last step whose percent
    /// does not exceed targetPercent, returning its distance, percent, time, point and heading.
    /// </summary>
    protected void GetInitialPathPosition(float targetPercent, out float position, out float percent, out float time, out float angle, out Vector3 worldPosition)
    {
        position = 0;
        percent = 0;
        time = 0;
        angle = 0;

        float timer = 0;
        float pathTimer = 0;
        float pathPosition = 0;
        float pathPercent = 0;
        float oPathPercent = 0;

        while(true)
        {
            timer += 0.016f;
            // The final step is clamped to the path end so the loop always reaches it.
            if(timer > durationOnPath)
            {
                timer = durationOnPath;
            }

            float timePercent = closedPath ? timer / durationOnPath : Tweens.SineEaseInOut(timer / durationOnPath);
            float deltaPosition = pathTotalLength * timePercent - pathPosition;
            // Same forward-only clamp as in UpdatePositionByPath.
            if(deltaPosition < 0)
            {
                deltaPosition = 0;
            }

            if(isSpline)
            {
                float dPosition;
                pathPercent = iSlash.Math.SplinePercentWithConstantSpeed(path, pathPercent, deltaPosition, splineSegments, out dPosition);
                pathPosition += dPosition;
            }
            else
            {
                pathPercent = timePercent;
                pathPosition = pathTotalLength * pathPercent;
            }

            // Stops at the first overshoot, so the outputs keep the previous step; if the first
            // step already overshoots, they stay at the start.
            if(pathPercent > targetPercent)
            {
                break;
            }
            else
            {
                position = pathPosition;
                // The step before the accepted one is kept for the heading when the target is the
                // path end.
                oPathPercent = percent;
                percent = pathPercent;
                time = timer;
            }

            // Ends the loop once the whole duration has been replayed.
            if(timer >= durationOnPath)
            {
                break;
            }
        }

        worldPosition = isSpline ? iTween.PointOnPath(path, percent) : iSlash.Math.PointOnLine(path, pathTotalLength, percent);

        if(_rotateType == MoveableRotateType.ByDirection)
        {
            float x, y;
            // Below the end, the heading points from the accepted point toward the next sampled
            // point; at the end, it points from the previous point to the accepted one.
            if(targetPercent < 1)
            {
                Vector3 nextWorldPosition = isSpline ? iTween.PointOnPath(path, pathPercent) : iSlash.Math.PointOnLine(path, pathTotalLength, pathPercent);
                x = nextWorldPosition.x - worldPosition.x;
                y = nextWorldPosition.y - worldPosition.y;
            }
            else
            {
                Vector3 oWorldPosition = isSpline ? iTween.PointOnPath(path, oPathPercent) : iSlash.Math.PointOnLine(path, pathTotalLength, oPathPercent);
                x = worldPosition.x - oWorldPosition.x;
                y = worldPosition.y - oWorldPosition.y;
            }

            if(Mathf.Abs(x) > 0.000001f || Mathf.Abs(y) > 0.000001f)
            {
                angle = iSlash.Math.Angle2D(1, 0, x, y);
            }
        }
        else
        {
            // Other rotation types keep the current angle.
            angle = _rotationAngle;
        }
    }

    protected virtual void UpdatePositionAndRotation(Vector3 newPosition, float angle)
    {
        _position = newPosition;
        _rotationAngle = angle;
        // The angle is a rotation about z in degrees.
        _rotation = Quaternion.Euler(0, 0, _rotationAngle);
    }

    protected virtual Vector2 GetBoundaryShapeIntersectionVector(Vector2 position, float angle)
    {
        // The base object never overlaps anything; subclasses override this to supply the boundary
        // test.
        return Vector2.zero;
    }

    /******************************************************************************
     * Public Methods
     ******************************************************************************/

    public void SetLayer(int newLayer)
    {
        Utils.SetLayerRecursively(gameObject, newLayer);
    }
    
    public void SetCoreSpeedFactor(float to, float time, string onCompleteFunc = null)
    {
        // The target is clamped to 0–1, and the tween uses the game tween id. If a name is given,
        // the method of that name on gameObject is called when the tween completes.
        to = Mathf.Clamp(to, 0, 1);

        Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
        parms.IntId(iSlash.Config.tweenIdGame);
        parms.Prop("coreSpeedFactor", to);
        parms.UpdateType(Holoville.HOTween.UpdateType.Update);
        if (onCompleteFunc != null && onCompleteFunc != string.Empty)
        {
            parms.OnComplete(gameObject, onCompleteFunc);
        }
        Holoville.HOTween.HOTween.To(this, time, parms);
    }

    public void _SetInnerCoreSpeedFactor(float to, float time, string onCompleteFunc = null)
    {
        // Same as SetCoreSpeedFactor, but it tweens the inner factor field.
        to = Mathf.Clamp(to, 0, 1);

        Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
        parms.IntId(iSlash.Config.tweenIdGame);
        parms.Prop("_innerCoreSpeedFactor", to);
        parms.UpdateType(Holoville.HOTween.UpdateType.Update);
        if (onCompleteFunc != null && onCompleteFunc != string.Empty)
        {
            parms.OnComplete(gameObject, onCompleteFunc);
        }
        Holoville.HOTween.HOTween.To(this, time, parms);
    }

    public void SetMovementSpeedMultiplier(float multiplier)
    {
        // Scales from the defaults so calls do not compound: default 2 at 1.5 gives 3, and a
        // second call at 1.5 still gives 3.
        _speed = defaultSpeed * multiplier;

        // The velocity keeps the direction given by Angle2D and takes the new speed as its length.
        float angle = iSlash.Math.Angle2D(0, 0, _velocity.x, _velocity.y) * Mathf.Deg2Rad;
        _velocity.x = Mathf.Cos(angle) * _speed;
        _velocity.y = Mathf.Sin(angle) * _speed;

        _rotationSpeed = defaultRotationSpeed * multiplier;
    }

    private void SetCollider(bool enabled)
    {
        Collider collider = GetComponent<Collider>();
        if(collider != null)
        {
            collider.enabled = enabled;
        }
    }

    public virtual void Kick(Vector3 force, Vector3 torque, bool autoKick = false)
    {
        // A second kick is ignored.
        if(_isKicked)
        {
            return;
        }
        _isKicked = true;

        // Detaching first stops path and free movement before physics takes over.
        Detach();

        if(shadow != null)
        {
            shadow.SetActive(false);
        }

        SetCollider(true);
        // Disables this component, so Update no longer drives the transform.
        enabled = false;

        if(fallApartWhenKick)
        {
            GameObject baseObject = null;
            GameObject modelObject = null;
            Vector3 partForce;
            Vector3 partTorque;

            // Part 0 flies with the whole object; every other part flies alone with a random sign
            // on its x force and torque. Every part's force and torque are scaled by 0.9–1.15.
            for(int i = 0; i < parts.Length; ++ i)
            {
                modelObject = parts[i];
                partForce = force * UnityEngine.Random.Range(0.9f, 1.15f);
                partTorque = torque * UnityEngine.Random.Range(0.9f, 1.15f);

                if(i > 0)
                {
                    baseObject = modelObject;
                    float sign = Utils.PlusOrMinus();
                    partForce.x *= sign;
                    partTorque *= sign;
                }
                else
                {
                    baseObject = gameObject;
                }

                ApplyKickForce(baseObject, modelObject, partForce, partTorque);
            }
        }
        else
        {
            // Without falling apart, the whole object flies as one body with parts[0] as its
            // model.
            ApplyKickForce(gameObject, parts[0], force * UnityEngine.Random.Range(0.9f, 1.15f), torque * UnityEngine.Random.Range(0.9f, 1.15f));
        }
    }

    private void ApplyKickForce(GameObject baseObject, GameObject modelObject, Vector3 force, Vector3 torque)
    {
        // The object is unparented so its motion is independent of the formation; an existing
        // Rigidbody is reused, otherwise one is added.
        baseObject.transform.parent = null;
        Rigidbody rigidbody = baseObject.GetComponent<Rigidbody>();
        if(rigidbody == null)
        {
            rigidbody = baseObject.AddComponent<Rigidbody>();
        }
        rigidbody.AddForce(force, ForceMode.Impulse);
        rigidbody.AddTorque(torque, ForceMode.Impulse);
    
        // The added Remover is given the model part it belongs to.
        Remover remover = baseObject.AddComponent<Remover>();
        remover.model = modelObject;
    }

    public void Detach()
    {
        // Detach runs once; OnDetached fires only on the first call.
        if(_isDetached)
        {
            return;
        }
        _isDetached = true;
        _isMoving = false;

        OnDetached();
    }

    /// <summary>
    /// Hook for subclasses, called once when the object detaches.
    /// </summary>
    protected virtual void OnDetached()
    {

    }
}
