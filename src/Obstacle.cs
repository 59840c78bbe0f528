using UnityEngine;
using Ixtefen;
using iSlash;
using System.Collections.Generic;

/// <summary>
/// Obstacle that may get a stand and checks whether it can be kicked away.
/// </summary>
public class Obstacle : BaseObstacle {

    public enum ObstacleType : int {
        None = 0,
        Iron = 1,
        FlatIron = 2,
        Wood = 3
    }

    protected ObstacleType _type;
    public ObstacleType type { get { return _type; } }

    protected Transform stand;
    protected float _autoKickCheckRadius;

    [Header("Obstacle Settings")]
    public GameObject obstacleStandPrefab;
    public GameObject obstacleStandSmallPrefab;

    /// <summary>
    /// Speeds only override defaults when positive, so -1 keeps the current values.
    /// </summary>
    public virtual void Init(GameController controller, BoundaryShape shape, Transform parent, int formationId, Vector3[] points, Vector2 position, float angle, MoveableRotateType rotationType, PathData pathData = null, float speed = -1f, float rotationSpeed = -1f, bool unbinded = false) {
        if (speed > 0f)
            _speed = speed;

        if (rotationSpeed > 0f)
            _rotationSpeed = rotationSpeed;

        // The kick-check radius is the largest absolute x or y of the local points, a square bound
        // rather than a true radius.
        if (unbinded) {
            _autoKickCheckRadius = 0f;

            foreach (Vector3 point in points)
                _autoKickCheckRadius = Mathf.Max(Mathf.Max(Mathf.Abs(point.x), Mathf.Abs(point.y)), _autoKickCheckRadius);
        }

        // A full stand goes to unbound obstacles; a small stand only to rotating bound ones with a
        // positive rotation speed.
        if (unbinded && obstacleStandPrefab != null)
            stand = ((GameObject)Instantiate(obstacleStandPrefab)).transform;
        else if (rotationSpeed > 0f && obstacleStandSmallPrefab != null && rotationType != MoveableRotateType.DoNotRotate) {
            stand = ((GameObject)Instantiate(obstacleStandSmallPrefab)).transform;

            distanceFromShape = 0.03f;
        }

        // The stand is attached after base.Init so the array of parts it joins already exists.
        base.Init(controller, shape, parent, formationId, points, position, angle, rotationType, pathData, unbinded);

        // Add stand into parts
        if (stand != null) {
            stand.gameObject.layer = gameObject.layer;
            stand.parent = transform;
            stand.localPosition = new Vector3(0f, 0f, 0f);

            // Copy _parts into bigger one
            GameObject[] newArray = new GameObject[_parts.Length + 1];
            for (int i = 0; i < _parts.Length; i++)
                newArray[i] = _parts[i];

            // Add stand to the end of bigger array
            newArray[_parts.Length] = stand.gameObject;

            // Make stand part of parts
            _parts = newArray;
        }
    }

    public bool StandCollideWithSegment(Vector2 point1, Vector2 point2, out Vector3 collidePoint) {
        Vector2 segmentCollidePoint;

        // The stand is treated as a circle of radius 0.2 around the obstacle's position, where it
        // sits, in the same shape space as the segment.
        if (stand != null && Math.CircleCollidesSegment(new Vector2(_position.x, _position.y), 0.2f, point1, point2, out segmentCollidePoint)) {
            collidePoint = ConvertLocalPointToWorldPoint(segmentCollidePoint);
            return true;
        }

        collidePoint = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Returns false while the obstacle still touches any boundary; bound obstacles always return
    /// true.
    /// </summary>
    protected override bool CheckKickStatus(List<BoundaryShape> boundaryShapes) {
        base.CheckKickStatus(boundaryShapes);

        // Check if Obstacle is able to kick
        if (_unbinded) {
            if (_rotateType != MoveableRotateType.DoNotRotate) {
                // Because wooden and other future rotatable obstacles will be circle shaped we can use our original method

                Vector3 point = transform.position;

                foreach (BoundaryShape boundaryShape in boundaryShapes) {
                    bool collideWithBoundary = Math.CircleCollidesSegments(boundaryShape.shapePoints, new Vector2(point.x, point.y) - new Vector2(boundaryShape.transform.position.x, boundaryShape.transform.position.y), _autoKickCheckRadius);

                    if (collideWithBoundary)
                        return false;
                }
            } else {
                // Because iron and other future non-rotatable obstacles will be rectangle shaped we need this specific method

                ShapePoint[] shapePoints = _shape.shapePoints;
                int n = shapePoints.Length;

                foreach (BoundaryShape boundaryShape in boundaryShapes) {
                    Vector2 boundaryShapePosition = new Vector2(boundaryShape.transform.position.x, boundaryShape.transform.position.y);
                    Vector2 point1, point2, collidePoint;

                    for (int i = 0; i < n; i++) {
                        // Shape points are taken to world space and then relative to the boundary
                        // before testing against its edges.
                        point1 = (Vector2)ConvertLocalPointToWorldPoint(shapePoints[i].ToVector2()) - boundaryShapePosition;
                        point2 = (Vector2)ConvertLocalPointToWorldPoint(shapePoints[(i + 1) % n].ToVector2()) - boundaryShapePosition;

                        bool collideWithBoundary = Math.SegmentCollidesSegments(boundaryShape.shapePoints, point1, point2, out collidePoint);

                        if (collideWithBoundary)
                            return false;
                    }
                }
            }
        }

        return true;
    }
}
