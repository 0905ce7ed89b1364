/*
 * Runs a flying enemy that hovers with gravity off at its starting height. It drops to walking
 * when knocked with a vertical force or when HP falls below healthSwitchPercent of maximum. A
 * vertical knockback grounds it and schedules ResumeFlying after responseTime, which glides it
 * back to originalY before it flies again. Once HP is under the threshold, Drop unsubscribes from
 * damage and leaves it walking. The looping fly sound is created in GroundCheck and started or
 * stopped by SetIsFlying.
 */
using System.Collections;
using UnityEngine;

public class EnemyBugCicadaFlying : EnemyGround
{
    public const string kAnimBool_Walk = "Walk";

    [Range(0, 1)]
    public float healthSwitchPercent = 0.5f;
    [FMODUnity.EventRef]
    public string sfxAttack = "event:/enemy/onisci_marsh/cicada_aggro";
    [FMODUnity.EventRef]
    public string sfxFlyingLoop = "event:/enemy/onisci_marsh/cicada_fly_lp";

    protected float originalY;
    protected int groundHealthThreshold;
    protected FMOD.Studio.EventInstance flyingLoop;
    bool isTweening;


    protected override void Start()
    {
        base.Start();
        originalY = transform.position.y;

        SetIsFlying(true);

        destructible.TakeDamageEvent += OnTakeDamage;

        // Example: maxHP 10 at 0.5 gives 5, so the cicada drops once HP is below 5.
        groundHealthThreshold = Mathf.RoundToInt(destructible.health.maxHP * healthSwitchPercent);
    }

    private void OnEnable()
    {
        if (musicManager != null)
        {
            // Reapplies the current mode so that the fly loop restarts after the object is enabled
            // again.
            SetIsFlying(_isFlying); // start sfxLoop if necessary
        }
    }

    private void OnDisable()
    {
        if (flyingLoop != null && MusicManager.S != null)
        {
            MusicManager.S.ReleaseEventInstance(flyingLoop);
            flyingLoop = null;
        }
    }

    protected void SetIsFlying(bool isFlying)
    {
        _isFlying = isFlying;
        foot.SetActive(!_isFlying);
        anim.SetBool(kAnimBool_Walk, !_isFlying);
        // Zero gravity holds it at its height while flying; foot and walk animation are only
        // active on the ground.
        rigidBody2D.gravityScale = _isFlying ? 0 : 1;

        if (flyingLoop != null)
        {
            if (_isFlying) { flyingLoop.start(); }
            else { flyingLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT); }
        }
    }

    protected override void GroundCheck()
    {
        if (!_isFlying)
        {
            base.GroundCheck();
        }
        else
        {
            if (flyingLoop == null)
            {
                flyingLoop = musicManager.GetEventInstance(sfxFlyingLoop);
                flyingLoop.start();
            }

            MusicManager.S.SetEventPosition(flyingLoop, transform.position);
        }

        // The shadow and the Ground animator bool are on only while walking and grounded.
        enemyShadow.enabled = (!_isFlying && grounded);
        anim.SetBool("Ground", enemyShadow.enabled);
    }

    protected void OnTakeDamage()
    {
        if (_isFlying && destructible.GetHP() < groundHealthThreshold)
        {
            Drop();
        }
    }

    public override void OffensiveKnockBack()
    {
        if (_isFlying && attackKnockBackForce.y != 0)
        {
            SetIsFlying(false);
            // Invoked by name, so the string must match the ResumeFlying method.
            Invoke("ResumeFlying", responseTime);
        }

        MusicManager.S.PlayShot(sfxAttack, transform.position);

        base.OffensiveKnockBack();
    }

    public override void DefensiveKnockBack(Vector2 force, Directions toward)
    {
        if (_isFlying && force.y != 0)
        {
            SetIsFlying(false);
            Invoke("ResumeFlying", responseTime);
        }

        base.DefensiveKnockBack(force, toward);
    }

    protected void ResumeFlying()
    {
        // if hp lower than threshold, drop from air, do not resume flying
        if (destructible.GetHP() < groundHealthThreshold)
        {
            Drop();
            return;
        }

        // Vertical velocity is cleared so that it stops rising or falling before flying again.
        Vector2 v = rigidBody2D.velocity;
        v.y = 0;
        rigidBody2D.velocity = v;


        // the ground might lower after a knock back, must return to the correct height
        if (transform.position.y != originalY)
        {
            // isTweening keeps overlapping knockbacks from starting two glides at once; the glide
            // turns flying back on when it ends.
            if (!isTweening)
            {
                StartCoroutine(ReturnToOriginalY());
            }
            return;
        }

        SetIsFlying(true);
    }

    protected IEnumerator ReturnToOriginalY()
    {
        isTweening = true;
        float startY = transform.position.y;
        float timeElapsed = 0;
        while (timeElapsed < responseTime)
        {
            yield return null;
            timeElapsed += Time.deltaTime;
            // t is clamped to 1 so the last frame lands exactly on originalY even if deltaTime
            // overshoots responseTime.
            float t = Mathf.Min(timeElapsed / responseTime, 1);
            Vector3 pos = transform.position;
            pos.y = Mathf.Lerp(startY, originalY, t);
            transform.position = pos;
        }

        SetIsFlying(true);
        isTweening = false;
    }

    protected void Drop()
    {
        // Unsubscribing means later damage can no longer call Drop, and ResumeFlying is the only
        // remaining path back to flying.
        destructible.TakeDamageEvent -= OnTakeDamage;
        SetIsFlying(false);
        originGravity = 1;
    }
}
