/*
 * A component that can sit on a BoundaryShape and, once kicked, flies off as a physics body. Kick
 * works only while the status is Available and switches it to Kicked, so later kicks are ignored.
 * It unparents the object, asks the boundary shape to detach it, adds a Remover, and applies
 * impulse force and torque.
 */
using UnityEngine;

public class Decal : MonoBehaviour
{
	Rigidbody rigidbody;

    [System.NonSerialized]
    public BoundaryShape boundaryShape;

    DecalStatus _status;
    public DecalStatus status { get { return _status; } }

    public virtual bool CollidesSegment(Vector2 point1, Vector2 point2)
    {
        return false;
    }

    public virtual void Kick(Vector3 force, Vector3 torque)
    {
        if (_status != DecalStatus.Available)
        {
            return;
        }

        _status = DecalStatus.Kicked;

        transform.parent = null;
        Detach();

        gameObject.AddComponent<Remover>();
        
		// A Rigidbody is added only when none is stored yet, and the same one is reused for the
		// impulses.
		if (rigidbody == null) 
		{
			rigidbody = gameObject.AddComponent<Rigidbody> ();
		}
        rigidbody.AddForce(force, ForceMode.Impulse);
        rigidbody.AddTorque(torque, ForceMode.Impulse);
    }

    public void Detach()
    {
        if (boundaryShape != null)
        {
            boundaryShape.DetachObject(this);
        }
    }
}
