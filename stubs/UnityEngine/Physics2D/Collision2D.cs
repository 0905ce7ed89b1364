// Stand-in for Unity's UnityEngine.Collision2D and ContactPoint2D: data that whoever plays the engine's part
// (a test, the host) builds and passes to the collision messages.
using System;

namespace UnityEngine
{
    public struct ContactPoint2D
    {
        public Vector2 point;
        public Vector2 normal;
        public Collider2D collider;
        public Collider2D otherCollider;

        // Stand-in only: a contact on `collider` (the other object's) against `otherCollider` (this object's).
        public ContactPoint2D(Vector2 point, Vector2 normal, Collider2D collider, Collider2D otherCollider)
        {
            this.point = point; this.normal = normal; this.collider = collider; this.otherCollider = otherCollider;
        }
    }

    public class Collision2D
    {
        // The incoming (other) collider, and this object's own collider.
        public Collider2D collider;
        public Collider2D otherCollider;
        public ContactPoint2D[] contacts;

        // Stand-in only: what the engine would fill in for the receiver of the message.
        public Collision2D(Collider2D collider, Collider2D otherCollider, params ContactPoint2D[] contacts)
        {
            this.collider = collider; this.otherCollider = otherCollider;
            this.contacts = contacts ?? new ContactPoint2D[0];
        }

        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }
}
