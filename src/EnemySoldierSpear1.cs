/*
 * Spear soldier that attacks whenever a front target appears and keeps attacking while its front
 * view field holds targets. The lunge either applies meleeJumpSpeed as a force or, if that is
 * zero, moves at meleeMoveSpeed. A jumping attack ignores offensive knockback, and a rear sighting
 * that turns the soldier plays the aggro sound.
 */
using UnityEngine;

public class EnemySoldierSpear1 : EnemyGround {

    [FMODUnity.EventRef]
    public string sfxAggro = "event:/enemy/spear_soldier/aggro";

    [FMODUnity.EventRef]
    public string sfxAttack = "event:/enemy/spear_soldier/attack";

    public Vector2 meleeJumpSpeed;
    public float meleeMoveSpeed = 12f;

    protected void BeginMeleeAttack() {
        // A zero vector selects the ground dash instead of a jump.
        if(meleeJumpSpeed != Vector2.zero) {
            ApplyForce(meleeJumpSpeed, (int)direction);
        } else {
            SetSpeed(meleeMoveSpeed);
        }
    }

    public override void OffensiveKnockBack() {
        if(isAttacking && meleeJumpSpeed != Vector2.zero) {
            return;
        }
        base.OffensiveKnockBack();
    }

    public void CheckAttack() {
        // A disabled soldier ignores the call.
        if (!this.enabled) {
            return;
        }
        // Restores the speed changed by a dash lunge before deciding the next step.
        ResetSpeed();

        if (frontViewField != null && frontViewField.targets.Count > 0) {
            Attack();
        } else {
            FinishAttack();
        }
    }

    protected override void Attack() {
        base.Attack();
        StopMovement();

        musicManager.PlayShot(sfxAttack, transform.position);
    }

    protected override void FinishAttack() {
        base.FinishAttack();
        ResumeMovement();
    }

    protected override void SeeFrontTargetIn(GameObject target) {
        if(!isAttacking) {
            Attack();
        }
    }

    protected override void SeeRearTargetIn(GameObject target) {
        base.SeeRearTargetIn(target);
        // justChangedDirection is read after the base call, so the sound plays only when that call
        // turned the soldier.
        if(justChangedDirection) {
            musicManager.PlayShot(sfxAggro, transform.position);
        }
    }
}
