// Stand-in for Unity's UnityEngine.Rigidbody2D and its enums: a data holder; no physics simulation.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }

    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public bool isKinematic;
        public float gravityScale = 1f;
        public RigidbodyConstraints2D constraints = RigidbodyConstraints2D.None;
        public bool simulated = true;
        public float mass = 1f;
        public CollisionDetectionMode2D collisionDetectionMode = CollisionDetectionMode2D.Discrete;

        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; }
            set
            {
                if (value) constraints |= RigidbodyConstraints2D.FreezeRotation;
                else constraints &= ~RigidbodyConstraints2D.FreezeRotation;
            }
        }

        // A force changes the velocity as one fixed step of it would. Nothing moves the body.
        public void AddForce(Vector2 force)
        {
            if (isKinematic || mass <= 0f) return;
            velocity += force / mass * Time.fixedDeltaTime;
        }

        // Nothing simulates the body, so it sleeps exactly when it is at rest.
        public bool IsSleeping() { return velocity == Vector2.zero && angularVelocity == 0f; }

        public void WakeUp() { }
    }
}
