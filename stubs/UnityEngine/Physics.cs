// Stand-in for the Unity engine's physics components: Rigidbody, ForceMode, Collider, BoxCollider,
// MeshCollider and BoxCollider2D. Plain: no physics runs, so nothing falls, collides or turns by
// itself. The components keep the values given; an impulse changes a non-kinematic body's velocity
// by force / mass (mass 1), and torque is not kept (no rotation is simulated).
namespace UnityEngine
{
    public enum ForceMode
    {
        Impulse = 1,
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!isKinematic) velocity += force;
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
        }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
    }

    public class BoxCollider2D : Behaviour
    {
        public Vector2 size = Vector2.one;
    }
}
