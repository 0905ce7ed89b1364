/*
 * Moves a swimming enemy in one of two modes: with isRandomMove off it patrols horizontally with Y
 * frozen, and with it on it travels along moveAngle and reflects off obstacles. Collisions are
 * filtered in CheckHitObject, each collider at most once per frame, and collected for LateUpdate,
 * which averages their normals and reflects the direction once per frame. An optional box collider
 * bounds the random movement, checked at each movement update. Whenever a reflection reverses the
 * horizontal sign, velocity is cleared and the eel flips so its facing matches its travel.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyEel : EnemyFlying
{
    public bool isRandomMove = true;
    public float moveAngle;
    private Vector2 moveDirection;
    public BoxCollider2D bindMovemetRange;
    /// <summary>
    /// Set in Start only when the bounding collider exists and is enabled; its bounds are copied
    /// once, so later changes to that collider are not seen.
    /// </summary>
    private bool hasMoveRange;

    private List<Collision2D> _collisions = new List<Collision2D>();
    /// <summary>
    /// Colliders already handled in the frame numbered _lastCollisionFrame.
    /// </summary>
    private List<Collider2D> _prevColliders = new List<Collider2D>();

    private Bounds movementRange;
    int _lastCollisionFrame;

    protected override void Start()
    {
        base.Start();

        if (!isRandomMove)
        {
            rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionY;
        }
        else
        {
            // Random movers also reflect off Building layer colliders.
            unattackableLayer |= 1 << LayerMask.NameToLayer("Building");

            float angleInRad = moveAngle * Mathf.Deg2Rad;
            // Converts the angle into a unit vector, e.g. 30 degrees gives (0.866, 0.5).
            moveDirection = Vector2.right * Mathf.Cos(angleInRad) + Vector2.up * Mathf.Sin(angleInRad);

            // If the chosen direction points against the facing, the eel flips once at start.
            if (moveDirection.x * (int)direction < 0)
                Flip();
        }

        if (bindMovemetRange != null && bindMovemetRange.enabled)
        {
            hasMoveRange = true;
            movementRange = bindMovemetRange.bounds;
        }
    }

    protected override void UpdateEnemyMovement()
    {
        if (hasMoveRange && isRandomMove)
            CheckMovementBound();

        if (!isMovementOverride)
        {
            Vector2 velocity = rigidBody2D.velocity;
            if (!isStopMovement)
            {
                // Random movers take a full velocity along moveDirection; patrollers set only x
                // and keep whatever y they have.
                if (isRandomMove)
                    velocity = speedH * moveDirection;
                else
                    velocity.x = speedH * (int)direction;
            }
            else if (!isSlidable) // prevent head spin as velocity is not 0
            {
                velocity.x = 0;
            }
            rigidBody2D.velocity = velocity;
        }
        CheckMovementinWindfield();
    }

    public override void ResumeMovement()
    {
        base.ResumeMovement();

        if (isRandomMove)
        {
            // Clears FreezePositionX, also while the flier still tweens back and the base has not run.
            rigidBody2D.constraints &= ~RigidbodyConstraints2D.FreezePositionX;
        }
    }

    protected override void CheckHitObject(Collision2D collision)
    {
        // The collider list resets on a new frame, so a collider that reports several collisions
        // in one frame is handled once.
        if (_lastCollisionFrame != Time.frameCount)
        {
            _prevColliders.Clear();
        }
        _lastCollisionFrame = Time.frameCount;

        if (_prevColliders.Contains(collision.collider))
            return;
        _prevColliders.Add(collision.collider);

        if (!isRandomMove)
        {
            base.CheckHitObject(collision);
            return;
        }
        
        // Converts the layer index into a mask bit to test against unattackableLayer.
        int collisionLayer = 1 << collision.gameObject.layer;
        // Right now whatever can hit is also unattackable
        if ((collisionLayer & unattackableLayer) != 0)
        {
            _collisions.Add(collision);
        }
    }

    private void LateUpdate()
    {
        int numCollisions = _collisions.Count;
        if (numCollisions > 0)
        {
            // Only the first contact of each collision is used; a single normal is used as is,
            // several are summed and normalized.
            Vector2 totalNormal = _collisions[0].contacts[0].normal;

            if (numCollisions > 1)
            {

                for (int i = 1; i < numCollisions; i++)
                {
                    totalNormal += _collisions[i].contacts[0].normal;
                }
                totalNormal.Normalize();
            }

            // Reflects, then flips if needed, once per frame however many obstacles were hit.
            UpdateMoveDirection(totalNormal);
            HitUnAttackableObject();

            _collisions.Clear();
        }
    }

    protected override void HitUnAttackableObject()
    {
        if (isRandomMove)
        {
            if (moveDirection.x * (int)direction < 0)
            {
                justChangedDirection = false;
                rigidBody2D.velocity = Vector2.zero;
                Flip();
            }
        }
        else
        {
            base.HitUnAttackableObject();
        }
    }

    /// <summary>
    /// Reflects moveDirection about the normal: d - 2(d·n)n. For example (0.866, 0.5) against a
    /// ceiling normal (0, -1) becomes (0.866, -0.5).
    /// </summary>
    private void UpdateMoveDirection(Vector2 _normal)
    {
        // Hypothetically speaking, the reality of fishes is that they don't even care about physically realistic stuff
        moveDirection = moveDirection - 2f * Vector2.Dot(moveDirection, _normal) * _normal;
        // Vector2.Angle is unsigned, so the stored angle is 0 to 180 and loses the sign of y: the
        // example above gives 30.
        moveAngle = Vector2.Angle(Vector2.right, moveDirection);
    }

    /// <summary>
    /// Reflects the direction back inside movementRange when the eel is outside it; only one side
    /// is tested per call, x before y.
    /// </summary>
    private void CheckMovementBound()
    {
        Vector3 pos = transform.position;
        Vector2 boundNormal = Vector2.zero;
        if (pos.x > movementRange.max.x)
        {
            boundNormal = Vector2.left;
        }
        else if (pos.x < movementRange.min.x)
        {
            boundNormal = Vector2.right;
        }
        else if (pos.y > movementRange.max.y)
        {
            boundNormal = Vector2.down;
        }
        else if (pos.y < movementRange.min.y)
        {
            boundNormal = Vector2.up;
        }

        // Only reflects while still heading outward, so an eel already turning back is not
        // reflected again.
        if (boundNormal != Vector2.zero && Vector2.Dot(moveDirection, boundNormal) < 0f)
        {
            UpdateMoveDirection(boundNormal);
            if (moveDirection.x * (int)direction < 0)
            {
                justChangedDirection = false;
                rigidBody2D.velocity = Vector2.zero;
                Flip();
            }
        }
    }
}
