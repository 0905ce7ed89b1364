/*
 * A ground enemy that cycles between walking and blowing wind, with blowTimeCounter timing both
 * phases. After blowRate seconds it stops and plays Suck. Blow, called from elsewhere, then
 * switches on blowField and counts blowTime. StopBlow switches the field off, restarts the wait
 * and resumes movement a second later. Flip re-aims the wind field to match the facing.
 */
using UnityEngine;
using System.Collections;

public class EnemyBlowFish: EnemyGround
{
    public WindField blowField;
    public float blowRate = 3f;
    public float blowTime = 1f;

    protected float blowTimeCounter;
    protected bool isBlowing;

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        StartCoroutine("StartBlowCounter");
    }

    private IEnumerator StartBlowCounter()
    {
        // Suck sets isBlowing, which ends this loop on its next check. The counter is not reset
        // until Blow runs.
        while (!isBlowing)
        {
            blowTimeCounter += UnityEngine.Time.deltaTime;
            if (blowTimeCounter > blowRate)
            {
                Suck();
            }

            yield return null;
        }
    }

    private IEnumerator StopBlowCounter()
    {
        while (isBlowing)
        {
            // The counter was reset by Blow, so this phase measures time from the start of the
            // blow.
            blowTimeCounter += UnityEngine.Time.deltaTime;
            if (blowTimeCounter > blowTime)
            {
                StopBlow();
            }

            yield return null;
        }
    }

    private void Suck()
    {
        isStopMovement = true;
        anim.SetTrigger("Suck");
        isBlowing = true;
    }

    public void Blow()
    {
        blowTimeCounter = 0;
        anim.SetBool("Blow", true);
        blowField.SetActive(true);
        StartCoroutine("StopBlowCounter");
    }

    private void StopBlow()
    {
        blowTimeCounter = 0;
        isBlowing = false;
        anim.SetBool("Blow", false);
        blowField.SetActive(false);
        // Movement comes back one second after the wind stops, while the wait for the next blow
        // has already begun.
        StartCoroutine("StartBlowCounter");
        Invoke("ResumeMovement", 1f);
    }

    protected override void Flip()
    {
        base.Flip();

        // The wind always points the way the enemy now faces, with a fixed strength of 10.
        Directions blowDir = direction == Directions.RIGHT ? Directions.RIGHT : Directions.LEFT;
        Vector2 blowForce   = direction == Directions.RIGHT ? new Vector2(10f, 0f) : new Vector2(-10f, 0f);
        blowField.ResetWindField(blowDir, blowForce);
    }

    public override void Die()
    {
        base.Die();

        this.PlayAnimation("Die");
    }
}
