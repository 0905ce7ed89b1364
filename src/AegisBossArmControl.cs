/*
 * Runs the boss arm swipe as a coroutine. It makes the boss head undamageable, fires the attack
 * animation trigger and waits attackTime seconds. It then turns both arm triggers off and lets the
 * head take damage again. The triggers start disabled and are switched on from outside through
 * SetCollidersEnabled, and both arm platforms start active.
 */
using UnityEngine;
using System.Collections;

public class AegisBossArmControl : MonoBehaviour
{
    public Collider2D rightArmTrigger;
    public Collider2D leftArmTrigger;

    public GameObject rightArmPlatform;
    public GameObject leftArmPlatform;

    public Animator animator;
    public AegisBossController bossControl;

    public string attackAnimTrigger = "attack";
    public string survivalModeAnimParam = "isSurvivalMode";
    public float attackTime = 2;

    void Start()
    {
        SetCollidersEnabled(false);
        SetPlatformsActive(true);
    }

    // coroutine triggered by boss controller
    public IEnumerator ArmSwipe(Transform ignore)
    {
        bossControl.SetIsDamageable(false);
        animator.SetTrigger(attackAnimTrigger);
        yield return new WaitForSeconds(attackTime);
        // Turns both triggers off once the swipe time ends, whatever state the animation left them
        // in.
        SetCollidersEnabled(false);
        bossControl.SetIsDamageable(true);
    }

    public void SetCollidersEnabled(bool enabled)
    {
        rightArmTrigger.enabled = enabled;
        leftArmTrigger.enabled = enabled;
    }

    public void SetPlatformsActive(bool active)
    {
        rightArmPlatform.SetActive(active);
        leftArmPlatform.SetActive(active);
    }
}
