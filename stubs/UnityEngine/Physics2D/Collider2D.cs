// Stand-in for Unity's UnityEngine.Collider2D, BoxCollider2D and CircleCollider2D: world-space boxes and circles
// (from the transform position, lossyScale and offset; rotation is ignored) tested with plain arithmetic.
using System;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public bool usedByEffector;

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        internal Vector2 WorldCenter
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 p = transform.position;
                return new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y);
            }
        }

        // Stand-in only: the axis-aligned world box (half extents) of the shape.
        internal abstract Vector2 HalfExtents { get; }

        // True for a circle, whose radius is WorldRadius.
        internal virtual bool IsCircle { get { return false; } }
        internal virtual float WorldRadius { get { return 0f; } }

        internal bool IsLive { get { return !m_destroyed && isActiveAndEnabled; } }

        public Bounds bounds
        {
            get
            {
                if (!IsLive) return new Bounds();
                Vector2 h = HalfExtents;
                Vector2 c = WorldCenter;
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(h.x * 2f, h.y * 2f, 0f));
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            return IsLive && PhysicsShapes.ContainsPoint(this, point);
        }

        // Touching means the two shapes overlap or meet, both are live and their collision is not ignored.
        public bool IsTouching(Collider2D collider)
        {
            if (collider == null || !IsLive || !collider.IsLive || collider == this) return false;
            if (Physics2D.GetIgnoreCollision(this, collider)) return false;
            if (Physics2D.GetIgnoreLayerCollision(gameObject.layer, collider.gameObject.layer)) return false;
            return PhysicsShapes.Overlap(this, collider, 1e-4f);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Vector2 HalfExtents
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector2(Math.Abs(size.x * s.x) * 0.5f, Math.Abs(size.y * s.y) * 0.5f);
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override bool IsCircle { get { return true; } }

        internal override float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            }
        }

        internal override Vector2 HalfExtents { get { float r = WorldRadius; return new Vector2(r, r); } }
    }
}
