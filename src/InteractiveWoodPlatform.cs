/*
 * Makes a wooden platform burn. A qualifying hit, or a direct CatchFire call, starts a fire effect
 * and a looping sound and tints the sprites black over burnTime. After spreadTime the fire spreads
 * to neighbouring platforms, and after disableColliderDelay the solid collider turns off. The
 * platform then fades out and either revives at full health after reviveTime or is destroyed.
 * Start stores the neighbour search box once. isBeenInteractive keeps a burning platform from
 * igniting again until ReviveWood clears it.
 */
using System.Collections;
using UnityEngine;

public class InteractiveWoodPlatform : DestructibleInteractive
{
    public Collider2D checkAdjacentCollider;
    public Collider2D platformCollider;

    public bool spreadFireToAdjacent = true;
    public bool autoRevive = true;
    public float reviveTime = 5f;
    public float burnTime = 3f;
    public float spreadTime = 1.5f;
    public float disableColliderDelay = 1f;
    
    [FMODUnity.EventRef] public string sfxBurnLoop = "event:/general/burn_loop";

    private Vector2 overlapPtA;
    private Vector2 overlapPtB;
    private SpriteRenderer[] spriteRenderers;
    protected FMOD.Studio.EventInstance torchSound;

    protected override void Start()
    {
        base.Start();
        
        // The registered death callback does nothing, so reaching zero HP leaves revival or
        // destruction to the burn coroutines.
        SetDeathCallback(IgnoreOnDeath);
        
        if (platformCollider == null)
        {
            // try finding the solid collider, assuming it is the only no-trigger collider on the platform
            Collider2D[] allColliders = GetComponentsInChildren<Collider2D>();
            // Takes the first non-trigger collider found on this object or its children.
            foreach (Collider2D col in allColliders)
            {
                if (!col.isTrigger)
                {
                    platformCollider = col;
                    break;
                }
            }
        }
        
        if (spreadFireToAdjacent)
        {
            if (checkAdjacentCollider != null)
            {
                // The check collider is enabled only while its bounds are read, because Unity
                // reports empty bounds for a disabled collider; it is turned off again afterwards.
                checkAdjacentCollider.enabled = true;
                overlapPtA = checkAdjacentCollider.bounds.min;
                overlapPtB = checkAdjacentCollider.bounds.max;
            }
            else if (platformCollider != null)
            {
                platformCollider.enabled = true;
                // The box is grown by one unit each way; for example, bounds (0,0) to (2,1) give a
                // search box from (-1,-1) to (3,2).
                overlapPtA = (Vector2)platformCollider.bounds.min - Vector2.one;
                overlapPtB = (Vector2)platformCollider.bounds.max + Vector2.one;
            }
            else
            {
                // Clearing the flag means CatchFire never starts SpreadFire.
                spreadFireToAdjacent = false;
                Debug.LogWarning(this + ": Can't spread fire if no collider is assigned");
            }
        }
        if (checkAdjacentCollider != null)
            checkAdjacentCollider.enabled = false;
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        LeanTween.cancel(gameObject);

        MusicManager m = MusicManager.S;
        // Releases the burn-loop instance, if one was created, when the platform is destroyed.
        if (m != null && torchSound != null)
        {
            m.ReleaseEventInstance(torchSound);
            torchSound = null;
        }
    }

    protected void IgnoreOnDeath()
    {
        // ignore any calls to this, interactives will be revived / destroyed
    }

    protected override void DoInteractive(DestructibleDamage damage)
    {
        CatchFire();
        base.DoInteractive(damage);
    }

    /// <summary>burned by fire</summary>
    public void CatchFire()
    {
        if (isBeenInteractive)
            return;
        isBeenInteractive = true;

        // Uses the assigned fire particle if there is one; otherwise it falls back to
        // CheckAttackSet with the FIRE element.
        if (fireParticle != null)
        {
            fireParticle.SetActive(true);
        }
        else
        {
            CheckAttackSet(DamageElements.FIRE);
        }

        if (!string.IsNullOrEmpty(sfxBurnLoop))
        {
            MusicManager m = MusicManager.S;
            torchSound = m.GetEventInstance(sfxBurnLoop);
            m.SetEventPosition(torchSound, transform.position);
            torchSound.start();
        }

        // burning turns the sprites black
        LTDescr tween = LeanTween.color(gameObject, Color.black, burnTime);
        // The tween targets the GameObject, and the update callback copies each colour to every
        // cached child sprite renderer.
        if (spriteRenderers.Length > 0)
        {
            tween.setOnUpdate(UpdateSpriteColor);
        }

        // turning to black lasts as long as burnTime, if can spread, start a 1.5s delay for the surround tiles to spread
        if (spreadFireToAdjacent)
        {
            StartCoroutine(SpreadFire());
        }

        // start a delay to disable the collider 1s later if it has one
        if (platformCollider != null)
        {
            StartCoroutine(DisableCollider());
        }

        // after burn time, hide the platform
        StartCoroutine(HideWood(burnTime));
    }

    public override void UpdateSpriteColor(Color color)
    {
        // Unity's null check is true for a destroyed component, so tween callbacks that arrive
        // after destruction stop here.
        if (this == null)
            return;
        foreach (SpriteRenderer sr in spriteRenderers)
        {
            if (sr != null)
                sr.color = color;
            else
                Debug.LogWarning(name + " null sprite renderer, " + spriteRenderers.Length);
        }
    }

    protected IEnumerator DisableCollider()
    {
        yield return new WaitForSeconds(disableColliderDelay);
        platformCollider.enabled = false;
    }

    protected IEnumerator HideWood(float delay)
    {
        // The start time is recorded so the non-revive branch can measure how long has passed.
        float startTime = Time.time;

        yield return new WaitForSeconds(delay);
        
        // stop any fire effects
        float fadeTime = 0.5f;
        if (fireParticle != null)
        {
            var particleSystems = fireParticle.GetComponentsInChildren<ParticleSystem>();
            PoolManager pm = PoolManager.S;
            foreach (ParticleSystem ps in particleSystems)
            {
                ps.Stop();
                // The fade lasts at least 0.5 s and is stretched to the longest particle lifetime,
                // so stopped particles can die out before the wood vanishes.
                fadeTime = Mathf.Max(fadeTime, pm.GetMaxLifetime(ps));
            }
        }
        
        // hide the interactive
        LTDescr tween = LeanTween.color(gameObject, Color.clear, fadeTime);
        if (spriteRenderers.Length > 0)
        {
            tween.setOnUpdate(UpdateSpriteColor);
        }

        // ALLOWFADEOUT lets the loop tail off instead of cutting off; the instance is released
        // only in OnDestroy.
        if (torchSound != null)
            torchSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        
        // don't proceed until the fade effect is done
        yield return new WaitForSeconds(fadeTime);

        // delay the duration needed to revive
        if (autoRevive)
        {
            // A reviveTime of zero or less revives the platform as soon as the fade ends.
            if (reviveTime > 0)
                yield return new WaitForSeconds(reviveTime);

            ReviveWood();
        }
        else
        {
            // Elapsed time already includes the burnTime wait plus fadeTime, so the remainder is
            // at most minus fadeTime; for example, burnTime 3 and fade 0.5 give 3.5 elapsed and
            // -0.5 remaining, and destruction follows at once.
            float timeElapsed = Time.time - startTime;
            float timeRemaining = burnTime - timeElapsed;
            if (timeRemaining > 0)
            {
                yield return new WaitForSeconds(timeRemaining);
            }
            
            Destroy(gameObject);
        }
    }

    protected void ReviveWood()
    {
        if (platformCollider != null)
            platformCollider.enabled = true;
        LTDescr tween = LeanTween.color(gameObject, Color.white, 0.5f);
        if (spriteRenderers.Length > 0)
        {
            tween.setOnUpdate(UpdateSpriteColor);
        }
        // Restores full health and clears the burnt flag so the next hit can ignite the platform
        // again.
        health.SetHP(health.maxHP);
        isBeenInteractive = false;
        // canActive is set true so the platform can be damaged again after reviving.
        canActive = true;
    }

    public override void GotTriggerin(DestructibleDamage collisionDestruct)
    {
        if (isBeenInteractive)
            return;

        // canActive holds the damage check only for the duration of this call and is always set
        // back to true afterwards.
        canActive = IsDamageableBy(collisionDestruct);
        if (canActive)
        {
            if (collisionDestruct.IsDamageElementSet())
                CheckAttackSet(collisionDestruct.GetDamageElement());
            // Damage is applied only while HP remains, but ignition depends on
            // isInteractiveTrigger, not on HP.
            if (health.currHP > 0)
                TakeDamage(collisionDestruct.GetDamage());
            if (isInteractiveTrigger)
                DoInteractive(collisionDestruct);
        }
        canActive = true;
    }

    private IEnumerator SpreadFire()
    {
        // prevent recursion
        spreadFireToAdjacent = false;

        // wait
        if (spreadTime > 0)
            yield return new WaitForSeconds(spreadTime);

        // search for adjacent interactive wood platform triggers
        bool queriesHitTriggersPrev = Physics2D.queriesHitTriggers;
        Physics2D.queriesHitTriggers = true;
        // This is the DamageManager's shared buffer, so its contents are read straight away before
        // anything else can overwrite it.
        Collider2D[] results = Singleton<DamageManager>.Instance.overlapResults;
        // Only colliders on this platform's own layer, inside the box saved in Start, are
        // returned.
        int numOverlaps = Physics2D.OverlapAreaNonAlloc(overlapPtA, overlapPtB, results, 1 << gameObject.layer);
        Physics2D.queriesHitTriggers = queriesHitTriggersPrev;

        // catch fire on adjacent interactives
        for (int i = 0; i < numOverlaps; i++)
        {
            InteractiveWoodPlatform wood = results[i].GetComponent<InteractiveWoodPlatform>();
            // A neighbour that is already burning returns early from CatchFire, so fire cannot
            // bounce back and forth.
            if (wood != null && wood != this)
                wood.CatchFire();
        }

        // allow spreading again once this platform revives
        spreadFireToAdjacent = true;
    }
}
