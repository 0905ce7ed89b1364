/*
 * Keeps a ground-walking enemy on its footing. Each physics step it hands the facing and "down"
 * direction to a GroundCheck component on its foot, then reads back whether it is grounded, the
 * ground tangent and a slope-compensating velocity. UpdateEnemyMovement then sets velocity along
 * that tangent. When the ground collider is tagged MovingPlatform, the enemy's root transform is
 * parented to it, and events on that platform unparent it before the platform is destroyed. Under
 * normal downward gravity the rigidbody turns kinematic while the enemy is halted on a diagonal
 * platform, so it does not slide. Awake must find or add the GroundCheck before FixedUpdate uses
 * it.
 */
using UnityEngine;
using Rewired;

public class EnemyGround : Enemy
{
    #region Public Variables
    /// <summary>
    /// Result of the last ground check. Awake also reads it: an enemy placed with this false starts
    /// with continuous collision detection. GroundCheck writes it only when it changes, and calls
    /// Land when it becomes true.
    /// </summary>
    public bool grounded;
    /// <summary>
    /// Awake replaces a mask with no layers set by Layers.GroundMask.
    /// </summary>
    public LayerMask whatIsGround;
    public GameObject foot;
    public GroundCheck groundCheck;
    /// <summary>
    /// When set, UpdateEnemyMovement alternates between Moving and Resting. Each phase lasts a
    /// Random.Range(x, y) time taken from the matching range below, with x as the lower bound and y
    /// as the upper.
    /// </summary>
    public bool takeBreaks;
    public Vector2 movementDurationRange;
    public Vector2 restDurationRange;
    #endregion

    #region Protected Variables
    protected float originGravity;
    /// <summary>
    /// Moving-platform transform that the root is currently parented to, or null. Only
    /// SetGroundParent changes it.
    /// </summary>
    protected Transform groundParent;
    protected bool isOnDiagonalPlatform = false;
    /// <summary>
    /// Set false by SetPenetrate(true) after a vertical bounce. UpdateEnemyMovement then watches
    /// the vertical speed and restores foot collision once it drops to 2 or less.
    /// </summary>
    protected bool isCheckFall = true;
    /// <summary>
    /// Filled by groundCheck on every grounded step. It is added to the movement velocity only
    /// while grounded on a diagonal platform.
    /// </summary>
    protected Vector2 antiSlopeVelocity = Vector2.zero;
    protected bool isJump;

    /// <summary>
    /// Direction of travel along the ground, scaled by speedH in UpdateEnemyMovement. Flip negates
    /// it at once, so the enemy reverses before the next ground check refreshes it.
    /// </summary>
    protected Vector2 _groundTangent = Vector2.right;
    /// <summary>
    /// "Down" relative to the enemy. Several kinematic and box-collider shortcuts apply only while
    /// this equals Vector2.down.
    /// </summary>
    protected Vector2 _groundVector = Vector2.down;
    /// <summary>
    /// Restored whenever a grounded-state change happens while the enemy is not falling.
    /// </summary>
    protected CollisionDetectionMode2D originalCollisionDetectionMode;

    // raycasting results
    protected RaycastHit2D[] hit = new RaycastHit2D[3] ;
    #endregion

    #region Movement State Variables
    /// <summary>
    /// Moving and Resting alternate only when takeBreaks is set. Start time and duration decide
    /// when UpdateMovementState switches.
    /// </summary>
    protected enum MovementState { Moving, Resting };
    protected MovementState _movementState;
    protected float _movementStateStartTime;
    protected float _movementStateDuration;
    #endregion

    // functions
    protected override void Awake()
    {
        base.Awake();

        if (whatIsGround == 0)
            whatIsGround = Layers.GroundMask;
            
        // Read after base.Awake so the rigidbody's configured values are captured before this
        // method changes the detection mode.
        originGravity = _rigidbody.gravityScale;
        originalCollisionDetectionMode = _rigidbody.collisionDetectionMode;

        if (!grounded)
        {
            // An enemy that starts in the air uses continuous detection so its first fall does not
            // tunnel through thin ground. GroundCheck restores the original mode later, when a
            // grounded change happens while not falling.
            _rigidbody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        }

        if (foot == null)
        {
            // Falls back to a child named "Foot" when no foot is assigned.
            Transform footTransform = transform.Find("Foot");
            if (footTransform != null)
            {
                foot = footTransform.gameObject;
            }
        }

        if (foot != null)
        {
            if (groundCheck == null)
                groundCheck = foot.AddComponent<GroundCheck>();

            groundCheck.InitGroundChecks(rigidBody2D, isShiftEnemy);
        }
        else
        {
            // Without a foot, GroundCheck is never initialised and groundCheck stays unassigned.
            Debug.LogError(name + ": Foot not found");
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unparents before destruction so the platform's destroy and explode events no longer
        // point at this enemy.
        if (groundParent != null)
        {
            SetGroundParent(null);
        }
    }

    void OnDisable()
    {
        // Nothing is done while the game is shutting down.
        if (GameManager.isShuttingDown)
            return;
        if (!grounded)
        {
            // 掉下去地面會戳爛
            FootCollisionInfo footInfo = groundCheck.GetFrontFootInfo();
            RaycastHit2D[] raycastHits = Singleton<DamageManager>.Instance.raycastHits;
            // Casts up to 1 unit along _groundVector from the centre of the front foot's collider,
            // using the DamageManager's shared hit buffer, so no new array is created. Only the
            // first hit is used, as the new ground parent.
            int hitGround = Physics2D.RaycastNonAlloc(footInfo.collider.bounds.center, _groundVector, raycastHits, 1f, whatIsGround);
            if (hitGround > 0)
            {
                SetGroundParent(raycastHits[0].collider.transform);
            }
        }
    }

    #region Movement State
    /// <summary>
    /// Records the start time, then resumes or halts movement and draws the phase length. Example:
    /// restDurationRange (1, 3) gives a rest between 1 and 3 seconds. The Idle animator bool
    /// mirrors isStopMovement, so the animation follows the halt.
    /// </summary>
    protected void SetMovementState(MovementState nextState)
    {
        _movementState = nextState;
        _movementStateStartTime = Time.time;

        if (nextState == MovementState.Moving)
        {
            ResumeMovement();
            _movementStateDuration = Random.Range(movementDurationRange.x , movementDurationRange.y);
        }
        else
        {
            StopMovement();
            _movementStateDuration = Random.Range(restDurationRange.x, restDurationRange.y);
        }

        anim.SetBool(kAnimParam_Idle, isStopMovement);
    }

    protected void UpdateMovementState()
    {
        float elapsedTime = Time.time - _movementStateStartTime;
        // Example: a phase started at time 10.0 with a 2.5 duration switches on the first call
        // after 12.5, into the opposite state.
        if (elapsedTime > _movementStateDuration)
        {
            MovementState nextState = (_movementState == MovementState.Moving) ? MovementState.Resting : MovementState.Moving ;
            SetMovementState(nextState);
        }
    }
    #endregion

    #region Public Virtual
    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        // A dead enemy skips ground and cliff checks but still runs base.FixedUpdate.
        if (!_isDead)
        {
            GroundCheck();
            // Only patrolling enemies turn around at ledges.
            if (isPatrol) 
            {
                CheckCliff();
            }
        }
    }

    protected virtual bool CanMoveForward()
    {
        // Allows driving along the ground when the enemy is not halted and is grounded, jumping,
        // flying or inside at least one wind field.
        return !isStopMovement && (grounded || isJump || _isFlying || windFields.Count > 0);
    }

    protected override void UpdateEnemyMovement()
    {
        if (takeBreaks)
        {
            UpdateMovementState();
        }

        if (!isCheckFall)
        {
            // Foot collision returns once the upward speed has fallen to 2 or less. This undoes
            // the penetration started by GetBounce.
            if (rigidBody2D.velocity.y <= 2)
            {
                isCheckFall = true;
                SetPenetrate(false);
            }
        }
        // While movement is overridden, for example during a hop, velocity is left to whatever set
        // it.
        if (!isMovementOverride && !isStopMovement)
        {
            Vector2 curVelocity = rigidBody2D.velocity;
            if (CanMoveForward())
            {
                // Replaces both axes, so a grounded enemy follows the slope. Example: speedH 3
                // with tangent (0.8, 0.6) gives velocity (2.4, 1.8).
                curVelocity = speedH * _groundTangent;
            }
            else if(!isSlidable)
            {
                // Clears only the horizontal part so gravity still acts. Slidable enemies keep
                // their horizontal velocity.
                curVelocity.x = 0;
            }
            // add anti-slope velocity
            if (grounded && isOnDiagonalPlatform)
                curVelocity += antiSlopeVelocity;
            rigidBody2D.velocity = curVelocity;
        }

        CheckMovementinWindfield();
    }

    public override void SetSpeed(float speed)
    {
        base.SetSpeed(speed);

        // Only under normal gravity: the body becomes kinematic when it is halted or given zero
        // speed while grounded on a diagonal platform. Velocity is zeroed because a kinematic body
        // keeps moving at its last velocity.
        if (_groundVector == Vector2.down)
        {
            rigidBody2D.isKinematic = (isStopMovement || speed == 0) && isOnDiagonalPlatform && grounded;
            if (rigidBody2D.isKinematic)
            {
                rigidBody2D.velocity = Vector2.zero;
            }
        }
    }

    protected virtual void GroundCheck()
    {
        // The check must know the current facing and down vector before it updates, or it would
        // probe on the old side.
        groundCheck.SetDirectionAndGroundVector(direction, _groundVector);
        bool groundCheckResult = groundCheck.UpdateGroundCheck() ;
        // With a threshold of 0, any downward vertical speed counts as falling.
        const float useVelocity = 0f;
        if (groundCheckResult)
        {
            Collider2D hitGround = groundCheck.lastGroundCollider;
            // Only colliders tagged MovingPlatform become the parent. Any other ground passes
            // null, which unparents the enemy.
            Transform hitTransform = hitGround.CompareTag("MovingPlatform") ? hitGround.transform : null;
            SetGroundParent(hitTransform);
            isOnDiagonalPlatform = groundCheck.isOnDiagonalPlatform;
            groundCheck.GetAntiSlopeVelocity(rigidBody2D.mass, ref antiSlopeVelocity);
            _groundTangent = groundCheck.groundTangent;
        }

        // Everything below runs only on the step where the grounded state changes.
        if (grounded != groundCheckResult)
        {
            grounded = groundCheckResult;
            if (groundCheckResult)
            {
                Land();
            }

            bool isFalling = rigidBody2D.velocity.y < -useVelocity;
            // A jump ends only when the enemy lands while moving downward. Touching ground on the
            // way up keeps isJump and the movement override.
            if (isJump && groundCheckResult && isFalling)
            {
                isJump = false;
                isMovementOverride = false;
            }

            // Continuous detection is used on a transition that happens while falling. Otherwise
            // the mode captured in Awake is restored.
            CollisionDetectionMode2D mode = isFalling ? CollisionDetectionMode2D.Continuous : originalCollisionDetectionMode;
            if (rigidBody2D.collisionDetectionMode != mode)
            {
                rigidBody2D.collisionDetectionMode = mode;
            }

            if (enemyShadow != null)
            {
                // The shadow shows only when the enemy is grounded, not flying and outside every
                // wind field.
                enemyShadow.enabled = !_isFlying && grounded && windFields.Count == 0;
            }
        }
    }
    #endregion

    #region Stop and Resume Movement
    public override void StopMovement()
    {
        base.StopMovement();

        // Same rule as SetSpeed: under normal gravity a halted enemy grounded on a diagonal
        // platform is pinned by becoming kinematic and zeroing its velocity.
        if (_groundVector == Vector2.down)
        {
            rigidBody2D.isKinematic = isOnDiagonalPlatform && grounded;
            if (rigidBody2D.isKinematic)
            {
                rigidBody2D.velocity = Vector2.zero;
            }
        }
    }

    public override void ResumeMovement()
    {
        base.ResumeMovement();
        if (_groundVector == Vector2.down)
        {
            // Clears the pin from StopMovement so velocity-driven movement can work again.
            rigidBody2D.isKinematic = false;
        }
    }
    #endregion

    #region Ground Parent
    /// <summary>
    /// Does nothing when the parent is unchanged, when this object has been destroyed (Unity's ==
    /// reports null for it), or when it is inactive. It moves the crystal and destructible event
    /// subscriptions from the old parent to the new one. The unsubscribe keeps handlers from piling
    /// up across platform changes.
    /// </summary>
    protected void SetGroundParent(Transform newParent)
    {
        if (groundParent == newParent)
        {
            return;
        }
        // Hit someone and died will cause error.
        if (this == null)
        {
            return;
        }
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Remove earlier callbacks
        if (groundParent != null)
        {
            InteractiveEnergyCrystal currCrytal = groundParent.GetComponent<InteractiveEnergyCrystal>();
            if (currCrytal != null)
            {
                currCrytal.PreExplodeEvent -= OnGroundParentDestroyed;
            }

            Destructible currDestructible = Destructible.TryGetDestructible(groundParent.gameObject);
            if (currDestructible != null)
            {
                currDestructible.PreDestroyEvent -= OnGroundParentDestroyed;
            }
        }

        if (newParent != null)
        {
            // Add new callbacks
            InteractiveEnergyCrystal newCrystal = newParent.GetComponent<InteractiveEnergyCrystal>();
            if (newCrystal != null)
            {
                newCrystal.PreExplodeEvent += OnGroundParentDestroyed;
            }

            Destructible newDestructible = Destructible.TryGetDestructible(newParent.gameObject);
            if (newDestructible != null)
            {
                newDestructible.PreDestroyEvent += OnGroundParentDestroyed;
            }
        }

        groundParent = newParent;
        // worldPositionStays is true, so reparenting keeps the enemy where it is in world space.
        destructible.rootTransform.SetParent(groundParent, true);
    }

    protected virtual void OnGroundParentDestroyed()
    {
        // Called before the platform explodes or is destroyed. Unparenting first keeps the enemy
        // from being destroyed along with its parent's hierarchy.
        SetGroundParent(null);
    }
    #endregion

    #region Foot State
    public bool IsFrontFootGrounded()
    {
        // Queries the GroundCheck's current front-foot data; IsBackFootGrounded below does the
        // same for the back foot.
        FootCollisionInfo frontFootInfo = groundCheck.GetFrontFootInfo();
        return frontFootInfo.isGrounded;
    }

    public bool IsBackFootGrounded()
    {
        FootCollisionInfo backFootInfo = groundCheck.GetBackFootInfo();
        return backFootInfo.isGrounded;
    }
    #endregion 

    #region Others
    protected virtual void CheckCliff()
    {
        // Turns around when grounded and not attacking and the front foot has lost the ground,
        // meaning a ledge is ahead.
        if (grounded &&
            !isAttacking &&
            !IsFrontFootGrounded())
        {
            Flip();
        }
    }

    // if hit something
    protected override void CheckHitObject(Collision2D collision)
    {
        // Only the first contact point is examined, and only contacts in front of the enemy
        // matter.
        ContactPoint2D hitPoint  = collision.contacts[0];
        Vector2             pointInWorld = hitPoint.point;

        bool isOnEnemyDirection = IsPointInFront(hitPoint);
        if (isOnEnemyDirection)
        {
            int hitLayer = hitPoint.collider.gameObject.layer;
            // Layers in offensiveKnockbackMask count as an attackable hit. Unattackable layers
            // count as an obstacle unless one of the wind-field exceptions below returns first.
            if (Layers.IsMatch(hitLayer , offensiveKnockbackMask))
            {
                HitAttackableObject();
            }
            else if (Layers.IsMatch(hitLayer, unattackableLayer))
            {
                if (windFields.Count > 0)
                {
                    // ... but if not Up, Fixed Update needs time to update groundcollider info.
                    // So in one frame of Fixed Update, ground check yet to fail if normal x is same direction value.
                    // Add this bypass for case that normal x is not zero.
                    Vector2 normal = hitPoint.normal;
                    // The contact is skipped when its normal is mostly downward. Example: normal
                    // (0.3, -0.9) is skipped, while (-0.9, -0.3) is treated as an obstacle.
                    if (normal.y < 0 && Mathf.Abs(normal.y) > Mathf.Abs(normal.x))
                    {
                        return;
                    }

                    // If hit the head of MeowChan(bodyCollider), no need to turn around. It's useless as the hit point is much larger than MeowChan
                    Collider2D otherCollider = hitPoint.otherCollider;
                    if (otherCollider == bodyCollider)
                    {
                        // A contact on the body collider above the top of the front foot's
                        // collider is skipped.
                        if (pointInWorld.y > groundCheck.GetFrontFootInfo().collider.bounds.max.y)
                        {
                            return;
                        }
                    }
                }

                HitUnAttackableObject();
            }
        }
    }
    protected override void ApplyForce(Vector2 force, float xMultiplier)
    {
        if (_groundVector == Vector2.down)
        {
            // A kinematic body ignores forces, so it is made dynamic before the base applies the
            // force.
            _rigidbody.isKinematic = false;
        }

        base.ApplyForce(force, xMultiplier);
    }

    protected bool IsPointInFront(ContactPoint2D contactPt)
    {
        // When collider with box collider, use normal instead 
        if (contactPt.otherCollider is BoxCollider2D && _groundVector == Vector2.down )
        {
            // Box colliders under normal gravity use the contact normal. It must be nearly
            // horizontal (|y| < 0.1), and its x must have the opposite sign to (int)direction.
            return Mathf.Abs(contactPt.normal.y) < 0.1f && contactPt.normal.x * (int)direction < 0 ;
        }
        else
        {
            return IsPointInFront(contactPt.point);
        }
    }

    protected bool IsPointInFront(Vector2 point, float tolerance = 45.0f)
    {
        // Rotates _groundVector by +90° when facing right and by -90° otherwise. With down (0, -1)
        // this gives (1, 0) or (-1, 0).
        Vector2 groundFrontVector = (Quaternion.Euler(0, 0, (direction == Directions.RIGHT) ? 90 : -90) * _groundVector);
        Vector2 dirVector = (point - (Vector2)bodyCollider.bounds.center).normalized;

        if (bodyCollider is BoxCollider2D && _groundVector == Vector2.down)
        {
            // A box body under normal gravity compares only horizontal signs. Other bodies accept
            // directions within tolerance degrees of the front vector, 45 by default.
            return dirVector.x * groundFrontVector.x > 0;
        }
        else
        {
            return IsFacingSameDirection(groundFrontVector, dirVector, tolerance);
        }
    }

    protected bool IsPointInDegreeRange(Vector2 point, float minAngle , float maxAngle)
    {
        Vector2 groundFrontVector = (Quaternion.Euler(0, 0, (direction == Directions.RIGHT) ? 90 : -90) * _groundVector);
        Vector2 dirVector = (point - (Vector2)bodyCollider.bounds.center).normalized ;

        // The signed angle is negated when facing left, so one min/max range works for both
        // facings. It is then wrapped once into the open range (-360, 360).
        float angle = DirectionUtil.GetSignedAngle(groundFrontVector, dirVector);
        if (direction == Directions.LEFT)
            angle *= -1;


        if (angle <= -360)
        {
            angle += 360;
        }
        else if (angle >= 360)
        {
            angle -= 360;
        }

        return angle >= minAngle && angle <= maxAngle;
    }
    protected bool IsPointBelowFoot(Vector2 point, Vector2 footCenter)
    {
        Vector2 normalizedPoint = (point - footCenter).normalized;
        // A point counts as below when its direction from the foot centre is within 90° of
        // _groundVector.
        return IsFacingSameDirection(_groundVector, normalizedPoint , 90);
    }

    protected bool IsFacingSameDirection(Vector2 v1, Vector2 v2, float tolerance = 90.0f)
    {
        // Vector2.Angle is unsigned, from 0 to 180. With the default 90 this accepts vectors less
        // than 90° apart.
        float angle = Vector2.Angle(v1, v2);
        return angle < tolerance || angle > 360 - tolerance;
    }

    protected override void Flip()
    {
        // Repeat flips are ignored until the scheduled ResetVars call runs after responseTime.
        if (justChangedDirection)
        {
            return;
        }

        bool changeScaleX = false;
        // A regular enemy clears its view field and always mirrors. A shift enemy mirrors its
        // scale only when the ground check has no foot infos.
        if (isShiftEnemy == false)
        {
            ClearViewField();
            direction = DirectionUtil.Flip(direction);
            changeScaleX = true;

            justChangedDirection = true;
            Invoke("ResetVars", responseTime);
        }
        else
        {
            if (groundCheck.footCollisionInfos == null)
            {
                changeScaleX = true;
            }
            direction = DirectionUtil.Flip(direction);

            justChangedDirection = true;
            Invoke("ResetVars", responseTime);
        }
        
        if (changeScaleX)
        {
            Vector3 newScale = transform.localScale;
            newScale.x *= -1;
            transform.localScale = newScale;
            // Negating the tangent together with the mirrored scale reverses movement immediately.
            _groundTangent *= -1;
        }

        // Keeps the foot probes on the new front side.
        groundCheck.SetDirectionAndGroundVector(direction, _groundVector);
    }

    public override void GetBounce(Vector2 force)
    {
        base.GetBounce(force);

        if(force.y != 0)
        {
            // A bounce with any vertical force lets the foot pass through. UpdateEnemyMovement
            // restores it once the vertical speed is 2 or less.
            SetPenetrate(true);
        }
    }

    /// <summary>
    /// Called from GroundCheck when the enemy becomes grounded; empty here so subclasses can react.
    /// </summary>
    public virtual void Land()
    {

    }

    public override void SetPenetrate(bool setting)
    {
        if (setting)
        {
            // Arms the fall check in UpdateEnemyMovement. Passing false restores the layer but
            // leaves isCheckFall to the caller.
            isCheckFall = false;
            // IgnoreCollider turns the foot's collisions off; the Enemy layer lets it collide again.
            foot.layer = Layers.IgnoreCollider;
        }
        else
        {
            foot.layer = Layers.Enemy;
        }
    }
    #endregion
}
