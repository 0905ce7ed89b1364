/*
 * A ground enemy that turns to face a target seen behind it and charges at targets in front.
 * SeeRearTargetIn flips and disables the rear view field. It can flip back after FlipBackTime and
 * re-enables the rear field after FlipResponeTime plus FlipBackTime. SeeFrontTargetIn sets
 * isAttacking and calls Charge, and ChargeAttack clears isAttacking after applying the knockback.
 */
using UnityEngine;

public class EnemyMaskFlip : EnemyGround {
    public float FlipResponeTime;
    public float FlipBackTime;
    private bool freezeFlip;
    private Directions originDir;
    public Vector2 attackVector = new Vector2(5, 1);
    public EnemyDestructibleShield shield;
    [FMODUnity.EventRef]
    public string attackSFX;
    [FMODUnity.EventRef]
    public string maskDestroyedSFX;

    protected override void Start() {
        base.Start();
        if (shield != null) {
            shield.ShieldDestroyedEvent += DisArm;
        }
    }

    void FlipBack() {
        // The enemy flips back only if its direction still differs from the one saved before the
        // turn.
        if(originDir!=direction)
        Flip();

    }
    void UnfreezeFlip() {
        freezeFlip = false;
        rearViewField.gameObject.SetActive(true);
    }

    public void ChargeAttack() {
        anim.SetTrigger(kAnimParam_Attack);
        MusicManager.S.PlayShot(attackSFX, this.transform.position);
        ResumeMovement();
        DefensiveKnockBack(attackVector, direction);
        // Clearing isAttacking here lets the next front or rear sighting act again.
        isAttacking = false;
    }

    override protected void SeeRearTargetIn(GameObject target) {
        if (!freezeFlip && !isAttacking) {
            originDir = direction;
            Flip();
            freezeFlip = true;
            rearViewField.gameObject.SetActive(false);
		    // A FlipBackTime of zero keeps the new facing.
		    if (FlipBackTime != 0f) {
			    Invoke("FlipBack", FlipBackTime);
		    }
		    Invoke ("UnfreezeFlip", FlipResponeTime+ FlipBackTime );
        }
    }

    override protected void SeeFrontTargetIn(GameObject target) {
        if (!isAttacking) {
            isAttacking = true;
            Charge();
        }
    }


    public void DisArm() {
        Debug.Log("Mask destroyed");
        MusicManager.S.PlayShot(maskDestroyedSFX, this.transform.position);
    }
}
