/*
 * Charging enemy that, while any target stays in its front view field, repeatedly winds up a
 * charge, lunges through ChargeAttack and pauses responseTime seconds between lunges. The lunge
 * reuses DefensiveKnockBack with attackVector in the facing direction.
 */
using UnityEngine;
using System.Collections;

public class Enemy_ChargeAttack : EnemyGround {
    public Vector2 attackVector = new Vector2(5.0f, 1.0f);
    protected Coroutine _attackCoroutine;

    void OnDisable()
    {
        // Clearing the flag and handle lets a later front sighting start a fresh loop.
        isAttacking = false;
        if(_attackCoroutine != null) {
            StopCoroutine(_attackCoroutine);
            _attackCoroutine = null;
        }
    }

    public void ChargeAttack() {
        ResumeMovement();
        anim.SetTrigger(kAnimParam_Attack);
        DefensiveKnockBack(attackVector, direction);
        isAttacking = false;
    }

    protected IEnumerator AttackCoroutine() {
        while (frontViewField.targets.Count > 0) {
            isAttacking = true;
            Charge();
            // ChargeAttack clears isAttacking, which releases this wait.
            while (isAttacking) {
                yield return null;
            }
            yield return new WaitForSeconds(responseTime);
        }
        isAttacking = false;
        _attackCoroutine = null;
    }

    protected override void SeeFrontTargetIn(GameObject target) {
        if(_attackCoroutine == null) {
            _attackCoroutine = StartCoroutine(AttackCoroutine());
        }
    }
}
