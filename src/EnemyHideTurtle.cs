/*
 * A ground enemy that walks, backs away from a player close behind it, attacks targets in
 * attackViewField, and hides briefly when hit. Start subscribes to front-field exits, attack-field
 * entries and the shield's destruction, which kills the enemy through DisArm. Each movement update
 * re-runs MovementDecision unless attacking or hiding, then moves along _groundTangent. Once HP
 * falls to stopBackupHealth, GetHit disables the front view field and the shield, recolors the
 * enemy and stops reacting to later hits.
 */
using UnityEngine;

public class EnemyHideTurtle : EnemyGround {
    protected bool isBackup;
    protected bool isHiding;
    protected bool stopBackUp;
    public EnemyDestructibleShield shield;
    public bool willHide;
    public ViewField attackViewField;
    public float backUpSpeedH = 2.5f;
    public float warningRange = 3;
    public float defenseTimer = 1;
    public Color rageColor = Color.red;
    public Vector2 attackVector = new Vector2(5, 1);
    public int stopBackupHealth = 10;
    [FMODUnity.EventRef]
    public string attackSFX;
    [FMODUnity.EventRef]
    public string hideSFX;

    protected override void Start() {
        base.Start();
        frontViewField.SeeTargetOutEvent += SeeFrontTargetOut;
        attackViewField.SeeTargetInEvent += SeeAttackTargetIn;
        if (shield != null) {
            shield.ShieldDestroyedEvent += DisArm;
        }
    }

    override protected void UpdateEnemyMovement() {
        // The movement decision is made again every update except while attacking or hiding.
        if (!isAttacking && !isHiding)
            MovementDecision();

        if (!isMovementOverride) {
            Vector2 newVelocity = rigidBody2D.velocity;

            if (CanMoveForward()) {
                if (isBackup) {
                    // Backing up moves against _groundTangent, so it follows slopes at
                    // backUpSpeedH.
                    newVelocity = -backUpSpeedH * _groundTangent;
                } else {
                    newVelocity = speedH * _groundTangent;
                }
            } else if (!isSlidable) {
                newVelocity.x = 0;
            }

            if (grounded && isOnDiagonalPlatform) {
                newVelocity += antiSlopeVelocity;
            }

            rigidBody2D.velocity = newVelocity;
        }
        CheckMovementinWindfield();
    }

    public void AttackForward() {
        ApplyForce(attackVector, (int)direction);
    }

    protected void CheckAttack() {
        // The enemy attacks again only if it is not backing up and a target is still in
        // attackViewField; otherwise it returns to movement.
        if (!isBackup && attackViewField.targets.Count > 0) {
            Attack();
        } else {
            ResumeMovement();
            FinishAttack();
            MovementDecision();
        }
    }

    protected override void Attack() {
        base.Attack();
        MusicManager.S.PlayShot(attackSFX, this.transform.position);
    }

    protected override void HitUnAttackableObject() {
        rigidBody2D.velocity = Vector2.zero;
        // Walking into an obstacle turns the enemy around, while backing into one only ends the
        // backup.
        if (!isBackup) {
            justChangedDirection = false;
            Flip();
        } else {
            isBackup = false;
        }
    }

    public override void GetHit(DestructibleDamage collisionDestruct) {
        // The stopBackUp flag gates the whole method, so the rage change happens once. With
        // stopBackupHealth 10, the first hit that leaves HP at 10 or below triggers it.
        if (!stopBackUp) {
            if (!isAttacking && collisionDestruct.GetDamage() > 0 && willHide) {
                Hide();
            }
            if (destructible.GetHP() <= stopBackupHealth) {
                // With the front field off and empty, MovementDecision always chooses Walk from
                // here on.
                frontViewField.gameObject.SetActive(false);
                frontViewField.targets.Clear();
                stopBackUp = true;
                destructible.ChangeColor(rageColor);
                if (shield != null) {
                    shield.gameObject.SetActive(false);
                }

            }
        }
    }

    protected void MovementDecision() {
        // Only a Player-tagged closest target changes behaviour. A player behind within
        // warningRange makes the enemy back up. A player behind but farther away makes it idle if
        // the front foot is off ground, else walk. A player in front makes it idle. For example,
        // direction 1, dx -2 and warningRange 3 give backing up.
        if (frontViewField.targets.Count > 0) {
            GameObject target = frontViewField.GetClosestTarget();
            if (target.CompareTag("Player")) {
                //how is the player standing
                float dx = target.transform.position.x - transform.position.x;
                bool isPlayerBehind = dx * (int)direction < 0;
                if (isPlayerBehind) {
                    float distance = Mathf.Abs(dx);
                    if (distance <= warningRange) {
                        ResumeMovement();
                        BackUp();
                    } else if (!IsFrontFootGrounded()) {
                        Idle();
                    } else {
                        Walk();
                    }
                } else {
                    Idle();
                }
            } else {
                Walk();
            }
        } else {
            Walk();
        }
    }

    protected void Walk() {
        anim.SetBool("Backup", false);
        anim.SetBool("Walk", true);
        ResumeMovement();
        // Walking clears the override, backup and attacking flags, so it fully leaves any earlier
        // action.
        isMovementOverride = false;
        isBackup = false;
        isAttacking = false;
    }

    protected void BackUp() {
        anim.SetBool("Walk", false);
        anim.SetBool("Backup", true);
        isBackup = true;
    }

    public override void StopMovement() {
        base.StopMovement();
        anim.SetBool("Walk", false);
        anim.SetBool("Backup", false);
    }

    protected void Idle() {
        StopMovement();
    }

    protected void Hide() {

        // The enemy stays hidden for defenseTimer seconds. The hide sound plays on entering and
        // again in Unhide.
        Idle();
        if (anim != null) {
            anim.SetBool("Hide", true);
            
        }
        MusicManager.S.PlayShot(hideSFX, this.transform.position);
            
        isHiding = true;
        StopMovement();
        Invoke("Unhide", defenseTimer);
    }

    protected void Unhide() {
        if (anim != null) {
            anim.SetBool("Hide", false);
        }
        MusicManager.S.PlayShot(hideSFX, this.transform.position);
        isHiding = false;
        // After hiding, CheckAttack either attacks or resumes movement.
        CheckAttack();
    }

    protected void SeeAttackTargetIn(GameObject target) {
        // Entering targets are ignored while attacking, hiding or backing up.
        if (!isAttacking && !isHiding && !isBackup) {
            StopMovement();
            Attack();
        }
    }

    protected void SeeFrontTargetOut(GameObject target) {
        // The movement decision is re-run only when the last front target leaves.
        if (frontViewField.targets.Count == 0) {
            if (!isHiding) {
                MovementDecision();
            }
        }
    }

    public void DisArm() {
        Die();
    }


}
