/*
 * A star with two visual parts. The saw follows the star's rotation. The yin-yang spins at a speed
 * that ramps toward +max while moving in reverse along its path and toward −max otherwise.
 * UpdateTransform writes the position, the part rotations and an optional shadow rotation instead
 * of rotating the root.
 */
using UnityEngine;
using iSlash;

public class SawStar : Star
{
    private Transform saw;
    private Transform yingYang;

    private Transform shdTransform;

    private float yingYangRotationSpeed;
    private float yingYangRotationAngle;

    [Header("Ying Yang")]
    public float yingYangRotationAcc = 15f;
    public float yingYangRotationSpeedMax = 400f;

    protected override void Awake()
    {
        base.Awake();

        _type = StarType.Saw;

        // The prefab's _parts must hold the saw at index 0 and the yin-yang at index 1.
        saw = _parts[0].transform;
        yingYang = _parts[1].transform;
    }

    public override void Init(GameController controller, BoundaryShape shape, Transform parent, int formationId, Vector2 position, float velocityAngle, PathData pathData, bool changing, float scale)
    {
        base.Init(controller, shape, parent, formationId, position, velocityAngle, pathData, changing, scale);

        if(shadow != null)
        {
            shdTransform = shadow.transform;
        }
    }

    protected override void UpdateLogic(float delta)
    {
        base.UpdateLogic(delta);

        // While the star is stopped, spin speed and angle stay frozen.
        if(!_isMoving)
            return;

        if(directionOnPath == Direction.Reverse)
        {
            if(yingYangRotationSpeed < yingYangRotationSpeedMax)
            {
                // The acceleration is added per frame, not scaled by delta. With the defaults,
                // going from 0 to 400 takes about 27 frames.
                yingYangRotationSpeed += yingYangRotationAcc;
                if(yingYangRotationSpeed > yingYangRotationSpeedMax)
                {
                    yingYangRotationSpeed = yingYangRotationSpeedMax;
                }
            }
        }
        else
        {
            if(yingYangRotationSpeed > -yingYangRotationSpeedMax)
            {
                yingYangRotationSpeed -= yingYangRotationAcc;
                if(yingYangRotationSpeed < -yingYangRotationSpeedMax)
                {
                    yingYangRotationSpeed = -yingYangRotationSpeedMax;
                }
            }
        }

        // The angle accumulates in degrees without wrapping.
        yingYangRotationAngle += yingYangRotationSpeed * delta;
    }

    protected override void UpdateTransform(float delta)
    {
        // Only the saw part and the shadow are rotated; the root keeps its rotation.
        transform.localPosition = _position;
        saw.localRotation = _rotation;
        yingYang.localRotation = Quaternion.Euler(0f, 0f, yingYangRotationAngle);

        if(shdTransform != null)
        {
            shdTransform.localRotation = _rotation;
        }
    }
}
