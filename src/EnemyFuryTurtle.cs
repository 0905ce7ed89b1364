/*
 * A ground enemy that hides when damaged and then enters a charged state. That state ends after
 * resetFuryTime seconds pass without another hit, or after furyAttackNnumbers charged attacks.
 * GetHit starts the StartCharge coroutine on the first damaging hit. While charged, each further
 * hit restarts the timer, and reaching furyRequiredHit stops the coroutine and ends hiding.
 * CheckAttack keeps attacking while charged or while targets remain, and AttackForward uses the
 * stronger furyAttackVector while charged. ResetFury restores the view field, the counters and
 * walking.
 */
using UnityEngine;
using System.Collections;

public class EnemyFuryTurtle : EnemyGround, IViewField {

    protected bool isCharge;
    public float shakePeriod= 0.1f;
    public Collider2D viewField;
    public Vector2 attackVector = new Vector2(2.0f, 1.0f);
    public Vector2 furyAttackVector= new Vector2(10.0f, 1.0f);
    public int furyRequiredHit;
    public int furyAttackNnumbers= 3;
    protected int currentHit;
    protected int furyAttackCounter;
    public float resetFuryTime;
    protected float currentTimer;
    
    //Encapsulate this method from original function so that any class with access to this ememy can cause it to get attacked
    public override void GetHit(DestructibleDamage collisionDestruct) {
        if (collisionDestruct.GetDamage() > 0) {
            if (!isCharge) {
                if (isAttacking) {
                    FinishAttack();
                }
                PlayAnimation("Walk", false);
                PlayAnimation("Hide", true);
                // Disabling the view field and clearing targets stops target events while hidden.
                // ResetFury enables the field again.
                viewField.enabled = false;
                targets.Clear();
                currentHit++;
                StartCoroutine("StartCharge");
            } else {
                currentHit++;
                // Zeroing currentTimer restarts the StartCharge countdown, so each further hit
                // lengthens the hidden time. With furyRequiredHit 3, hit one starts the charge and
                // hit three stops the coroutine. In that case isCharge stays true until
                // AttackForward's counter reaches furyAttackNnumbers.
                currentTimer = 0;
                if (currentHit == furyRequiredHit) {
                    PlayAnimation("Hide", false);
                    StopCoroutine("StartCharge");
                }
            }
        }
    }

    IEnumerator StartCharge() {
        StopMovement();
        isCharge = true;
            // currentTimer adds up frame time. A hit that zeroes it makes this loop wait the full
            // resetFuryTime again.
            while (currentTimer < resetFuryTime) {
                currentTimer += Time.deltaTime;
                yield return null;
            }
            ResetFury();
        PlayAnimation("Hide", false);
    }

	protected void CheckAttack() {
		// While charged, attacks continue even with no targets. Otherwise an empty list sends the
		// turtle back to walking.
		if (isCharge || targets.Count != 0) {
			Attack();
		} else {
            PlayAnimation("Walk", true);
            ResumeMovement();
            FinishAttack();
		}
	}

    public void AttackForward() {
        if (!isCharge) {
            DefensiveKnockBack(attackVector, direction);
        } else {
            DefensiveKnockBack(furyAttackVector, direction);
            furyAttackCounter += 1;
            // With the default of 3, the third charged AttackForward ends the fury through
            // ResetFury.
            if (furyAttackCounter == furyAttackNnumbers) {
                ResetFury();
            }
        }
    }

    void ResetFury() {
        isCharge = false;
        viewField.enabled = true;
        currentHit = 0;
        currentTimer = 0;
        furyAttackCounter = 0;
        ResumeMovement();
        PlayAnimation("Walk", true);
    }

    public void SeeTargetIn(int viewFieldNum, GameObject target) {
        TryAddTarget(target);
        if (!isAttacking) {
            StopMovement();
            PlayAnimation("Walk", false);
            Attack();
        }
    }

    public void SeeTargetOut(int viewFieldNum, GameObject target) {
        TryRemoveTarget(target);
    }
};
