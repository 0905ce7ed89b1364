/*
 * A ground soldier that, when its front view field sees a target, stops, attacks and switches on
 * its flamethrower object. The attack ends once the field holds no targets, and Flip mirrors the
 * flamethrower along with the body.
 */
using UnityEngine;

public class EnemySoldierFlameThrower : EnemyGround
{
    public Transform flameThrower;
    public ActiveObject flameThrowerControl;

    protected override void Start()
    {
        base.Start();

        // This subscription lets targets leaving the front field end the attack.
        frontViewField.SeeTargetOutEvent += SeeFrontTargetOut;
    }

    protected override void Flip()
    {
        base.Flip();
        // Only an x scale of exactly 1 counts as unflipped; any other value mirrors the
        // flamethrower and rotates it 180 degrees.
        if (transform.localScale.x == 1)
        {
            flameThrower.localScale = new Vector3(1, 1, 1);
            flameThrower.localEulerAngles = new Vector3(0, 0, 0);
        }
        else
        {
            flameThrower.localScale = new Vector3(-1, 1, 1);
            flameThrower.localEulerAngles = new Vector3(0, 0, 180);
        }
    }

    protected override void Attack()
    {
        StopMovement();
        base.Attack();
        flameThrowerControl.ActiveTrigger();
    }

    protected override void FinishAttack()
    {
        ResumeMovement();
        base.FinishAttack();
        flameThrowerControl.DeactiveTrigger();
    }

    protected override void SeeFrontTargetIn(GameObject target)
    {
        if (!isAttacking)
            Attack();
    }

    protected void SeeFrontTargetOut(GameObject target)
    {
        // The attack ends only after the last target has left the field.
        if (frontViewField.targets.Count == 0)
            FinishAttack();
    }
}
