/*
 * Wakes the eye laser once the animator first reaches a named state. After that, the next wave
 * start shows the laser, attaches the laser trigger to the KOBO NPC and starts a conversation.
 * Start hides both objects and starts polling. The coroutine then hooks the wave event, and the
 * handler detaches itself after one call.
 */
using System;
using System.Collections;
using UnityEngine;

public class Aegis : MonoBehaviour
{
    public Animator animator;
    public HazardSentryLaser laser;
    public AegisEyeLaserTrigger laserTrigger;
    public String eyeLasersEnabledAnimatorStateName;
    [ConversationID]
    public int eyeLasersEnabledConversationID;
    public String attackAnimTrigger = "Attack";
    
    private int eyeLasersEnabledAnimatorStateID;

    private void Start()
    {
        // Everything below needs the trigger assigned. Without it, the laser keeps its scene state
        // and no wave hook is made.
        if (laserTrigger != null)
        {
            laser.gameObject.SetActive(false);
            laserTrigger.gameObject.SetActive(false);
            eyeLasersEnabledAnimatorStateID = Animator.StringToHash(eyeLasersEnabledAnimatorStateName);
            // Only layer 0 is checked. A missing state logs a warning instead of polling forever.
            if (animator.HasState(0, eyeLasersEnabledAnimatorStateID))
            {
                StartCoroutine(EnableLaserTrigger());
            }
            else
            {
                Debug.LogWarning(name + ": animator does not have a state named " + eyeLasersEnabledAnimatorStateName + ", eye laser trigger will not be enabled");
            }
        }
    }

    private IEnumerator EnableLaserTrigger()
    {
        // Checks once per frame. The loop ends when the state is reached or the component is
        // disabled.
        while (this.enabled)
        {
            yield return null;
            var currStateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (currStateInfo.shortNameHash == eyeLasersEnabledAnimatorStateID) break;
        }

        var enemyLevel = EnemyLevelManager.S.enemyLevel;
        if (enemyLevel != null)
        {
            enemyLevel.WaveStartedEvent += FirstWaveWithLaserTriggerEnabled;
        }
    }

    private void FirstWaveWithLaserTriggerEnabled(int ignore)
    {
        var enemyLevel = EnemyLevelManager.S.enemyLevel;
        // Unsubscribing first means this runs only for the first wave started after the state was
        // reached.
        enemyLevel.WaveStartedEvent -= FirstWaveWithLaserTriggerEnabled;
        
        laser.gameObject.SetActive(true);
        var kobo = HeroManager.S.TryGetNPC(HeroTypes.KOBO);
        if (kobo != null)
        {
            var koboTransform = ((MonoBehaviour) kobo).transform;
            // Passing false and a zero local position puts the trigger exactly on KOBO. Without
            // that NPC, the trigger stays put and keeps its placeholder sprite.
            laserTrigger.transform.SetParent(koboTransform, false);
            laserTrigger.transform.localPosition = Vector3.zero;
            laserTrigger.placeholderSprite.enabled = false;
        }
        laserTrigger.gameObject.SetActive(true);
        
        DialogController.S.TryStartConversation(eyeLasersEnabledConversationID);
    }

    public void TriggerLaserAttack()
    {
        animator.SetTrigger(attackAnimTrigger);
    }

    public void ActivateLaser()
    {
        laser.ActiveTrigger();
    }

    public void DeactivateLaser()
    {
        laser.DeactiveTrigger();
    }
}
