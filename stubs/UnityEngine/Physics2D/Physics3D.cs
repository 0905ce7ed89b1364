// Stand-in for Unity's 3D physics types that the code names (Rigidbody, Collider, BoxCollider, Collision): data holders.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
    }

    public class Collision
    {
        public Collider collider;

        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
    }
}
