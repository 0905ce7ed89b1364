/*
 * A flying enemy that dives diagonally inside a box marked by four transforms, with gravity zeroed
 * so it hovers between dives. DoAttack sets moveDirection and UpdateEnemyMovement moves along it
 * at attackSpeed until it passes UpperY moving up or LowerY moving down. FinishAttack then stops
 * it and starts the next dive. The first dive leaves at attackAngle toward the facing side and the
 * second mirrors it vertically. After two dives HideEnemy runs CheckHideCondition, which resets
 * the count and schedules a new cycle after waitForNextAttakTime.
 */
using UnityEngine;

public class EnemyCentipede : EnemyFlying {

    public Transform UpperY;
    public Transform LowerY;
    public Transform LeftX;
    public Transform RightX;
    public float attackSpeed = 10f;
    public float moveAngle = 0f;
    private Vector2 moveDirection;

    /// <summary>
    /// Two dives per cycle: one up, then one down.
    /// </summary>
    private int maxAttackCount = 2;
    public float waitForNextAttakTime = 1f;

    private bool isAttackActing = false;
    private int attackCount = 0;
    [Range(0, 90f)]
    public float attackAngle = 45f;

    private bool isFindingPlaceToHide = false;

    public GameObject bodyPart;

    protected override void Start() {
        base.Start();
        StopEnemy();
        // An empty mask leaves no layer unattackable.
        this.unattackableLayer = (LayerMask)0;
        DoAttack();
    }

    protected override void UpdateEnemyMovement() {
        if(!this.isMovementOverride) {
            // Starting from the current velocity keeps the vertical speed when only X is set
            // below.
            Vector2 targetVelocity = rigidBody2D.velocity;

            if(!this.isStopMovement) {
                if(this.isAttackActing) {
                    targetVelocity = attackSpeed * moveDirection;
                    CheckAttackMoveCondition();
                } else {
                    targetVelocity.x = this.speedH * (int)this.direction;
                }
            } else {
                if(!isSlidable) {
                    targetVelocity.x = 0;
                }
            }

            this.rigidBody2D.velocity = targetVelocity;
        } else {
            // do nothing
        }

        // Runs even when movement is overridden.
        this.CheckMovementinWindfield();
    }

    // Flip the Enemy
    protected override void Flip() {
        // justChangedDirection blocks repeated flips until ResetVars runs after responseTime;
        // shift enemies change direction without mirroring the sprite.
        if(!justChangedDirection) {
            if(!isShiftEnemy) {
                this.direction = DirectionUtil.Flip(this.direction);
                Vector3 localScale = transform.localScale;
                localScale.x *= -1;
                transform.localScale = localScale;
                this.justChangedDirection = true;
                Invoke("ResetVars", this.responseTime);
            } else {
                this.direction = DirectionUtil.Flip(this.direction);
                this.justChangedDirection = true;
                Invoke("ResetVars", this.responseTime);
            }
        }
    }

    void UpdateMoveDirection(Vector2 _normal) {
        // Reflects the direction across the surface with unit normal n: d minus 2(d·n)n. For d
        // (0.707, 0.707) and n (0, -1) the result is (0.707, -0.707).
        moveDirection = moveDirection - 2 * Vector2.Dot(moveDirection, _normal) * _normal;
        // Vector2.Angle is unsigned, so moveAngle lies between 0 and 180.
        moveAngle = Vector2.Angle(Vector2.right, moveDirection);
    }


    // Private Enemy state methods
    protected void DoAttack() {
        if(!isAttackActing) {
            isAttackActing = true;
            ResumeMovement();

            // Turns around when at or past the side bound it is facing, so the dive heads back
            // into the box.
            if((transform.position.x >= RightX.transform.position.x && (int)direction > 0) || (transform.position.x <= LeftX.transform.position.x && (int)direction < 0)) {
                this.Flip();
            }

            if(attackCount == 0) {
                // Facing left with attackAngle 45 gives 135 degrees, a unit direction of about
                // (-0.707, 0.707), up and to the left.
                float angleToMove = ((int)direction > 0) ? attackAngle : 180 - attackAngle;
                moveDirection = Vector2.right * Mathf.Cos(angleToMove * Mathf.Deg2Rad) + Vector2.up * Mathf.Sin(angleToMove * Mathf.Deg2Rad);
            } else if(attackCount == 1) {
                // Reflecting across a horizontal surface flips only the Y sign, so the second dive
                // descends at the same angle.
                moveDirection = moveDirection - 2 * Vector2.Dot(moveDirection, Vector2.down) * Vector2.down;
            }

            attackCount += 1;
        }
    }

    protected override void FinishAttack() {
        StopEnemy();

        isAttackActing = false;
        if(attackCount < maxAttackCount) {
            DoAttack();
        } else{
            HideEnemy();
        }
    }

    protected void HideEnemy() {
        if(!isFindingPlaceToHide) {
            isFindingPlaceToHide = true;
            // CheckHideCondition succeeds on its first call, which cancels this repetition, so the
            // hide amounts to one check without delay.
            InvokeRepeating("CheckHideCondition", 0, 0.1f);
        }
    }

    // Conditions
    protected void CheckAttackMoveCondition() {
        // The dot checks end a dive only while it still heads outward, so a spider past a bound
        // but moving back inside is not stopped.
        if(transform.position.y >= UpperY.transform.position.y && Vector2.Dot(moveDirection, Vector2.up) > 0f) {
            FinishAttack();
        } else if(transform.position.y <= LowerY.transform.position.y && Vector2.Dot(moveDirection, Vector2.down) > 0f) {
            FinishAttack();
        }
    }

    protected void CheckHideCondition() {
        if(isFindingPlaceToHide) {
            isFindingPlaceToHide = false;
            StopEnemy();
            CancelInvoke("CheckHideCondition");
            this.attackCount = 0;
            // attackCount is reset so the next cycle starts with the upward dive again.
            this.Invoke("DoAttack", waitForNextAttakTime);
        }
    }

    // Classe Factor Methods

    protected void StopEnemy() {
        StopMovement();

        rigidBody2D.velocity = Vector2.zero;
        // Zero gravity keeps the centipede hovering in place between dives.
        rigidBody2D.gravityScale = 0f;
    }

    public override void ResumeMovement() {
        // XOR toggles the flag, so it is only applied when X is frozen; otherwise it would freeze
        // X instead.
        if((rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) {
            rigidBody2D.constraints ^= RigidbodyConstraints2D.FreezePositionX;
        }

        this.isStopMovement = false;
        this.isStunned = false;
        isSlidable = false;
    }
}
