using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMOD.Studio;
using FMODUnity;

/// <summary>
/// The javelin is thrown, then detonated by a second fire or on its own destruction, with an
/// optional delay and a fire trail.
/// </summary>
public class HeroWeaponExplosiveJavelin : HeroWeaponProjectile {

    public GameObject explosionFxPrefab;
    public float explosionDelay = 1.0f;
    public Shader whiteoutShader;
    public GameObject fireTrailFxPrefab;
    public DestructibleHazard fireTrailDamage;
    public float fireTrailDuration = 1.0f;

    [EventRef]
    public string sfxThrowLoop = "event:/weapon/zula/bomb_throw_loop";
    [EventRef]
    public string sfxRelease = "event:/weapon/clu/trap_xpl_set";

    protected bool isFireAnimationFinished;
    protected bool isAttackInputReleased;
    protected Projectile currProjectile;
    protected Coroutine _explodeCoroutine;
    protected EventInstance _sfxThrowLoop;

    protected GameObject _weaponSpriteRoot;

    protected override void Awake() {
        // Fire reads the damage from this component, so a prefab without it falls back to the
        // projectile's damage.
        if (explosionFxPrefab.GetComponentInChildren<ExplosionDamage>() == null) {
            Debug.LogError(name + " requires explosionFxPrefab to have the ExplosionDamage component. Please fix.");
        }
        base.Awake();
    }

    public override void SetControlHero(Hero targetHero) {
        base.SetControlHero(targetHero);

        // This weapon contains custom charge logic
        //    * Make sure this is properly disabled.
        useChargeAnimations = false;

        // Register for important animation events
        controlHero.fireAnimationFinishedEvent += OnFireAnimationFinished;
        // These subscriptions are removed in OnDestroy, so controlHero has to stay set until then.
        controlHero.attackInputUpEvent += OnAttackInputReleased;

        // Save off a ref to the weapon sprite attached to the hero
        if (controlHero is HeroClu) {
            _weaponSpriteRoot = (controlHero as HeroClu).weaponSpriteRoot;
        }
    }

    private void OnDestroy() {
        // The callback is cleared first so that destroying the projectile does not run
        // OnProjectileDestroyed again.
        if (currProjectile != null) {
            currProjectile.destroyedCallback = null;
            Destroy(currProjectile.gameObject);
            OnProjectileDestroyed(null);
            currProjectile = null;
        }

        if (_sfxThrowLoop != null) {
            MusicManager.S.ReleaseEventInstance(_sfxThrowLoop);
            _sfxThrowLoop = null;
        }

        _weaponSpriteRoot = null;
        controlHero.fireAnimationFinishedEvent -= OnFireAnimationFinished;
        controlHero.attackInputUpEvent -= OnAttackInputReleased;
    }

    public override void HoldFire() {
        // We always throw the same projectile, no need to worry about charging
        if (controlHero.isAttack == false && _explodeCoroutine == null && currProjectile == null) {
            controlHero.ExecuteAction();

            // /Reset our state flags    
            isFireAnimationFinished = false;
            isAttackInputReleased = false;
        }
    }

    protected void OnFireAnimationFinished() {
        isFireAnimationFinished = true;

        // Hide the weapon sprite until the javelin is thrown
        if (_weaponSpriteRoot != null) {
            _weaponSpriteRoot.SetActive(false);
        }

        // Release the javelin if we've let off the attack input.
        //   * The hero's fireweapon state has already been exited if this has been triggered,
        // so we need to let them know they need to go back into that state.
        if (isAttackInputReleased && currProjectile != null) {
            // The throw goes out only once both the animation has finished and the input is
            // released. Both handlers check for the pair, whichever comes last.
            controlHero.FireWeapon();
        }
    }

    protected void OnAttackInputReleased() {
        isAttackInputReleased = true;

        // If the fire animation has finished, and we haven't used up our projectile yet, fire it off
        if (isFireAnimationFinished && currProjectile != null) {
            controlHero.FireWeapon();
        }
    }

    public override void Fire(float curCharge, bool sweetSpot) {
        // Do nothing if we don't have a current projectile to explode, or if our explode coroutine 
        // is already running.
        if (currProjectile == null || _explodeCoroutine != null) {
            return;
        }

        // Instantly reload the console
        HeroClu clu = controlHero as HeroClu;
        // The cast assumes the hero is a HeroClu.
        clu.TryReload();

        DestructibleDamage preDest;
        ExplosionDamage ed = explosionFxPrefab.GetComponentInChildren<ExplosionDamage>();
        if (ed != null) {
            preDest = ed.explosionDamage;
        } else {
            ProjectileBoomerang_Lerp lerpProjectile = currProjectile as ProjectileBoomerang_Lerp;
            if (lerpProjectile != null) {
                preDest = lerpProjectile.forwardDestructible;
            } else {
                preDest = currProjectile.GetComponentInChildren<DestructibleWeapon>();
            }
        }

        // Damage is added only when full-charge damage exceeds the base. E.g. base 10, full 20 at
        // ratio 0.25 gives 10 plus the ceiling of 2.5, which is 13.
        int finalExplosionDamage = preDest.attackDamage;
        DestructibleWeapon preWep = preDest as DestructibleWeapon;
        if (preWep != null) {
            if (preWep.fullChargeDamage > preDest.attackDamage) {
                float chargeRatio = curCharge / fullChargeTime;
                finalExplosionDamage += Mathf.CeilToInt(chargeRatio * (preWep.fullChargeDamage - preDest.attackDamage));
            }
        }

        if (_sfxThrowLoop != null) {
            _sfxThrowLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        MusicManager.S.PlayShot(sfxRelease, controlHero.transform.position);
        if (explosionDelay > 0) {
            _explodeCoroutine = StartCoroutine(DelayedExplosion(finalExplosionDamage));
        } else {
            ExplodeJavelin(finalExplosionDamage);
        }
    }

    public override void CancelAttack() {
        base.CancelAttack();
        // Cancelling detonates a javelin in the air with zero charge.
        Fire(0f, false);
    }

    public override void FireProjectile() {
        // Set up and start our throw loop sound
        if (_sfxThrowLoop == null) {
            _sfxThrowLoop = MusicManager.S.GetEventInstance(sfxThrowLoop);
        }

        MusicManager.S.SetEventPosition(_sfxThrowLoop, controlHero.transform.position);
        _sfxThrowLoop.start();

        // Throw the javelin
        GameObject bullet = InstantiateAmmoPrefab();
        // The hero's aim plus a deviation from GetFireAngleDeviation.
        float fireAngle = controlHero.fireAngle + GetFireAngleDeviation(); ;
        currProjectile = bullet.GetComponent<Projectile>();
        currProjectile.SetBullet(controlHero.direction, fireAngle, bulletSpeed);
        // The javelin lives until it is detonated or destroyed, never by timeout.
        currProjectile.SetExistTime(float.MaxValue); // never die in the sky
        currProjectile.fadeOutDuration = -1.0f;
        // Destruction from any other cause detonates the javelin through this callback.
        currProjectile.destroyedCallback = OnProjectileDestroyed;

        AddProjectileFireParticle(0f, fireAngle);
    }

    protected IEnumerator DelayedExplosion(int currExplosionDamage) {
        SpriteRenderer renderer = currProjectile.GetComponent<SpriteRenderer>();
        renderer.material.shader = whiteoutShader;

        // Hides the attached stamina resource while the javelin whites out.
        ResourceStaminaBow rsb = currProjectile.GetComponentInChildren<ResourceStaminaBow>();
        if (rsb != null) {
            rsb.gameObject.SetActive(false);
        }

        // Smoothly whiteout the sprite
        float timeElapsed = 0.0f;
        while (timeElapsed < explosionDelay) {

            // Abort the coroutine if the projectile is gone. This can happen when the Clu hits the "hold"
            // input while the javelin is already thrown. This one happens when he hits the fire input, and
            // his weapon sprite starts the detach animation, but his input events happen so fast that he 
            // hits the "hold" input before the javelin has actually been thrown and the weapon sprite
            // has called setactive on the javelin's game object.
            if (currProjectile == null) {
                yield break;
            }

            // Whiteout goes from 0 to 1 over explosionDelay; e.g. halfway through a 1 second delay
            // it is 0.5.
            float whiteout = timeElapsed / explosionDelay;
            renderer.material.SetFloat("_WhiteoutAmount", whiteout);
            yield return null;
            // Time is added after the yield, so the first frame always shows 0.
            timeElapsed += Time.deltaTime;
        }

        // The projectile can be gone by the end of the delay, so it is checked again before
        // exploding.
        if (currProjectile != null) {
            ExplodeJavelin(currExplosionDamage);
        }

        _explodeCoroutine = null;
    }

    /// <summary>
    /// A damage of zero or less keeps the damage already on the explosion prefab.
    /// </summary>
    protected void ExplodeJavelin(int overrideExplosionDamage = 0) {

        // Drop a pool hazard at the place of explosion
        Vector3 pos = currProjectile.transform.position;

        // Instantiate and cleanup the impact damage
        GameObject impactFx = Instantiate(explosionFxPrefab, pos, Quaternion.identity) as GameObject;
        float time = PoolManager.S.TryGetEffectDuration(explosionFxPrefab);
        // The effect is destroyed after the duration reported by PoolManager for this prefab.
        Destroy(impactFx, time);

        // We need to delete the original projectile 
        Destroy(currProjectile.gameObject);

        // If an override value for explosion damage is set (ie it's a 
        // spire-charged pre-detonated javelin), set our value properly.
        ExplosionDamage fxEd = impactFx.GetComponentInChildren<ExplosionDamage>();
        if (overrideExplosionDamage > 0) {
            fxEd.explosionDamage.attackDamage = overrideExplosionDamage;
        }

        // Drop off the hazard prefab
        if (fireTrailFxPrefab != null && fireTrailDamage != null) {
            GameObject fireTrailFx = Instantiate(fireTrailFxPrefab, pos, Quaternion.identity) as GameObject;
            GameObject fireTrailCol = Instantiate(fireTrailDamage.gameObject, pos, Quaternion.identity) as GameObject;
            fireTrailCol.SetActive(true);
            Destroy(fireTrailFx, fireTrailDuration);
            Destroy(fireTrailCol, fireTrailDuration);
        }

        if (_sfxThrowLoop != null) {
            _sfxThrowLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        // If the weapon sprite is deactivated, turn it back on
        if (_weaponSpriteRoot != null) {
            _weaponSpriteRoot.SetActive(true);
        }

        // Cleared last because every step above reads currProjectile.
        currProjectile = null;
    }

    protected void OnProjectileDestroyed(Projectile projectile) {
        if (currProjectile != null) {

            // The countdown is stopped so it does not explode a second, later javelin.
            if (_explodeCoroutine != null) {
                StopCoroutine(_explodeCoroutine);
                _explodeCoroutine = null;
            }

            // No explosion is spawned while the game shuts down.
            if (!GameManager.isShuttingDown) {
                ExplodeJavelin();
            }
            currProjectile = null;
        }
    }
}
