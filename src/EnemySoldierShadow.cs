/*
 * Claw soldier that hides in blood, where it is invincible and on the EnemyIgnore layer, and
 * surfaces when something enters showUpViewField. Emerge and Burrow are transition coroutines that
 * wait for the animator to reach Idle or BloodIdle. _transitionCoroutine keeps only one of them
 * running and blocks charging in the meantime. Once surfaced, DelayNextAction charges a front
 * target, turns and charges a rear one, or walks for hideDelay seconds and burrows again. A charge
 * winds up for chargeTime before the attack, and CheckAttack ends the attack and restarts the
 * decision loop.
 */
using UnityEngine;
using System.Collections;

public class EnemySoldierShadow : EnemyGround
{
    [FMODUnity.EventRef]
    public string sfxAttack = "event:/enemy/claw_soldier/attack";
    [FMODUnity.EventRef]
    public string sfxBurrow = "event:/enemy/claw_soldier/burrow";
    [FMODUnity.EventRef]
    public string sfxEmerge = "event:/enemy/claw_soldier/emerge";

    private const string kAnimBool_Walk = "Walk";
    private const string kAnimBool_InBlood = "InBlood";

    public float chargeTime;
    public float chargeMovementSpeed = 12f;
    public float hideDelay = 1f;
    public ViewField showUpViewField;

    protected int kAnimatorStateIdle;
    protected int kAnimatorStateBloodIdle;

    /// <summary>
    /// Starts true, so Awake puts the soldier into blood from the outset.
    /// </summary>
    protected bool _isInBlood = true;

    /// <summary>
    /// Non-null while Emerge or Burrow runs; ShowUp, Hide and Charge all check it.
    /// </summary>
    protected Coroutine _transitionCoroutine;
    /// <summary>
    /// Keeps to a single DelayNextAction loop; Emerge and CheckAttack both check it before starting
    /// one.
    /// </summary>
    protected Coroutine _delayNextActionCoroutine;

    protected override void Awake() {
        base.Awake();
        SetIsInBlood(_isInBlood);
        showUpViewField.SeeTargetInEvent += SeeShowUpTargetIn;

        // State hashes compared against shortNameHash in the transition loops.
        kAnimatorStateIdle = Animator.StringToHash(kAnimParam_Idle);
        kAnimatorStateBloodIdle = Animator.StringToHash("BloodIdle");
    }

    protected override void UpdateEnemyMovement() {
        // Turns around at a wall in front instead of walking into it.
        if(groundCheck.IsFrontFootBlocked())
        {
            Flip();
        }
        base.UpdateEnemyMovement();
    }

    protected void SetIsInBlood(bool isInBlood) {
        _isInBlood = isInBlood;
        anim.SetBool(kAnimBool_InBlood, isInBlood);
        // The root object and the body collider's object switch layer together with the
        // invincibility flag.
        int layer = isInBlood ? Layers.EnemyIgnore : Layers.Enemy;
        gameObject.layer = layer;
        bodyCollider.gameObject.layer = layer;
        destructible.isInvincible = isInBlood;
    }

    protected void ShowUp() {
        if(_transitionCoroutine == null) {
            _transitionCoroutine = StartCoroutine(Emerge());
        }
    }

    protected IEnumerator Emerge() {
        SetIsInBlood(false);
        MusicManager.S.PlayShot(sfxEmerge, transform.position);
        StopMovement();
        int currState = -1;
		// Starting at -1 makes the loop wait at least one frame before reading base-layer state
		// each frame until Idle.
		while(currState != kAnimatorStateIdle) {
			yield return null;
			currState = anim.GetCurrentAnimatorStateInfo(0).shortNameHash;
		}
        // Cleared before the next-action loop starts, so Charge is no longer refused.
        _transitionCoroutine = null;
        if (_delayNextActionCoroutine == null) {
            _delayNextActionCoroutine = StartCoroutine(DelayNextAction());
        }
    }

    protected IEnumerator DelayNextAction() {
        int currState = -1;
		// Waits for Idle again, which also covers the start from CheckAttack right after an
		// attack.
		while (currState != kAnimatorStateIdle) {
            yield return null;
			currState = anim.GetCurrentAnimatorStateInfo(0).shortNameHash;
		}
        float timeElapsed = 0f;
        // Runs each frame until a charge sets isAttacking or the soldier hides.
        while (!isAttacking) {
            if (frontViewField.targets.Count > 0) {
                Charge();
                break;
            } else if (rearViewField.targets.Count > 0) {
                Flip();
                Charge();
                break;
            } else {
                if (timeElapsed < hideDelay) {
                    // Walk is set only on the first frame of the countdown.
                    if (timeElapsed == 0f) {
                        anim.SetBool(kAnimBool_Walk, true);
                    }
                    if (isStopMovement) {
                        ResumeMovement();
                    }
                    yield return null;
                    timeElapsed += Time.deltaTime;
                } else {
                    // Example: with hideDelay 1, about one second of walking with neither field
                    // holding a target leads to burrowing.
                    Hide();
                    break;
                }
            }
        }
        _delayNextActionCoroutine = null;
    }

    protected void Hide() {
        if (_transitionCoroutine == null) {
            _transitionCoroutine = StartCoroutine(Burrow());
        }
    }

    protected IEnumerator Burrow() {
        anim.SetBool(kAnimBool_Walk, false);
        MusicManager.S.PlayShot(sfxBurrow, transform.position);
        SetIsInBlood(true);
        StopMovement();
        int currState = -1;
		while(currState != kAnimatorStateBloodIdle) {
			yield return null;
			currState = anim.GetCurrentAnimatorStateInfo(0).shortNameHash;
		}
        _transitionCoroutine = null;
        // A target still in the show-up field makes it surface again at once; otherwise it moves
        // on while buried.
        if(showUpViewField.targets.Count > 0) {
            ShowUp();
        } else {
            ResumeMovement();
        }
    }

    protected override void Charge() {
        // Refused during a transition or an ongoing attack.
        if(_transitionCoroutine != null || isAttacking) {
            return;
        }
        isAttacking = true;
        anim.SetBool(kAnimBool_Walk, false);
        anim.SetTrigger("Charge");
        StopMovement();
        // After chargeTime seconds, calls by name the method named by kAnimParam_Attack.
        Invoke(kAnimParam_Attack, chargeTime);
    }

    protected override void Attack() {
        anim.SetBool(kAnimParam_Attack, true);
        isAttacking = true;
        MusicManager.S.PlayShot(sfxAttack, transform.position);
    }

    protected void GenerateMelee() {
        // Raises speed to chargeMovementSpeed for the lunge; CheckAttack restores it with
        // ResetSpeed.
        SetSpeed(chargeMovementSpeed);
    }

    /// <summary>
    /// Ends the attack and starts the next-action loop unless one is already running.
    /// </summary>
    public void CheckAttack() {
        ResetSpeed();
        FinishAttack();
        if (_delayNextActionCoroutine == null) {
            _delayNextActionCoroutine = StartCoroutine(DelayNextAction());
        }
    }

    protected void SeeShowUpTargetIn(GameObject target) {
        // Only a buried soldier reacts; a surfaced one acts through its front and rear fields.
        if(_isInBlood) {
            ShowUp();
        }
    }

    protected override void SeeFrontTargetIn(GameObject target) {
        // While buried, front sightings are ignored, and the base handler is never called.
        if(!_isInBlood ) {
            Charge();
        }
    }
}
