/*
 * Moves an enemy along floors, walls and ceilings, turning it 90 degrees at each inner corner (a
 * wall or step ahead) and outer edge (the ground runs out). Start reads the initial facing from
 * the root's rotation and mirroring, and UpdateDirectionVectors turns that facing into a forward
 * vector, a ground vector and a push toward the surface. GroundCheck raycasts toward the ground on
 * each call and hands edges to OnDetectCliff, while foot and body collisions report corners ahead.
 * ChangeDirection moves the body and starts the StartRotate coroutine, which swings it around a
 * pivot that follows the ground and then snaps it onto the new surface. The isRotating and
 * justRotate flags keep ground checks and collision handlers quiet until that coroutine finishes,
 * and EnemyDrop resets everything to an upright falling state.
 */
using System;
using System.Collections;
using UnityEngine;

public class EnemyCrawl : EnemyGround, IViewField
{
    /// <summary>
    /// Turning speed in degrees per second, used by RotateTowardsTargetAngle.
    /// </summary>
    public float rotateSpeed = 10;
    /// <summary>
    /// Side of the body the current surface is on; DOWN means an ordinary floor where rigidbody
    /// gravity is used.
    /// </summary>
    protected Directions groundDirection = Directions.DOWN;

    /// <summary>
    /// True while StartRotate is turning the body; movement, ground checks and collision handlers
    /// do nothing while it is set.
    /// </summary>
    protected bool isRotating;
    /// <summary>
    /// Set for the whole of StartRotate, including its frame of waiting, and cleared only after the
    /// snap; GroundCheck stays off until then.
    /// </summary>
    protected bool justRotate;
    protected Directions faceDirection;
    protected Vector3 rotatePivot;
    protected Vector2 forwardDirection = Vector2.right;
    protected Vector2 currentSpeed;
    /// <summary>
    /// Facing angle in degrees, kept a multiple of 90 in the range 0 to 359 by Start, Flip and
    /// ChangeDirection.
    /// </summary>
    protected float _targetAngle;
    /// <summary>
    /// Body height, set in Start; used as the length of the ground and edge raycasts.
    /// </summary>
    protected float minGapSize = -1;
    /// <summary>
    /// Constant force applied each movement update while the ground is not DOWN, standing in for
    /// gravity toward the surface.
    /// </summary>
    protected Vector2 localGravity;
    /// <summary>
    /// Set when the ground is an effector collider and groundDirection is UP; while set,
    /// localGravity is not applied and grounded stays false after a rotation.
    /// </summary>
    protected bool isPlatform;
    /// <summary>
    /// Transform of the current ground; ChangeDirection requires it, and StartRotate measures its
    /// pivot relative to it.
    /// </summary>
    protected Transform _groundTransform;

    protected Coroutine _rotateCoroutine;

    protected override void Start()
    {
        base.Start();

        // If the enemy is "attacking" from one side,
        // then it cannot immediately get hit by another object from the same side
        offensiveKnockbackMask = 1 << Layers.Player;

        // Body collisions with these layers are treated as obstacles that make the enemy turn.
        unattackableLayer = 1 << Layers.Ground | 1 << Layers.Environment | 1 << Layers.Platform | 1 << Layers.Building;

        // Starting velocity is horizontal, signed by the walking direction; UpdateDirectionVectors
        // below replaces it.
        currentSpeed = new Vector3(speedH * (int)direction, 0);

        rotatePivot = transform.position;
        // Find out initial angle
        Transform root = destructible.rootTransform;
        // Rounding removes float noise, so a rotation of 89.9999 counts as 90.
        int angle = Mathf.RoundToInt(root.rotation.eulerAngles.z);
        // A mirrored root faces the opposite way, so 180 is added and wrapped; for example a z
        // rotation of 270 with negative x scale gives 90.
        if (root.lossyScale.x < 0)
        {
            angle += 180;
            while (angle >= 360)
                angle -= 360;
        }

        _targetAngle = angle;

        // Only multiples of 90 map to a direction; any other angle gives NONE and only a warning
        // is logged.
        faceDirection = DirectionUtil.GetDirection(angle);
        if (faceDirection == Directions.NONE)
            Debug.LogWarning(gameObject.name + " angle must be multiple of 90, current: " + _targetAngle);

        UpdateDirectionVectors();

        if (groundCheck.footCollisionInfos.Length > 1)
            Debug.LogWarning(this + " should only have one foot collider");

        // Body height in world units, e.g. bounds from y 1.2 to 2.0 give 0.8.
        minGapSize = bodyCollider.bounds.max.y - bodyCollider.bounds.min.y;
        // Foot contacts from here on are routed to OnFootCollision, which detects walls ahead.
        groundCheck.FootCollisionEvent += OnFootCollision;
    }

    /// <summary>
    /// Derives forward velocity, ground side, gravity mode and localGravity from faceDirection,
    /// _targetAngle and direction; it must run again after any of these change.
    /// </summary>
    private void UpdateDirectionVectors()
    {
        forwardDirection = DirectionUtil.GetUnitVector(faceDirection);
        currentSpeed = forwardDirection * speedH;

        if (faceDirection == Directions.LEFT || faceDirection == Directions.RIGHT)
        {
            // Facing the same way as walking means standing on a floor, so normal rigidbody
            // gravity is used and no extra force is needed.
            if ((int)faceDirection == (int)direction)
            {
                rigidBody2D.gravityScale = 1;
                groundDirection = Directions.DOWN;
                _groundVector = Vector2.down;
                localGravity = Vector2.zero;
            }
            else
            {
                // On any other surface rigidbody gravity is switched off and localGravity pulls
                // toward the surface instead.
                rigidBody2D.gravityScale = 0;
                {
                    // The ground lies 90 degrees from the facing angle, on the side set by the
                    // walking direction: for example _targetAngle 180 walking RIGHT gives 90.
                    int renderingAngle = (int)_targetAngle + (direction == Directions.LEFT ? 90 : -90);
                    while (renderingAngle < 0)
                        renderingAngle += 360;
                    while (renderingAngle > 360)
                        renderingAngle -= 360;
                    groundDirection = DirectionUtil.GetDirection(renderingAngle);
                }
                _groundVector = DirectionUtil.GetUnitVector(groundDirection);
                // The pull is scaled by the absolute speed, so a faster crawler is pressed harder
                // into the surface.
                localGravity = _groundVector * Physics2D.gravity.magnitude * Mathf.Abs(speedH);
            }
        }
        else
        {
            rigidBody2D.gravityScale = 0;
            int renderingAngle = (int)_targetAngle + (direction == Directions.LEFT ? 90 : -90);
            while (renderingAngle < 0)
                renderingAngle += 360;
            while (renderingAngle > 360)
                renderingAngle -= 360;
            groundDirection = DirectionUtil.GetDirection(renderingAngle);
            _groundVector = DirectionUtil.GetUnitVector(groundDirection);
            localGravity = _groundVector * Physics2D.gravity.magnitude * Mathf.Abs(speedH);
        }

        // The ground checker must know the new ground vector before the next probe.
        groundCheck.SetDirectionAndGroundVector(direction, _groundVector);
        if (isPlatform && groundDirection != Directions.UP)
            isPlatform = false;
    }

    /// <summary>
    /// Runs the movement only when no other behaviour has taken over and no rotation is in
    /// progress.
    /// </summary>
    protected override void UpdateEnemyMovement()
    {
        if (!isMovementOverride && !isRotating)
        {
            // Velocity is set only while grounded, so a crawler that has lost contact keeps its
            // current velocity.
            if (!isStopMovement && grounded)
                rigidBody2D.velocity = currentSpeed;

            // Floors use rigidbody gravity, and effector platforms get no extra pull.
            if (groundDirection != Directions.DOWN && !isPlatform)
                rigidBody2D.AddForce(localGravity);
        }
    }

    /// <summary>
    /// Treats a new contact by the front foot, lying ahead of the body, as a wall and turns onto it
    /// as an inner corner.
    /// </summary>
    protected void OnFootCollision(ContactPoint2D contactPt)
    {
        if (isRotating)
            return;

        FootCollisionInfo footInfo = groundCheck.GetFrontFootInfo();
        Collider2D col = footInfo.collider;
        // Only contacts made by the front foot count; the rear foot would report the ground
        // already behind.
        if (col != contactPt.otherCollider)
            return;

        // Contacts outside the 45 degree cone ahead are ordinary ground contacts and are ignored.
        if (!IsPointInFront(contactPt.point, 45))
            return;

        Vector2 cornerPoint;
        // The corner takes the coordinate along the direction of travel from the new contact and
        // the coordinate across it from the last ground contact; for example, on a floor a wall
        // contact at x 5 with the last ground at y 1 gives (5, 1).
        if (groundDirection == Directions.DOWN || groundDirection == Directions.UP)
            cornerPoint = new Vector2(contactPt.point.x, footInfo.lastContactPt.y);
        else
            cornerPoint = new Vector2(footInfo.lastContactPt.x, contactPt.point.y);

        ChangeDirection(cornerPoint, true);
    }

    /// <summary>
    /// Only the first contact is read, and only hits on the body collider within the -45 to 90
    /// degree range ahead are handled.
    /// </summary>
    protected override void CheckHitObject(Collision2D collision)
    {
        ContactPoint2D contact = collision.contacts[0];
        Vector2 collisionPoint = contact.point;
        if (isRotating)
            return;

        if (contact.otherCollider != bodyCollider)
            return;

        if (!IsPointInDegreeRange(collisionPoint, -45, 90))
            return;

        var collisionLayer = contact.collider.gameObject.layer;
        if (Layers.IsMatch(collisionLayer, offensiveKnockbackMask))
        {
            HitAttackableObject();
        }
        else if (Layers.IsMatch(collisionLayer, unattackableLayer))
        {
            // If crawling on top of a box, only change direction if the box is static
            if (faceDirection == Directions.UP)
            {
                var otherRB = collision.gameObject.GetComponent<Rigidbody2D>();
                if (otherRB != null)
                {
                    // A box that falls under gravity or is moved by physics may slide away, so the
                    // crawler does not climb onto its side.
                    if (otherRB.gravityScale != 0 || !otherRB.isKinematic)
                        return;
                }
            }
            HitUnAttackableObject();
        }
    }

    /// <summary>
    /// Probes for ground under the feet each call and decides between walking on, landing, dropping
    /// and wrapping around an edge.
    /// </summary>
    protected override void GroundCheck()
    {
        // While rotating, just after a rotation, or just after changing direction, the feet are
        // between surfaces and a probe would give a false cliff.
        if (isRotating || justRotate || justChangedDirection)
            return;

        groundCheck.SetDirectionAndGroundVector(direction, _groundVector);
        groundCheck.UpdateGroundCheck();

        FootCollisionInfo info = groundCheck.footCollisionInfos[0];
        // A negative count means the foot has no recorded contact, so the enemy counts as
        // airborne.
        if (info.fixedUpdatesSinceLastCollision < 0)
        {
            grounded = false;
            return;
        }

        Collider2D groundCol = info.lastContactCollider;
        Vector2 footCenter = info.collider.bounds.center;

        RaycastHit2D[] edgeHits = DamageManager.Instance.raycastHits;
        // The probe is one body height long from the foot centre toward the ground; nothing within
        // that distance means the ground has ended.
        int numHits = Physics2D.RaycastNonAlloc(footCenter, _groundVector, edgeHits, minGapSize, whatIsGround);

        bool hasNormalGround = numHits > 0;
        Collider2D rayHit = hasNormalGround ? edgeHits[0].collider : null;

        if (!grounded)
        {
            // When airborne, any ground under the probe makes the enemy land, and the ray hit
            // becomes the ground collider.
            if (rayHit != null)
            {
                groundCol = rayHit;
                hasNormalGround = true;
                grounded = true;
                Land();
            }
        }
        else
        {
            if (hasNormalGround)
            {
                // When grounded but the foot has no collider on record, the ray hit stands in;
                // without either, the ground is treated as ended.
                if (groundCol == null)
                {
                    if (rayHit != null)
                        groundCol = rayHit;
                    else
                        hasNormalGround = false;
                }
            }
        }

        _groundTransform = groundCol != null ? groundCol.transform : null;

        // Set parent before setting velocity to 0, since setting parent affect velocity
        Transform groundParent = null;
        // Becoming a child of the ground makes the enemy ride moving ground; BuildingPlatform
        // colliders and crystals whose interaction is complete are not used as parents.
        if (grounded)
        {
            if (groundCol != null)
            {
                if (groundCol.gameObject.layer != Layers.BuildingPlatform)
                {
                    var interactiveEnergyCrystal = groundCol.GetComponent<InteractiveEnergyCrystal>();
                    if (interactiveEnergyCrystal != null && interactiveEnergyCrystal.isInteractionComplete)
                    {
                        //leave groundParent be
                    }
                    else
                        groundParent = groundCol.transform;
                }
            }
        }

        SetGroundParent(groundParent);

        if (hasNormalGround)
        {
            // The ground tangent is the contact normal turned 90 degrees toward the walking
            // direction: clockwise when walking RIGHT, counter-clockwise when walking LEFT.
            _groundTangent = Quaternion.Euler(0, 0, direction == Directions.RIGHT ? -90 : 90) * info.lastContactNormal;
            Debug.DrawLine(info.lastContactPt, info.lastContactPt + info.lastContactNormal, Color.white);
            Debug.DrawLine(info.lastContactPt, info.lastContactPt + _groundTangent, Color.green);

            isOnDiagonalPlatform = groundCheck.isOnDiagonalPlatform;
            // On a diagonal platform whose tangent rises, gravity is switched off so the enemy
            // does not slide back down the slope.
            if (isOnDiagonalPlatform && _groundTangent.y > 0)    // hack
                rigidBody2D.gravityScale = 0;
            else if (groundDirection == Directions.DOWN)
                rigidBody2D.gravityScale = 1;

            isPlatform = groundCol.usedByEffector && groundDirection == Directions.UP;
        }
        else
        {
            if (grounded)
            {
                // No ground under the probe while grounded: without a known ground collider the
                // enemy falls, otherwise the edge of that collider is where it turns.
                if (!hasNormalGround)
                {
                    if (groundCol == null)
                    {
                        EnemyDrop();
                    }
                    else
                    {
                        float groundColliderSize = info.collider.bounds.extents.x;
                        // The pivot is pushed from the foot centre toward the ground by half the
                        // foot width.
                        Vector2 pivot = footCenter + _groundVector * groundColliderSize;
                        OnDetectCliff(groundCol, pivot); // note: this sets _groundVector
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cancels any rotation and returns the enemy to an upright, non-kinematic body that falls
    /// under normal gravity, facing its walking direction.
    /// </summary>
    protected virtual void EnemyDrop()
    {
        if (_rotateCoroutine != null)
            StopCoroutine(_rotateCoroutine);

        isRotating = false;
        justRotate = false;
        grounded = false;

        StopMovement();

        // Local rotation is cleared and the ground parent removed before gravity is restored, so
        // the fall starts from an upright, unparented pose.
        transform.localEulerAngles = Vector3.zero;
        SetGroundParent(null);

        if (direction == Directions.RIGHT)
        {
            faceDirection = Directions.RIGHT;
            currentSpeed = new Vector3(speedH, 0);
        }
        else
        {
            faceDirection = Directions.LEFT;
            currentSpeed = new Vector3(-speedH, 0);
        }

        rigidBody2D.gravityScale = 1;
        rigidBody2D.isKinematic = false;

        _groundVector = Vector3.down;
        // The angle is taken from the new horizontal facing so that UpdateDirectionVectors sees a
        // floor and picks gravity scale 1.
        _targetAngle = DirectionUtil.GetAngle(faceDirection);

        UpdateDirectionVectors();
    }

    /// <summary>
    /// Handles the ground running out: picks the corner of the ground's bounds the enemy is heading
    /// for and, when nothing lies beyond it, wraps around it as an outer edge.
    /// </summary>
    protected void OnDetectCliff(Collider2D cliffCollider, Vector3 bottomFootPos)
    {
        Vector2 cornerPoint = Vector2.zero;
        // The corner depends on both facing and walking direction; for example facing RIGHT while
        // walking RIGHT uses bounds.max, the top right corner of a floor.
        switch (faceDirection)
        {
            case Directions.RIGHT:
                cornerPoint += direction == Directions.RIGHT ? (Vector2)cliffCollider.bounds.max : new Vector2(cliffCollider.bounds.max.x, cliffCollider.bounds.min.y);
                break;
            case Directions.UP:
                cornerPoint += direction == Directions.RIGHT ? new Vector2(cliffCollider.bounds.min.x, cliffCollider.bounds.max.y) : (Vector2)cliffCollider.bounds.max;
                break;
            case Directions.LEFT:
                cornerPoint += direction == Directions.RIGHT ? (Vector2)cliffCollider.bounds.min : new Vector2(cliffCollider.bounds.min.x, cliffCollider.bounds.max.y);
                break;
            case Directions.DOWN:
                cornerPoint += direction == Directions.RIGHT ? new Vector2(cliffCollider.bounds.max.x, cliffCollider.bounds.min.y) : (Vector2)cliffCollider.bounds.min;
                break;
        }

        Vector2 thisPos = transform.position;
        // The corner must lie within 90 degrees of the ground vector from the enemy; if not, the
        // enemy turns back while grounded or falls when airborne.
        var isCornerInFront = IsFacingSameDirection(cornerPoint - thisPos, _groundVector, 90);
        if (!isCornerInFront)
        {
            if (!grounded)
                EnemyDrop();
            else
                Flip();
            return;
        }

        RaycastHit2D[] hits = DamageManager.Instance.raycastHits;
        // Casts along the direction of travel from a point half a body height off the surface,
        // checking whether another surface continues past the corner.
        int numHits = Physics2D.RaycastNonAlloc(
            cornerPoint - _groundVector * minGapSize * 0.5f,
            forwardDirection,
            hits,
            minGapSize,
            whatIsGround
        );

        // With nothing blocking, the enemy wraps around the edge, unless there is no ground
        // transform or the ground is on the BuildingIgnore layer, in which case it falls.
        if (numHits == 0)
        {
            if (_groundTransform == null || _groundTransform.gameObject.layer == Layers.BuildingIgnore)
            {
                EnemyDrop();
            }
            else
            {
                ChangeDirection(cornerPoint, false);

                // Sets isPlatform when the cliff collider is an effector and the new ground side
                // is UP.
                isPlatform = cliffCollider.usedByEffector && groundDirection == Directions.UP;
            }
        }
    }

    protected override void OnGroundParentDestroyed()
    {
        // There's a Unity ghost bug that causes this function to be called on objects that have been already been destroyed
        if (this == null)
            return;

        base.OnGroundParentDestroyed();
        // With the ground gone there is nothing to crawl on, so the enemy falls.
        EnemyDrop();
    }

    /// <summary>
    /// Turns the crawler around on its current surface, adding 180 to the angle and wrapping it:
    /// for example 270 becomes 90.
    /// </summary>
    protected override void Flip()
    {
        if (justChangedDirection)
            return;

        base.Flip();

        float newAngle = _targetAngle + 180;
        while (newAngle >= 360)
            newAngle -= 360;

        _targetAngle = newAngle;
        faceDirection = DirectionUtil.Flip(faceDirection);

        UpdateDirectionVectors();
    }

    /// <summary>
    /// cornerPoint is the corner at which there is no more ground
    /// </summary>
    /// <param name="cornerPoint"></param>
    /// <param name="isCorner"></param>
    protected virtual void ChangeDirection(Vector2 cornerPoint, bool isCorner)
    {
        // StartRotate measures its pivot relative to the ground transform, so a turn cannot start
        // without one.
        if (_groundTransform == null)
        {
            Debug.LogWarning(name + " Can't change direction if not grounded");
            return;
        }

        Transform _transform = transform;
        // The transform position can differ from the collider centre; this offset keeps the
        // collider, not the pivot, placed against the corner.
        Vector2 boxCenterOffset = (Vector2)(_transform.position - bodyCollider.bounds.center);

        Vector2 newPos = cornerPoint + boxCenterOffset;

        float boxRadius = bodyCollider.bounds.extents.x;
        if (isCorner)
        {
            // At an inner corner the body steps back from the wall and up off the floor by one
            // half-width, and the pivot sits one half-width back and one half-width inside the
            // ground.
            newPos += -forwardDirection * boxRadius
                      - _groundVector * boxRadius;
            rotatePivot = cornerPoint - boxRadius * (forwardDirection + _groundVector);
        }
        else
        {
            // At an outer edge the body is lifted off the surface by one half-width and turns
            // about the edge itself.
            newPos -= _groundVector * boxRadius;
            rotatePivot = cornerPoint;
        }
        _transform.position = newPos;

        int newRotation = (int)DirectionUtil.GetAngle(faceDirection);
        // Walking RIGHT over an outer edge, or walking LEFT into an inner corner, turns by -90;
        // the other two cases turn by +90. For example facing 0 walking RIGHT at an edge gives
        // 270.
        if (direction == Directions.RIGHT && !isCorner ||
            direction == Directions.LEFT && isCorner)
        {
            newRotation -= 90;
            if (newRotation < 0)
                newRotation += 360;
        }
        else
        {
            newRotation += 90;
            if (newRotation >= 360)
                newRotation -= 360;
        }
        faceDirection = DirectionUtil.GetDirection(newRotation);

        // Velocity is zeroed so the body does not drift off the pivot while it turns.
        currentSpeed = Vector2.zero;
        rigidBody2D.velocity = Vector2.zero;
        _targetAngle = newRotation;
        _rotateCoroutine = StartCoroutine(StartRotate(cornerPoint, isCorner));
    }

    /// <summary>
    /// Turns partToRotate one step around pivot, along the shorter way toward targetAngle; callers
    /// repeat it each frame until the angle is reached.
    /// </summary>
    protected void RotateTowardsTargetAngle(Transform partToRotate, Vector3 pivot, float targetAngle)
    {
        float currentAngle = partToRotate.rotation.eulerAngles.z;
        if (currentAngle != targetAngle)
        {
            // Adjust speed
            float angleDiff = targetAngle - currentAngle;
            // Wraps the difference into -180 to 180, e.g. from 350 to 10 gives -340, then 20, so
            // the turn goes 20 degrees the positive way.
            if (angleDiff > 180)
                angleDiff -= 360;
            if (angleDiff < -180)
                angleDiff += 360;

            // Determine which direction to rotate based on the shorter path
            float dir = Mathf.Sign(angleDiff);

            // Apply rotation
            float rotationAmount = dir * rotateSpeed * Time.deltaTime;

            // The last step is cut to the remaining difference so the turn does not overshoot.
            if (Mathf.Abs(rotationAmount) > Mathf.Abs(angleDiff))
            {
                rotationAmount = angleDiff;
            }

            // Rotating around the pivot moves the position as well as the angle.
            partToRotate.RotateAround(pivot, Vector3.forward, rotationAmount);
        }
    }

    /// <summary>
    /// Turns the body over several frames around a pivot that moves with the ground, then snaps it
    /// onto the new surface and restores physics.
    /// </summary>
    private IEnumerator StartRotate(Vector2 cornerPoint, bool isCorner)
    {
        // Kinematic so physics does not push the body while the transform rotates it.
        rigidBody2D.isKinematic = true;
        isRotating = true;
        justRotate = true;
        rigidBody2D.velocity = Vector2.zero;

        // Pivot and corner are stored relative to the ground so they follow moving ground during
        // the turn.
        Vector3 groundPivotOffset = rotatePivot - _groundTransform.position;
        Vector2 groundCornerOffset = cornerPoint - (Vector2)_groundTransform.position;
        Vector3 actualPivot = rotatePivot;
        Vector2 actualCorner = cornerPoint;

        yield return null;

        // An attack in progress holds the turn until it ends.
        while (isAttacking)
        {
            yield return null;
        }

        if (_groundTransform == null)
        {
            EnemyDrop();
            yield break;
        }

        Transform _transform = transform;
        Transform root = destructible.rootTransform;

        // A mirrored root's world rotation is 180 off the facing angle, so the target is shifted
        // the same way.
        float actualTargetAngle = _targetAngle + (root.lossyScale.x > 0 ? 0 : 180);
        while (actualTargetAngle >= 360)
            actualTargetAngle -= 360;
        // Keep track of how far we've rotated
        float angleDiff = 0;
        // Keep rotating until the angle diff is less than the threshold
        do
        {
            actualPivot = _groundTransform.position + groundPivotOffset;
            actualCorner = (Vector2)_groundTransform.position + groundCornerOffset;
            RotateTowardsTargetAngle(_transform, actualPivot, actualTargetAngle);
            Debug.DrawLine(actualCorner, _transform.position, Color.cyan);
            yield return null;

            // Wraps the remaining difference and takes the shorter way round; the turn ends once
            // it is within 0.01 degrees.
            angleDiff = Mathf.Abs(actualTargetAngle - _transform.rotation.eulerAngles.z);
            while (angleDiff > 360)
                angleDiff -= 360;
            angleDiff = Mathf.Min(angleDiff, 360 - angleDiff);

            // If the ground is destroyed mid-turn, the enemy falls instead.
            if (_groundTransform == null)
            {
                EnemyDrop();
                yield break;
            }
        } while (angleDiff > 0.01f);

        isRotating = false;
        // The new facing is in place, so forward, ground and gravity are recomputed before
        // snapping.
        UpdateDirectionVectors();
        isMovementOverride = false;

        actualCorner = (Vector2)_groundTransform.position + groundCornerOffset;
        // Snap to position
        Vector2 bodyOffset = _transform.position - bodyCollider.bounds.center;
        Vector2 snapPos = actualCorner + bodyOffset;

        float bodyRadius = bodyCollider.bounds.extents.x;
        // At an inner corner the body moves one half-width along the new forward and one
        // half-width off the new surface; at an outer edge it is nudged just 0.01 past the corner.
        if (isCorner)
        {
            snapPos +=
                forwardDirection * bodyRadius
                - _groundVector * bodyRadius;
        }
        else
        {
            snapPos +=
                forwardDirection * 0.01f
                - _groundVector * bodyRadius;
        }

        _transform.position = snapPos;

        rigidBody2D.isKinematic = false;
        ResetVars();

        justRotate = false;
        // Rotation ends in a grounded state unless the enemy is now on an effector platform.
        grounded = !isPlatform;

        OnFinishRotating(isCorner);
    }

    /// <summary>
    /// Called at the end of each completed rotation, with the kind of turn, for subclasses to
    /// extend.
    /// </summary>
    protected virtual void OnFinishRotating(bool isCorner)
    {
    }

    public override void GetBounce(Vector2 force)
    {
    }

    public override void Land()
    {
        // A crawler in mid attack stays stopped when it lands.
        if (!isAttacking)
            ResumeMovement();
    }

    protected override void HitAttackableObject()
    {
        // Be invulnerable
    }

    /// <summary>
    /// Builds an inner corner from the front foot's bounds, on the ground side and the facing side,
    /// then turns onto the obstacle.
    /// </summary>
    protected override void HitUnAttackableObject()
    {
        var frontFootInfo = groundCheck.GetFrontFootInfo();
        var frontFoot = frontFootInfo.collider;
        var groundBounds = frontFoot.bounds;
        Vector2 cornerPoint;
        switch (groundDirection)
        {
            case Directions.DOWN:
                {
                    // With the ground DOWN, facing RIGHT gives the bottom right of the foot,
                    // (max.x, min.y).
                    float x = faceDirection == Directions.RIGHT ? groundBounds.max.x : groundBounds.min.x;
                    (cornerPoint) = new Vector2(x, groundBounds.min.y);
                    break;
                }
            case Directions.UP:
                {
                    float x = faceDirection == Directions.RIGHT ? groundBounds.max.x : groundBounds.min.x;
                    cornerPoint = new Vector2(x, groundBounds.max.y);
                    break;
                }

            case Directions.LEFT:
                {
                    float x = groundBounds.min.x;
                    float y = faceDirection == Directions.UP ? groundBounds.max.y : groundBounds.min.y;
                    cornerPoint = new Vector2(x, y);
                    break;
                }

            default:
                // Any other ground side, in practice RIGHT, uses the right face of the foot, at
                // the top or bottom edge by facing.
                float top = faceDirection == Directions.UP ? groundBounds.max.y : groundBounds.min.y;
                cornerPoint = new Vector2(groundBounds.max.x, top);
                break;
        }

        ChangeDirection(cornerPoint, true);
    }


    // Ignore Entering Detection of ViewField
    public void SeeTargetIn(int viewFieldNum, GameObject target)
    {
    }
    public void SeeTargetOut(int viewFieldNum, GameObject target)
    {
    }
}
