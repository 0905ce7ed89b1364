/*
 * A ground thief that throws boomerangs and keeps a target in front of it. It walks along the
 * ground tangent, charges when a target appears ahead, and backs up with its sprite flipped when
 * one appears only behind. After a back-up timer, CheckAfterAttack decides whether to charge
 * again, change stance or go back to walking. Every jumpAttackRate-th + 1 attack move is a jump
 * coroutine that holds movement until the thief lands again.
 */
using UnityEngine;
using System.Collections;

public class EnemyThiefBoomerang : EnemyGround {
    private const string kAnimTrigger_Backup = "BackUp";

    protected enum EnemyState {
        None,
        Walking,
        Warning,
        BackingUp,
        Charging,
        Attacking
    }

    public SpriteRenderer spriteRenderer;
    public Transform fireAnchor;
    public GameObject projectilePrefab;

    public float backupTimer = 1f;
    public int jumpAttackRate = 1;
    public Vector2 jumpVelocity;
    public float chargeTime = 0.5f;
    public float angularVelocity = 1080f;
    public float bulletSpeed;

    [FMODUnity.EventRef]
    public string sfxAggro = "event:/enemy/thief_chakram/aggro";
    [FMODUnity.EventRef]
    public string sfxAttack = "event:/enemy/thief_chakram/attack";

    protected bool isWalking = true;
    protected bool isBackup = false;
    protected int jumpCounter = 0;

    protected EnemyState _currState = EnemyState.None;

    protected override void Start() {
        base.Start();
        Walk();
    }

    protected override void UpdateEnemyMovement() {
        if (!isMovementOverride && !isStopMovement) {
            Vector2 velocity = rigidBody2D.velocity;

            if (CanMoveForward()) {
                // Moving forward replaces both velocity components, following the slope; when
                // blocked only x is cleared, unless the enemy can slide.
                velocity = speedH * _groundTangent;
            } else if (!isSlidable){
                velocity.x = 0;                
            }

            if (grounded && isOnDiagonalPlatform) {
                velocity += antiSlopeVelocity;
            }

            rigidBody2D.velocity = velocity;
        }

        CheckMovementinWindfield();
    }

    protected void BackUp() {
        _currState = EnemyState.BackingUp;

        isBackup = true;
        isWalking = false;

        ResumeMovement();

        // Only the sprite is flipped, so facing direction stays the same while it walks backwards.
        spriteRenderer.flipX = true;
        anim.SetBool(kAnimTrigger_Backup, true);
        Invoke("CheckAfterAttack", backupTimer);
    }

    protected void FinishBackUp() {
        isBackup = false;
        isWalking = true;
        spriteRenderer.flipX = false;
        anim.SetBool(kAnimTrigger_Backup, false);
    }

    protected override void Charge() {
        base.Charge();
        _currState = EnemyState.Charging;
        // Invoke treats kAnimParam_Attack as a method name, so its value must name a method on
        // this object.
        Invoke(kAnimParam_Attack, chargeTime);
    }

    protected virtual void AttackMove() {
        if (jumpAttackRate == 0) return;

        // Jumps on every (jumpAttackRate + 1)th call: with a rate of 2, calls one and two only
        // count and call three jumps; a rate of 0 never jumps.
        if (jumpCounter < jumpAttackRate) {
            jumpCounter++;
            return; 
        }

        _currState = EnemyState.Attacking;
        jumpCounter = 0;
        StartCoroutine(JumpCoroutine(jumpVelocity));
    }

    protected IEnumerator JumpCoroutine(Vector2 jumpVelocity) {
        isMovementOverride = true;
        // Fallback in case the landing is never seen; it is cancelled below when the jump
        // completes normally.
        Invoke("ResetVars", responseTime);

        _rigidbody.isKinematic = false;
        _rigidbody.velocity = jumpVelocity;

        // Waits first to leave the ground, then to land, so a jump that hasn't taken off yet isn't
        // mistaken for a landing.
        while (grounded) {
            yield return null;
        }

        while (!grounded) {            
            yield return null;
        }

        // in case player moves ON a steep slope
        if (isOnDiagonalPlatform && _currState != EnemyState.Walking) {
            StopMovement();
        }

        // Cancel then call directly so ResetVars runs exactly once, right at landing.
        CancelInvoke("ResetVars");
        ResetVars();
    }

    public virtual void Fire() {
        GameObject bullet = Instantiate(projectilePrefab, fireAnchor.position, Quaternion.identity);
        ProjectileBoomerang boomerang = bullet.GetComponent<ProjectileBoomerang>();
        boomerang.SetWeaponOwner(gameObject);

        ProjectileBoomerang.FlyBackType flyType = ProjectileBoomerang.FlyBackType.NORMAL;
        // Grounded throws use the UP fly-back types and airborne ones the DOWN types; while
        // backing up the side is chosen from the negated facing and the throw goes in the flipped
        // direction.
        if (isBackup) {
            if (-(int)direction < 0) {
                flyType = grounded ? ProjectileBoomerang.FlyBackType.UP_RIGHT : ProjectileBoomerang.FlyBackType.DOWN_RIGHT;
            } else {
                flyType = grounded ? ProjectileBoomerang.FlyBackType.UP_LEFT : ProjectileBoomerang.FlyBackType.DOWN_LEFT;
            }
            boomerang.SetBoomerang(flyType, DirectionUtil.Flip(direction), bulletSpeed);
        } else {
            if ((int)direction < 0) {
                flyType = grounded ? ProjectileBoomerang.FlyBackType.UP_RIGHT : ProjectileBoomerang.FlyBackType.DOWN_RIGHT;
            } else {
                flyType = grounded ? ProjectileBoomerang.FlyBackType.UP_LEFT : ProjectileBoomerang.FlyBackType.DOWN_LEFT;
            }
            boomerang.SetBoomerang(flyType, direction, bulletSpeed);
        }

        bullet.GetComponent<Rigidbody2D>().angularVelocity = angularVelocity;
        musicManager.PlayShot(sfxAttack, fireAnchor.position);
    }

    public void CheckAfterAttack() {
        bool hasTargetFront = frontViewField.targets.Count > 0;
        bool hasTargetBack = rearViewField.targets.Count > 0;

        // no target
        if (!hasTargetFront && !hasTargetBack) 
        {
            // No target on either side ends any back-up and returns to walking via FinishAttack.
            if (isBackup) {
                FinishBackUp();
            }

            FinishAttack();
            return;
        }

        // A target only behind starts a back-up (which schedules another check), a target only
        // ahead ends one; every case that reaches here charges again.
        if (!isBackup && !hasTargetFront && hasTargetBack) {
            BackUp();
        } else if (isBackup && hasTargetFront && !hasTargetBack) {
            FinishBackUp();
        }

        Charge();
    }

    protected override void FinishAttack() {
        base.FinishAttack();
        anim.SetBool("Charge", false);
        Walk();        
    }

    protected void Walk() {
        _currState = EnemyState.Walking;
        ResumeMovement();
        anim.SetBool(kAnimParam_Idle, false);

        isBackup = false;
        isWalking = true;
    }

    protected override void HitUnAttackableObject() {
        // Blocked while walking forward stops it; blocked while backing up ends the back-up; both
        // then turn around.
        if (!isBackup) {
            justChangedDirection = false;
            rigidBody2D.velocity = Vector2.zero;
        } else {
            FinishBackUp();
        }

        Flip();
    }

    protected override void SeeFrontTargetIn(GameObject target) {
        TryCharge();
    }

    protected override void SeeRearTargetIn(GameObject target) {
        // Rear targets only start a back-up from plain walking, not during a charge or attack.
        if (_currState == EnemyState.Walking) {
            BackUp();
        }
    }

    protected override void ApplyForce(Vector2 force, float xMultiplier) {
        // External forces are ignored on slopes.
        if (!isOnDiagonalPlatform) {
            base.ApplyForce(force, xMultiplier);
        }
    }

    public override void Land() {
        base.Land();
        TryCharge();
    }

    protected void TryCharge() {
        // Charges only from walking on the ground with a target ahead, so landing or a new
        // sighting can't restart a charge already under way.
        if (grounded && _currState == EnemyState.Walking && frontViewField.targets.Count > 0) {
            musicManager.PlayShot(sfxAggro, transform.position);
            Charge();
        }
    }
}
