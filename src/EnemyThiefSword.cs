/*
 * Sword thief driven by an explicit state machine. It walks until a front target appears, then
 * runs a warning phase that backs away or holds position for warningTimer seconds, winds up for
 * chargeTime and slides forward in an attack. The slide speed comes from the target's distance so
 * that the attack animation covers it, and is doubled when attackThroughTarget lets it pass
 * through. After each attack animation, WaitThenContinueAttack may turn around and then either
 * charge again for a combo or decide anew. _currState gates most handlers, so re-entry, cliff and
 * obstacle reactions depend on the phase.
 */
using UnityEngine;
using System.Collections;

public class EnemyThiefSword : EnemyGround 
{
    protected enum EnemyState {
        None,
        Walking,
        Warning,
        BackingUp,
        Charging,
        Attacking
    }

    [FMODUnity.EventRef]
    public string sfxAggro = "event:/enemy/thief_sword/aggro";
    [FMODUnity.EventRef]
    public string sfxAttack = "event:/enemy/thief_sword/attack";

    private const string kAnimTrigger_Backup = "Backup";
    private const string kAnimTrigger_Charge = "Charge";
    private const string kAnimTrigger_Attack = "Attack";
    private const string kAnimTrigger_Walk = "Walk";

    public float backUpSpeedH = 2.5f;
    public float chargeTime = 0.5f;
    public float forwardSpeed = 5f;
    public float warningTimer = 2f;
    public float warningRange = 4f;

    public string attackStateName = "Attack";

    [Tooltip("If > 1, enemy will turn around after first attack and attack again")]
    public int numAttacks = 1;
    [Tooltip("If true, enemy will dash through target when attacking")]
    public bool attackThroughTarget = false;

    private bool isBackup = false;
    public bool isWarning = false;
    /// <summary>
    /// True from AttackMove until FinishAttack; GroundCheck freezes vertical position while it is
    /// set and the thief is airborne.
    /// </summary>
    private bool isSlideAttack = false;
    protected AfterImage _afterImage;
    protected GameObject _currTarget;
    /// <summary>
    /// Attacks left in the current combo: FinishWarning sets it to numAttacks and each Attack
    /// decrements it.
    /// </summary>
    private int _attackCount = 0;
    private int _attackStateID;
    /// <summary>
    /// Non-null while WaitThenContinueAttack runs, so each Attack starts at most one.
    /// </summary>
    private Coroutine _continueAttackCoroutine;
    /// <summary>
    /// Expected duration of the slide; the target distance is divided by it to get forwardSpeed.
    /// </summary>
    private float attackAnimTime = 0.3f;

    protected EnemyState _currState = EnemyState.None;

    protected override void Start() {
        base.Start();
        _afterImage = GetComponent<AfterImage>();
        _attackStateID = Animator.StringToHash(attackStateName);
        Walk();
    }

    protected override void GroundCheck() {
		base.GroundCheck();
        
        // Freezing Y mid-slide keeps the thief level after it leaves a ledge; the freeze is lifted
        // once the slide ends.
        if(isSlideAttack && !grounded) { 
            rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionY;
        } else if (!isSlideAttack) {
            rigidBody2D.constraints &= ~RigidbodyConstraints2D.FreezePositionY;
        }
    }

    protected override void UpdateEnemyMovement() {
        if(!isMovementOverride) {
            var velocity = rigidBody2D.velocity;
            if (CanMoveForward()) {
                if(isBackup && isWarning) {
                    // Backing up moves against the ground tangent, and CheckCliff stops it at a
                    // ledge behind.
                    velocity = -backUpSpeedH * _groundTangent;
                    CheckCliff();
                } else if (isAttacking) {
                    velocity = forwardSpeed * _groundTangent;
                } else {
                    velocity = speedH * _groundTangent;
                }
            } else if (!isSlidable) {
                // When blocked and not slidable, horizontal motion stops but vertical velocity is
                // kept.
                velocity.x = 0;
            }
            rigidBody2D.velocity = velocity;
        }
        // Runs even when movement is overridden.
        CheckMovementinWindfield();
    }

    protected void BackUp() {
        if(_currState == EnemyState.BackingUp) {
            return;
        }
        isBackup = true;
        _currState = EnemyState.BackingUp;
        if (anim != null) {
            anim.SetBool(kAnimTrigger_Backup, true);
        }
    }

    protected override void Charge() {
        if(_currState == EnemyState.Charging) {
            return;
        }
        _currState = EnemyState.Charging;
        if (anim != null) {
            anim.SetTrigger(kAnimTrigger_Charge);
            // Attack is scheduled only when an animator exists.
            Invoke("Attack", chargeTime);
        }
    }

    protected override void Attack() {
        _currState = EnemyState.Attacking;
        base.Attack();
        _attackCount--;
        if(_afterImage != null && !_afterImage.autoRun) {
            _afterImage.StartGenerateSpriteRender();
        }
        if(_continueAttackCoroutine == null) {
            _continueAttackCoroutine = StartCoroutine(WaitThenContinueAttack());
        }
    }

    protected virtual void AttackMove() {
        if (_currTarget != null) {
            isSlideAttack = true;
            if (attackThroughTarget) {
                // A trigger collider lets the body pass through targets instead of colliding with
                // them.
                bodyCollider.isTrigger = true;
            }
            musicManager.PlayShot(sfxAttack, transform.position);
        }
        // Movement resumes even without a target; with isAttacking set, UpdateEnemyMovement uses
        // forwardSpeed.
        ResumeMovement();
    }

    public void CheckAfterAttack() {
        FinishAttack();
    }

    protected override void FinishAttack() {
        // Ignored outside the Attacking state, so calls in other phases change nothing.
        if(_currState != EnemyState.Attacking) {
            return;
        }

        // Resets the constraints to rotation only, which also clears any Y freeze from the slide;
        // isAttacking is left set, and Walk clears it.
        rigidBody2D.constraints = RigidbodyConstraints2D.FreezeRotation;
        if (attackThroughTarget) {
            bodyCollider.isTrigger = false;
        }
        isSlideAttack = false;
        if(_afterImage != null && !_afterImage.autoRun) {
            _afterImage.StopGenerateSpriteRender();
        }
    }

    private IEnumerator WaitThenContinueAttack() {
        // First waits for the attack state to begin, then for it to end.
        while (anim.GetCurrentAnimatorStateInfo(0).shortNameHash != _attackStateID) {
            yield return null;
        }
        while (anim.GetCurrentAnimatorStateInfo(0).shortNameHash == _attackStateID) {
            yield return null;
        }
        _continueAttackCoroutine = null;
        StopMovement();

        bool hasCombo = numAttacks > 1;
        bool bFlip = false;
        // Combo and pass-through attacks always turn around; otherwise the thief turns only if the
        // target is behind it.
        if(attackThroughTarget || hasCombo) {
            bFlip = true;
        } else if (_currTarget != null) {
            float distTargetX = _currTarget.transform.position.x - transform.position.x;
            // A positive product means the target lies on the facing side.
            bool bIsFacing = distTargetX * (int)direction > 0;
            bFlip = !bIsFacing;
        }

        if(bFlip) {
            Flip();
            // One frame passes after the flip before the next action.
            yield return null;
        }

        // Example: numAttacks 2 gives a count of 2; the first Attack leaves 1, so it turns and
        // charges; the second leaves 0, which leads to AttackDecision.
        if(hasCombo && _attackCount > 0) {
            Charge();
        } else {
            AttackDecision();
        }
    }

    //Target in range or not
    protected virtual void AttackDecision() {
        // Skipped mid-combo.
        if(_attackCount > 0) {
            return;
        }
        _currTarget = frontViewField.GetClosestTarget();
        if(_currTarget != null) {
            StartCoroutine(WarningSequence(_currTarget.transform));
        } else {
            // With no target, it turns at a wall in front before walking on.
            if (groundCheck.IsFrontFootBlocked()) {
                Flip();
            }
            Walk();
        }
    }

    protected IEnumerator WarningSequence(Transform targetTransform) {
        _currState = EnemyState.Warning;
        isWarning = true;
        float timeElapsed = 0f;
        // Each frame compares the horizontal gap with warningRange. Example: range 4 and a target
        // 3 ahead gives a delta of -1, so it backs up; a target 5 away gives +1, so it stops and
        // waits out the timer.
        while (timeElapsed < warningTimer) {
            if(targetTransform != null) { 
                var diffToTarget = targetTransform.position.x - transform.position.x;
                var distanceX = Mathf.Abs(diffToTarget);
                var warningDelta = distanceX - warningRange;
                var isFacingTarget = diffToTarget * (int)direction > 0;
                if(isFacingTarget && warningDelta < -0.1f) {
                    ResumeMovement();
                    BackUp();
                    CheckCliff();
                } else if (warningDelta > 0.1f) {
                    StopMovement();
                    anim.SetBool(kAnimTrigger_Walk, false);
                    yield return new WaitForSeconds(warningTimer - timeElapsed);
                    break;
                } else if (isStopMovement) {
                    anim.SetBool(kAnimTrigger_Walk, false);
                    yield return new WaitForSeconds(warningTimer - timeElapsed);
                    break;
                }
            }
            // If the target is gone, the loop simply runs out the timer.
            yield return null;
            timeElapsed += Time.deltaTime;
        }
        FinishWarning();
    }

    protected void FinishWarning() {
        ResetAllTriggers();
        isWarning = false;

        // Falls back to warningRange when no target remains.
        float attackRange = warningRange;
        if(_currTarget != null) {
            attackRange = Mathf.Abs(_currTarget.transform.position.x - base.transform.position.x);
        }
        StopMovement();
        isBackup = false;
        isAttacking = true;
        _attackCount = numAttacks;
        // Example: a distance of 4 gives 4 / 0.3 ≈ 13.3 units per second, or ≈ 26.7 when passing
        // through. The inspector value is replaced here.
        forwardSpeed = attackRange / attackAnimTime;
        if(attackThroughTarget) {
            forwardSpeed *= 2;
        }
        Charge();
    }

    protected void Walk() {
        if(_currState == EnemyState.Walking) {
            return;
        }
        _currState = EnemyState.Walking;
        ResetAllTriggers();
        if (anim != null) {
            anim.SetBool(kAnimTrigger_Walk, true);
        }
        ResumeMovement();
        ResetVars();
        isBackup = false;
        isAttacking = false;
    }

    protected void ResetAllTriggers() {
        anim.SetBool(kAnimTrigger_Backup, false);
        anim.ResetTrigger(kAnimTrigger_Charge);
        anim.ResetTrigger(kAnimTrigger_Attack);
    }

    protected override void HitUnAttackableObject() {
        // Backing into an obstacle stops it; when walking the base reaction applies; other states
        // ignore obstacles.
        if(_currState == EnemyState.BackingUp) {
            StopMovement();
            return;
        }
        
        if(_currState == EnemyState.Walking) {
            base.HitUnAttackableObject();
            return;
        }
    }

    protected override void CheckCliff() {
        if(!grounded) { 
            return;
        }
        if(_currState == EnemyState.BackingUp) {
			// Retreating with the back foot off the ground stops it at the ledge.
			if(!IsBackFootGrounded()) {
                StopMovement();
			}
		} else if(_currState == EnemyState.Walking) {
			base.CheckCliff();
		}
	}

    protected override void SeeFrontTargetIn(GameObject target) {
        // Front sightings count only while walking, and the aggro sound plays before the decision.
        if(_currState == EnemyState.Walking) {
            musicManager.PlayShot(sfxAggro, transform.position);
            AttackDecision();
        }
    }

    protected override void SeeRearTargetIn(GameObject target) {
        // Rear sightings reach the base handler only while walking.
        if(_currState == EnemyState.Walking) {
            base.SeeRearTargetIn(target);
        }
    }
}
