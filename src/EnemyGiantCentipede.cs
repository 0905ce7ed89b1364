/*
 * A flying enemy that stays dormant until a target appears. It then moves below the target and
 * makes attack runs bounded by the UpperY, LowerY, LeftX and RightX transforms. SeeTargetIn
 * activates it through MoveUnderTarget, which calls DoAttack to aim moveDirection and start a run.
 * UpdateEnemyMovement flies along moveDirection while CheckAttackMoveCondition watches the bounds.
 * A run ends at LowerY, or on the first run turns into a circle above UpperY, which DoRotateInAir
 * drives. FinishAttack chains further runs up to maxAttackCount, then HideEnemy resets attackCount
 * and schedules the next MoveUnderTarget after waitForNextAttakTime.
 */
using UnityEngine;

public class EnemyGiantCentipede : EnemyFlying, IViewField {

    public bool hasAttackTarget;
    protected Vector2 moveDirection;
    public float moveAngle;
    protected bool isAttackActing;
    protected int attackCount;
    protected int maxAttackCount = 2;
    public float waitForNextAttakTime = 1.0f;

    protected bool isFindingPlaceToHide;
    public float attackSpeed = 10;

    public Transform StandByTransform;
    public Transform UpperY;
    public Transform LowerY;
    public Transform LeftX;
    public Transform RightX;

    protected bool isActive;
    protected bool isTurning;

    protected float AirRotateAngle;
    protected float AirRotateAngleOrignal;
    float AirRotateAngleCount;
    float AirExtraAngle;

    protected bool isExtraAngle;

    protected float airSpeed = 10;
    public float rotateTime = 1.0f;
    public float radius = 4.0f;
    protected Vector2 flyUpDirection;

    public GameObject bodyPart;

	protected override void Start() {
        base.Start();
        // StopEnemy zeroes velocity and gravity, so the enemy hangs in place until SeeTargetIn
        // activates it.
        StopEnemy();
        unattackableLayer = 0;
    }

    override protected void UpdateEnemyMovement() {
        if (!isMovementOverride) {
            Vector2 newVelocity = rigidBody2D.velocity;
            //if enemy can move at all
            if (!isStopMovement) {
                // An attack run takes priority over the circular turn, and the turn over plain
                // horizontal movement at speedH.
                if (isAttackActing) {
                    newVelocity = attackSpeed * moveDirection;
                    CheckAttackMoveCondition();

                } else if(isTurning) {
                    DoRotateInAir();
                    newVelocity = airSpeed * moveDirection;
                } else {
                    newVelocity.x = speedH * (int)direction;
                }
            } else if (!isSlidable) {
                // When stopped and not slidable, only horizontal velocity is zeroed; vertical
                // velocity carries over.
                newVelocity.x = 0;
            }
            rigidBody2D.velocity = newVelocity;
        }
        CheckMovementinWindfield();
	}

    override protected void Flip() {
        // justChangedDirection makes further calls do nothing until it is cleared; ResetVars is
        // invoked after responseTime. Shift enemies change direction without mirroring the scale.
        if (!justChangedDirection) {
            if (!isShiftEnemy) {
                direction = DirectionUtil.Flip(direction);
                Vector3 newEnemyScale = transform.localScale;
                newEnemyScale.x *= -1;
                transform.localScale = newEnemyScale;
                justChangedDirection = true;
                Invoke("ResetVars", responseTime);
            } else {
                direction = DirectionUtil.Flip(direction);
                justChangedDirection = true;
                Invoke("ResetVars", responseTime);
			}
        }
    }

    protected GameObject FindTarget() {
        if (targets.Count == 0)
            return null;
        // A hero among the targets is preferred over the closest target of any kind.
        Hero hero = GetClosestTargetHero();
        if (hero != null)
            return hero.gameObject;
        else
            return GetClosestTarget();
    }

    protected void DoAttack() {
        GameObject target = FindTarget();
        // Without a target, the enemy deactivates only at the start of a cycle (attackCount 0).
        // Later runs go on using the reflected flyUpDirection below.
        if (target == null) {//otherwise must check if target is the gameobject
            hasAttackTarget = false;
            if (attackCount <= 0) {
                StopEnemy();
                isActive = false;
                return;
            }
        }

        
        if (!isAttackActing) {
            
            isAttackActing = true;
            ResumeMovement();
            hasAttackTarget = true;
            
            // When a run continues with no target or one above UpperY, flyUpDirection is mirrored
            // across the horizontal. For example (0.6, 0.8) becomes (0.6, -0.8). The else branch
            // here only runs when attackCount is 0, and then a target exists because the null case
            // returned above.
            if (target == null || target.transform.position.y > UpperY.transform.position.y) {
                if (attackCount > 0) {
                    moveDirection = flyUpDirection - 2 * Vector2.Dot(flyUpDirection, Vector2.down) * Vector2.down;
                    Debug.Log("reflect");
                    
                } else {
                    moveDirection = ((target.transform.position - transform.position).normalized);
                    flyUpDirection = moveDirection;
                }
            } else {
                moveDirection = ((target.transform.position - transform.position).normalized);
                // The first run's direction is stored so a later run can mirror it when the target
                // is out of reach.
                if (attackCount == 0) {
                    flyUpDirection = moveDirection;
                }
            }

            // If the run points against the facing direction, velocity is cleared and
            // justChangedDirection reset first, so Flip is not blocked.
            if (moveDirection.x * (int)direction < 0) {
                justChangedDirection = false;
                rigidBody2D.velocity = Vector2.zero;
                Flip();
            }

            DoHeadRotate();

            // Each started run counts once. With maxAttackCount 2, a cycle holds two runs before
            // FinishAttack hides the enemy.
            attackCount += 1;

        }
    }

    void DoRotateInAir() {
        // rotateRate is in radians per second, so rotateTime counts turns per second. airSpeed is
        // the matching speed around a circle of the given radius: with rotateTime 1 and radius 4,
        // rotateRate ≈ 6.28 and airSpeed ≈ 25.1.
        float rotateRate = 2.0f * Mathf.PI * rotateTime;
        airSpeed = radius * rotateRate;
        float rotateAngle = rotateRate * Time.deltaTime * Mathf.Rad2Deg;
        
        
        // Facing a positive direction makes the turn clockwise, with the angle decreasing.
        if ((int)direction > 0)
        {
            rotateAngle *= -1;
        }
        AirRotateAngle += rotateAngle;
        AirRotateAngleCount += rotateAngle;
        // moveDirection is the unit vector at AirRotateAngle, so steering along it traces the
        // circle.
        moveDirection = Vector2.right * Mathf.Cos(AirRotateAngle * Mathf.Deg2Rad) + Vector2.up * Mathf.Sin(AirRotateAngle * Mathf.Deg2Rad);

        DoHeadRotate();

        // After a full circle the turn goes on by twice the entry angle measured from the nearer
        // horizontal. An entry at 60° or at 120° both give 120° extra.
        float extraAngle = AirRotateAngleOrignal > 90 ? 180 - AirRotateAngleOrignal : AirRotateAngleOrignal;
        extraAngle *= 2;
        // The extra angle is fixed once per turn. It is aimed at a target below UpperY when one
        // exists, otherwise it is the mirrored entry angle.
        if (Mathf.Abs(AirRotateAngleCount) >= 360 && !isExtraAngle) {
            isExtraAngle = true;
            var targets = FindTarget();
            if (targets != null) {
                if (targets.transform.position.y < UpperY.transform.position.y) {
                    Vector2 target_direction = (targets.transform.position - transform.position).normalized;
                    extraAngle = Vector2.Angle(target_direction, moveDirection);
                }
            }
            AirExtraAngle = extraAngle;
        }

        // Ending the turn calls FinishAttack, which starts the next run through DoAttack.
        if (isExtraAngle &&  Mathf.Abs(AirRotateAngleCount) >= 360 + AirExtraAngle) {
            isExtraAngle = false;
            AirRotateAngleCount = 0;
            isTurning = false;
            FinishAttack();
        }

    }

    void DoHeadRotate() {
        //angle between two vectors, absolute value, no direction
        float angle = Vector2.Angle(Vector2.right, moveDirection);

        Vector3 cross_result = Vector3.Cross(Vector2.right, moveDirection);


        if ((int)direction > 0) {
            if (cross_result.z < 0)
                angle = -angle;
            transform.localRotation = Quaternion.Euler(Vector3.forward * angle);

        } else {
            // When facing the other way, the sprite is mirrored, so the angle is measured from the
            // left and its rotation negated.
            if (cross_result.z < 0)
                angle = -((180 - angle));
            else
                angle = 180 - angle;
            transform.localRotation = Quaternion.Euler(Vector3.forward * -angle);

        }
    }

    override protected void FinishAttack() {
        StopEnemy();
        isAttackActing = false;
        hasAttackTarget = false;

        // This chains runs until the cycle is used up, then starts hiding.
        if (attackCount < maxAttackCount) {
            DoAttack();
        } else {
            HideEnemy();
        }

    }

   
    protected void HideEnemy() {
        // The flag prevents stacking a second repeating invoke. CheckHideCondition runs at once
        // and cancels the repeat on its first call.
        if (!isFindingPlaceToHide) {
            isFindingPlaceToHide = true;
            InvokeRepeating("CheckHideCondition", 0, 0.1f);
        }

    }

    protected void CheckAttackMoveCondition() {
        // Above UpperY while climbing, only the first run (attackCount 1) becomes a circular turn;
        // later runs keep flying. Dropping below LowerY while descending ends the run.
        if (transform.position.y >= UpperY.transform.position.y && Vector2.Dot(moveDirection, Vector2.up) > 0) {
            if (attackCount == 1) {
                AirRotateAngle = Vector2.Angle(moveDirection, Vector2.right);
                AirRotateAngleOrignal = AirRotateAngle;

                isTurning = true;
                isAttackActing = false;
            }
            
        } else if (transform.position.y <= LowerY.transform.position.y && (Vector2.Dot(moveDirection, Vector2.down)>0)) {
            FinishAttack();
        }

        if ((transform.position.x > RightX.transform.position.x && Vector2.Dot(moveDirection, Vector2.right) > 0) || 
            (transform.position.x < LeftX.transform.position.x && Vector2.Dot(moveDirection, Vector2.left) > 0)) 
        {
            // Past a side bound and still heading outward and downward, the enemy drops straight
            // down.
            if (Vector2.Dot(moveDirection, Vector2.down) > 0) {
                moveDirection = Vector2.down;
                DoHeadRotate();
            }
        }
    }
    //check situation to hide
    protected void CheckHideCondition() {
        if (isFindingPlaceToHide)
        {
            isFindingPlaceToHide = false;
            transform.localRotation = Quaternion.Euler(Vector3.zero);
            StopEnemy();
            CancelInvoke("CheckHideCondition");
            attackCount = 0;
            // attackCount is reset here, so the next MoveUnderTarget starts a fresh cycle.
            Invoke("MoveUnderTarget", waitForNextAttakTime);
        }
    }

    protected void MoveUnderTarget() {
        GameObject target = FindTarget();
        // The enemy moves 2 units to the side of the target that is nearer the enemy, at LowerY
        // height, with z set to 0. For example, a target at x 10 and the enemy at x 4 give x 8.
        // DoAttack still runs without a target, and then it deactivates the enemy.
        if (target) {
            Vector2 newPosition = Vector2.zero;
            if (target.transform.position.x > transform.position.x) {
                newPosition.x = target.transform.position.x - 2;
            } else {
                newPosition.x = target.transform.position.x + 2;
            }

               
                newPosition.y = LowerY.position.y;

            
            transform.position = newPosition;
            bodyPart.transform.position = newPosition;
        }
        DoAttack();
    }

    protected void StopEnemy() {
        StopMovement();
        rigidBody2D.velocity = Vector2.zero;
		// Zero gravity keeps it hovering while stopped.
		rigidBody2D.gravityScale = 0;
    }

    public override void ResumeMovement() {
        // FreezePositionX is cleared only when it is set, because XOR alone would set it when it
        // was clear.
        if ((rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
            rigidBody2D.constraints ^= RigidbodyConstraints2D.FreezePositionX;
        isStopMovement = false;
        isStunned = false;
        isSlidable = false;
    }

    public void SeeTargetIn(int viewField, GameObject target) {
        TryAddTarget(target);
        // Only the first target seen by an inactive enemy starts a cycle; later targets just join
        // the list.
        if(targets.Count == 1 && !isActive) {
            isActive = true;
            MoveUnderTarget();
        }
    }

    public void SeeTargetOut(int viewField, GameObject target) {
        TryRemoveTarget(target);
    }
};
