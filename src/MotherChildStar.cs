/*
 * A child star that a mother star can recall. GoBack moves it from Normal to WaitingForGoingBack.
 * After the delay it becomes GoingBack, detaches, and flies toward the mother with rising speed
 * while a blur fades in and a trail emits. The mother watches this status and removes the child
 * once it is close. MotherDestroyed and MotherDetached clear the link: a child already returning
 * is destroyed, and one still waiting goes back to Normal.
 */
using UnityEngine;

public class MotherChildStar : Star
{
    public enum MotherChildStarStatus
    {
        Normal,
        WaitingForGoingBack,
        GoingBack
    }

    [Header("Linked Objects")]
    public GameObject blur;
    public PigeonCoopToolkit.Effects.Trails.SmoothTrail trail;

    private float goBackSpeed = 40f;

    private MotherChildStarStatus _status;
    public MotherChildStarStatus status
    {
        get { return _status; }
    }

    [System.NonSerialized]
    public MotherStar mother;

    private Material blurMaterial;
    private float blurAlpha;

    private float goBackDelay;

    protected override void Awake()
    {
        base.Awake();

        _type = StarType.MotherChild;

        blurMaterial = blur.GetComponent<Renderer>().material;
    }
    
    protected override void UpdateLogic(float delta)
    {
        // While returning, the star's own movement in base.UpdateLogic is skipped. If the mother
        // is gone, control falls to the normal branch instead.
        if(_status == MotherChildStarStatus.GoingBack && mother != null)
        {
            // Find next position
            Vector3 p1 = this.transform.position;
            Vector3 p2 = mother.transform.position;
            float distance = Vector3.Distance(p1, p2);
            // Speed grows by 40 units per second every second, so the flight accelerates.
            _speed += goBackSpeed * delta;
            float frameDistance = _speed * delta;

            if(distance > frameDistance)
            {
                // t is ratio
                float t = frameDistance / distance;

                _position = new Vector3(
                    p1.x + (p2.x - p1.x) * t,
                    p1.y + (p2.y - p1.y) * t,
                    p1.z + (p2.z - p1.z) * t
                    );

                Vector3 dir = p2 - p1;
                // The rotation is the direction's 2D angle from the x axis, offset by 180 degrees.
                _rotation = Quaternion.Euler(0f, 0f, iSlash.Math.Angle2D(1f, 0f, dir.x, dir.y) - 180f);
                if(blurAlpha < 1f)
                {
                    // At 5 per second the blur reaches full alpha after about 0.2 seconds, then
                    // stays clamped at 1.
                    blurAlpha += 5f * delta;
                    if (blurAlpha > 1f)
                        blurAlpha = 1f;
                    blurMaterial.color = new Color(1, 1, 1, blurAlpha);
                }
            }
            else
            {
                // Within one frame's step the star snaps onto the mother, which is inside the
                // radius check the mother uses to take it back.
                _position = p2;
            }
        }
        else
        {
            base.UpdateLogic(delta);

            // The countdown only advances while this component is active and enabled.
            if(isActiveAndEnabled && _status == MotherChildStarStatus.WaitingForGoingBack)
            {
                goBackDelay -= delta;
                if(goBackDelay < 0f)
                {
                    // Start going back
                    _status = MotherChildStarStatus.GoingBack;
                    blur.SetActive(true);
                    blurMaterial.color = new Color(1, 1, 1, 0);
                    trail.Emit = true;
                    Detach();
                }
            }
        }
    }

    public void GoBack(float delay)
    {
        // Repeated calls are ignored, so the first delay given stands.
        if(_status == MotherChildStarStatus.WaitingForGoingBack || _status == MotherChildStarStatus.GoingBack)
            return;

        _status = MotherChildStarStatus.WaitingForGoingBack;
        goBackDelay = delay;
    }

    public void MotherDestroyed()
    {
        DetachFromMother();
    }

    public void MotherDetached()
    {
        DetachFromMother();
    }

    private void DetachFromMother()
    {
        mother = null;
        // A returning child is destroyed once its target is gone; a pending return is cancelled.
        if(_status == MotherChildStarStatus.GoingBack)
        {
            Destroy();
        }
        else if(_status == MotherChildStarStatus.WaitingForGoingBack)
        {
            _status = MotherChildStarStatus.Normal;
        }
    }

    protected override void PrepareForDestroy(bool triggeredByGame)
    {
        // Only game-triggered destruction tells the mother. Clearing the reference afterwards
        // keeps DetachFromMother from acting on a stale mother.
        if(triggeredByGame)
        {
            if(mother != null)
            {
                mother.ChildDestroyed(this);
            }
            mother = null;
        }
        base.PrepareForDestroy(triggeredByGame);
    }
}
