/*
 * Heals nearby allies. Targets reported through the view-field callbacks are collected, and a
 * coroutine polls them once a second, starting a heal as soon as any tracked ally reports damage.
 * A heal stops the soldier, plays the float animation and particles, and pulses healTrigger on and
 * off. After the last pulse a cooldown blocks further heals until CDMagic resets the counter, and
 * losing every target mid-heal ends the heal early.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemySoldierMedic1 : EnemyGround, IViewField {

    public Collider2D healTrigger;

    public float healCDTime = 5f;
    public float healInterval;
    public float totalHealTime = 5f;
    /// <summary>
    /// Counts heal pulses in the current cycle and is compared against totalHealTime, so the
    /// default 5 gives five pulses. Only CDMagic resets it.
    /// </summary>
    protected int healCOunter = 0;

    protected bool canHeal = true;
    /// <summary>
    /// True while CheckEnemyHealth runs, so SeeTargetIn does not start a second copy.
    /// </summary>
    protected bool isCheckEnemyHealth = false;

    /// <summary>
    /// Allies among the current targets, kept next to the base targets list; destroyed entries are
    /// purged on each poll.
    /// </summary>
    protected List<DestructibleEnemy> enemyList = new List<DestructibleEnemy>();

    public ParticleSystem particleSystem;

    /// <summary>
    /// Polls while not attacking and targets remain. The first damaged ally triggers Attack, which
    /// sets isAttacking and so ends the loop at its next check; if Attack is refused during
    /// cooldown, polling carries on.
    /// </summary>
    IEnumerator CheckEnemyHealth() {
        isCheckEnemyHealth = true;
        while (!isAttacking && targets.Count != 0) {
            enemyList.RemoveAll(e => e == null);
            for (int i = 0; i < enemyList.Count; i++) {
                if(enemyList[i].IsGetDamage()) {
                    Attack();
                    isCheckEnemyHealth = false;
                    break;
                }
            }
            yield return new WaitForSeconds(1f);
        }
        isCheckEnemyHealth = false;
    }

    protected override void Attack() {
        // During cooldown the heal is refused and isAttacking stays false.
        if(!canHeal) {
            return;
        }
        isAttacking = true;
        StopMovement();
        PlayAnimation("Float");
        particleSystem.Play();
        // Started by name so FinishAttack can cancel it by name without holding a handle.
        StartCoroutine("StartHeal");
    }

    protected override void FinishAttack() {
        isAttacking = false;
        StopCoroutine("StartHeal");
        particleSystem.Stop();
        healTrigger.enabled = false;
        PlayAnimation("Land");
    }

    /// <summary>
    /// Each pass enables healTrigger for healInterval seconds, then disables it. Example:
    /// totalHealTime 5 and healInterval 0.5 give five pulses over 2.5 seconds, then a cooldown of
    /// healCDTime seconds.
    /// </summary>
    IEnumerator StartHeal() {
        while (healCOunter < totalHealTime) {
            healTrigger.enabled = true;
            healCOunter++;
            yield return new WaitForSeconds(healInterval);
            healTrigger.enabled = false;
        }
        canHeal = false;
        Invoke("CDMagic", healCDTime);
        FinishAttack();
    }

    protected void CDMagic() {
        canHeal = true;
        healCOunter = 0;
    }

    public void SeeTargetIn(int viewFieldNum, GameObject target) {
        bool wasAdded = TryAddTarget(target);
        // Work is done only when TryAddTarget reports the target as added.
        if (wasAdded) {
            var destructible = Destructible.TryGetDestructible(target) as DestructibleEnemy;
            if (destructible != null) {
                enemyList.Add(destructible);
            }
            if (!isAttacking && !isCheckEnemyHealth) {
                StartCoroutine("CheckEnemyHealth");
            }
        }
    }

    public void SeeTargetOut(int viewFieldNum, GameObject target) {
        TryRemoveTarget(target);
        // A polling ViewField reports its exit with a null target.
        var destructible = target != null ? Destructible.TryGetDestructible(target) as DestructibleEnemy : null;
        if (destructible != null) {
            enemyList.Remove(destructible);
        }
        // The heal is cut short once the last target leaves.
        if (isAttacking && targets.Count == 0) {
            FinishAttack();
        }
    }
}
