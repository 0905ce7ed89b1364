/*
 * Makes a walking enemy that answers a set number of hits, or a target in front, with a run of
 * fury attacks. GetHit counts hits outside an attack and calls Attack when furyRequiredHit is
 * reached. During an attack each CheckAttack call counts one attack step, and after
 * furyAttackNumbers steps the enemy stops, waits attackCooldown seconds, finishes, and attacks
 * again if a target is still in its front view field.
 */
using FMODUnity;
using System.Collections;
using UnityEngine;

public class EnemyDashTurtle : EnemyGround
{
    public int furyRequiredHit; 
    protected int currentHit;
    protected int furyAttackCounter;
    public int furyAttackNumbers = 3;
    public Vector2 attackVector = new Vector2(2f, 1f);
    public Vector2 furyAttackVector = new Vector2(10f, 1f);
    public float attackCooldown = 1.0f;

    [EventRef]
    public string sfxAttack = "event:/enemy/alligator/attack";

    public override void GetHit(DestructibleDamage collisionDestruct)
    {
        if (isAttacking)
            return;

        currentHit++;

        // With furyRequiredHit at 0 or 1, the first hit starts an attack.
        if (currentHit >= furyRequiredHit)
            Attack();
    }

    protected override void Attack() 
    {
        anim.SetBool("Hide", false);
        anim.SetBool("Walk", false);
        StopMovement();

        base.Attack();
    }

    protected override void FinishAttack()
    {
        // Both counters are cleared so the next attack starts from zero hits and steps.
        currentHit = 0;
        furyAttackCounter = 0;
        ResumeMovement();

        anim.SetBool("Walk", true);

        base.FinishAttack();
    }

    protected void CheckAttack()
    {
        if (!isAttacking)
            return;

        furyAttackCounter++;

        // Compared for equality, so the cooldown starts exactly on step furyAttackNumbers; for
        // example with 3, the first two steps only stop the enemy.
        if (furyAttackCounter == furyAttackNumbers)
        {
            rigidBody2D.velocity = Vector2.zero;
            StartCoroutine(AttackCooldown());
        }
        else
            StopMovement();
    }

    private IEnumerator AttackCooldown()
    {
        anim.SetBool(kAnimParam_Attack, false);

        yield return new WaitForSeconds(attackCooldown);
        FinishAttack();

        if (frontViewField.targets.Count > 0)
            Attack();
    }

    public void AttackForward()
    {
        // Pushes the enemy forward by furyAttackVector in its facing direction and plays the
        // attack sound at its position.
        ApplyForce(furyAttackVector, (int)direction);
        musicManager.PlayShot(sfxAttack, transform.position);
    }

    protected override void SeeFrontTargetIn(GameObject target)
    {
        if (!isAttacking)
        {
            Attack();
        }
    }
}
