/*
 * A ground enemy that attacks when a target enters its front view while the animator is in the
 * Move state. It stops, plays Suck and, after blowDelayTime, spawns a bubble that travels in its
 * facing direction. If it dies with health left, the base death runs at once. At zero health it
 * stops and plays Die instead, and animation events later call Explode to fire spikes all around
 * it and FinishExplode to run the base death.
 */
using UnityEngine;

using FMODUnity;

public class EnemyBlowBubbleFish : EnemyGround
{
    public GameObject bubble;
    public Transform blowAnchor;
    public float bubbleSpeed = 5f;
    public float bubbleExistTime = 10f;

    public float spikeSpeed;
    public float spikeExistTime = 5f;
    public GameObject spike;

    [Tooltip("On death, shoot X spike projectiles at evenly spaced angles from the center")]
    public int spikeCount = 12;

    public float blowDelayTime = 1.5f;

    [EventRef]
    public string sfxAttack = "event:/enemy/bubble_fish/attack";

    [EventRef]
    public string sfxExplosion = "event:/enemy/bubble_fish/explosion";

    protected bool _isExploding;
    protected Coroutine _bubbleCoroutine;

    int moveAnimatorStateID;

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        destructible.SetDeathCallback(OnDeath);

        moveAnimatorStateID = Animator.StringToHash("Move");
    }

    private void OnDeath()
    {

    }

    public override void Die()
    {
        // With health left, the base death runs now. At zero health, the explosion animation plays
        // first, and _isExploding keeps a second call from restarting it.
        if (destructible.health.currHP > 0) {
            base.Die();
        } else if (!_isExploding) {
            _isExploding = true;
            if (tdIndicator != null) {
                PoolManager.S.PutObject(PoolManager.S.enemyArrowIndicator, tdIndicator);
                tdIndicator = null;
            }
            StopMovement();
            anim.SetTrigger("Die");
        }

        // A pending bubble is cancelled in every case, so none spawns after death.
        if (_bubbleCoroutine != null) {
            StopCoroutine(_bubbleCoroutine);
            _bubbleCoroutine = null;
        }
    }

    // Anim events
    protected void FinishExplode()
    {
        base.Die();
    }

    // Anim Events
    protected void Explode()
    {
        Vector3 pos = transform.position;

        // Spikes are spaced evenly around the circle. With 12 spikes the step is 30°, giving
        // angles 0, 30 and so on up to 330.
        float rate = 360f / spikeCount;

        for (int i = 0; i < spikeCount; ++i)
        {
            GameObject spikeObject = Instantiate(spike, pos, Quaternion.identity) as GameObject;
            Projectile spikeBullet = spikeObject.GetComponent<Projectile>();
            float angle = i * rate;
            spikeBullet.SetBullet(Directions.RIGHT, angle, spikeSpeed);
            spikeBullet.SetExistTime(spikeExistTime);
        }

        musicManager.PlayShot(sfxExplosion, pos);
    }

    protected void CheckAfterAttack()
    {
        // Keeps attacking while anything is still in the front view; otherwise ends the attack.
        if (frontViewField.targets.Count > 0)
            Attack();
        else
            FinishAttack();
    }

    protected override void Attack()
    {
        isAttacking = true;

        StopMovement();
        anim.SetTrigger("Suck");
        _bubbleCoroutine = StartCoroutine(BlowBubble());
        musicManager.PlayShot(sfxAttack, blowAnchor.position);
    }

    protected override void FinishAttack()
    {
        // FinishAttack refuses to run while a bubble is still pending, so the enemy stays stopped
        // until a later call succeeds.
        if (_bubbleCoroutine != null) {
            Debug.LogWarning(Time.frameCount + " " + name + ": can't FinishAttack while blowing bubble");
            return;
        }

        isAttacking = false;
        ResumeMovement();
    }

    protected System.Collections.IEnumerator BlowBubble()
    {
        yield return new WaitForSeconds(blowDelayTime);

        anim.SetTrigger("Blow");

        GameObject bubbleGO = Instantiate(bubble, blowAnchor.position, Quaternion.identity) as GameObject;

        SnowflyBubble newBubble = bubbleGO.GetComponent<SnowflyBubble>();
        newBubble.SetSnowflyBubble(direction, bubbleSpeed, bubbleExistTime);
        // Clearing the handle is what allows FinishAttack to proceed.
        _bubbleCoroutine = null;
    }

    protected override void SeeFrontTargetIn(GameObject target)
    {
        if (isAttacking) {
            return;
        }
        
        AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);
        // Attacks start only from the Move state, so a target that enters during another animation
        // is ignored.
        if (stateInfo.shortNameHash != moveAnimatorStateID) {
            return;
        }
        
        Attack();
    }
}
