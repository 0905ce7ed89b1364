using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Weapon or projectile that deals charge-scaled damage, plays hit effects and disappears after its
/// allowed number of hits.
/// </summary>
public class DestructibleWeapon : DestructibleDamage {
    public GameObject fullChargeHitParticle;
    public ImpactAttackType objectType;
    public ImpactAttackSize objectSize;
    public string sfx_charge;
    /// <summary> The special attack damage caused by the full charge</summary>
    public int fullChargeDamage;
    /// <summary> The special attack type caused by the full charge</summary>
    public DamageTypes fullChargeEffect;
    /// <summary> The special attack knockback caused by the full charge</summary>
    [HideInInspector] public Vector2 fullChargeKnockBackForce;
    /// <summary> The special attack stun caused by the full charge</summary>
    [HideInInspector] public float fullChargeStunTime;
    protected bool isFullCharge;

    /// <summary> Whether the weapon should be destroyed when it hits a <ResourceMine>, NOT in "one hit resource destory" mode</summary>
    public bool oneHitResourceMines;

    /// <summary> For player weapons to check if it is destroyed when hit a target</summary>
    public bool destroyWhenHit;

    /// <summary>For player weapons, it does not disappear immediately after hit a target. However, if hit more than the "hitTimes", it will disappear.</summary>
    public int hitTimes;

    /// <summary>The damage type used when the weapon is not fully charged</summary>
    protected DamageTypes _originalDamageType;

    /// <summary>Allow dictionary object so that it adds factor to pick range sounds for the impact.</summary>
    protected Dictionary<string, float> _impactParams;
    public Transform weaponRoot;
    protected bool _isPooled;
    protected int _resetHitTimes;
    protected Action _destroyOverride;
    public bool isDestroyByGround = true;
    protected bool canAttack = true;
    protected List<GameObject> hitObjectList = new List<GameObject>();
    public bool canPassPortalDoor;
    protected int _currentDamage = -1;
    /// <summary>Event raised when this weapon hits a target</summary>
    public event Action GetHitEvent;
    protected override void Awake() {
        base.Awake();
        // Impact parameters are built once from the inspector values set at Awake.
        _impactParams = new Dictionary<string, float>() {
            {"type", (float)objectType},
            {"size", (float)objectSize},
            {"material", 0f},
        };

        // Full-charge damage is raised to at least the base damage, so charging never lowers
        // damage.
        if (fullChargeDamage < attackDamage) {
            fullChargeDamage = attackDamage;
        }

        if (destroyWhenHit) {
            // A destroy-on-hit weapon behaves as a single-hit weapon.
            hitTimes = 1;
        }
    }

    protected override void Start() {
        base.Start();

        if (weaponRoot == null) {
            weaponRoot = rootTransform;
        }

        if (Singleton<DamageManager>.Instance.isEquipmentColorEnabled && _equipmentColor == null) {
            _equipmentColor = weaponRoot.GetComponentInChildren<EquipmentColor>();
        }
        // Recorded in Start so SetChargeRate can restore the uncharged damage type after a full
        // charge.
        _originalDamageType = damageType;
    }

    /// <summary>
    /// Pooled weapons keep their configured hit count so OnEnable can restore it when they are
    /// reused.
    /// </summary>
    public void SetIsPooled(bool isPooled, Action destroyOverride) {
        _isPooled = isPooled;
        _destroyOverride = destroyOverride;
        // Must be called after hitTimes is final, because this value is what each reuse goes back
        // to.
        _resetHitTimes = hitTimes;
    }

    private void OnEnable() {
        // A reused pooled weapon starts attacking again with full hits and with the charge damage
        // cleared.
        if (_isPooled) {
            canAttack = true;
            hitTimes = _resetHitTimes;
            _currentDamage = -1;
        }
    }

    /// <summary>
    /// Returns % increase in damage to an enemy based on EquipmentColors from both
    /// the weapon and the enemy (this). If one doesn't have an EquipmentColor, will return percent 1.0.
    /// </summary>
    public float GetArmorPercentForEnemy(EquipmentColor enemyColor) {
        float percent = 1f;
        if (_equipmentColor != null) {
            percent = enemyColor.GetDamagePercent(_equipmentColor.colorType1, _equipmentColor.colorType2);
        }
        // Returns one minus the color damage percent; without a weapon color this is 0.
        return 1f - percent;
    }

    protected virtual void HitGround(GameObject collisionObject) {
        canAttack = false;
        DestroyObject();
    }

    protected virtual void PlayHitEffect(float time, ImpactAttackMaterial hitMaterial) {
        Vector2 locOffset = hitLocOffset;
        locOffset.x *= transform.lossyScale.x;
        Vector3 effectPos = transform.position + (Vector3)locOffset;

        if (!isFullCharge) {
            PoolManager.S.TryPlayPooledEffect(hitParticle, effectPos);
        } else {
            PoolManager.S.TryPlayPooledEffect(fullChargeHitParticle, effectPos);

            // Full-charge hits add the charge sound on top of the normal hit sound below.
            if (!string.IsNullOrEmpty(sfx_charge)) {
                    MusicManager.S.PlayShot(sfx_charge, effectPos);
            }
        }

        TryPlayHitSoundEffect(hitMaterial, effectPos);
    }

    protected void TryPlayHitSoundEffect(ImpactAttackMaterial hitMaterial, Vector3 effectPos)
    {
        // A fixed hit sound wins; otherwise the impact sound is chosen from weapon type and
        // surface material.
        if (!string.IsNullOrEmpty(sfx_hit))
        {
            MusicManager.S.PlayShot(sfx_hit, effectPos);
        }
        else
        {
            MusicManager.S.PlayImpactShot(objectType, hitMaterial, effectPos);
        }
    }

    public void RegisterCollisionRelay(CollisionRelay relay) {
        // Lets a child collider feed its trigger events into this weapon.
        relay.triggerEnterEvent += OnTriggerEnter2D;
        relay.triggerExitEvent += OnTriggerExit2D;
    }

    public void UnregisterCollisionRelay(CollisionRelay relay) {
        relay.triggerEnterEvent -= OnTriggerEnter2D;
        relay.triggerExitEvent -= OnTriggerExit2D;
    }

    protected override void OnTriggerEnter2D(Collider2D collider) {
        HandleTriggerEnter(collider);
    }

    public void HandleTriggerEnter(Collider2D collider) {
        // Once a weapon has spent its hits or hit the ground, later overlaps are ignored.
        if (!canAttack) { return; }
        var colObj = collider.gameObject;

        // Colliding with ground
        if (colObj.layer == Layers.Ground) {
            PlayHitEffect(.5f, MusicManager.S.GetImpactAttackMaterial(colObj.tag));
            // Ground still plays an effect when it does not destroy the weapon, and the check then
            // carries on.
            if (isDestroyByGround)
            {
                HitGround(colObj);
                return;
            }
        }

        // Found component with GetHit, so call it.
        IInteractive gotHit = colObj.GetComponent<IInteractive>();
        // An IInteractive target is handled instead of the destructible path and never uses up
        // hits.
        if (gotHit != null) {
            gotHit.GotTriggerin(this);
            PlayHitEffect(.5f, MusicManager.S.GetImpactAttackMaterial(colObj.tag));

            // Custom handling for ground case when someone took the ground Layer off.
            if (isDestroyByGround && !collider.isTrigger) {
                HitGround(colObj);
            }
            return;
        }

        //MUST BE LAST so GetHit is called first
        Destructible destruct = Destructible.TryGetDestructible(colObj);
        if (destruct != null) {
            // Prevent player weapon from damaging other heroes or building, not for the WeaponBart's mace
            if (gameObject.layer == Layers.PlayerWeapon)
            {
                // Player weapons never damage buildings or heroes.
                if (destruct is DestructibleBuilding || destruct is DestructibleHero)
                {
                    return;
                }
            }
            PlayHitEffect(.5f, MusicManager.S.GetImpactAttackMaterial(colObj.tag));
            var resourceMine = destruct as DestructibleInteractiveResourceMine;
            if (oneHitResourceMines == true && resourceMine != null) {
                // Resource mines are killed in one hit by forcing instant death for this call
                // only, then the old flag is restored.
                bool ID_bck = isInstantDeath;
                isInstantDeath = true;
                resourceMine.oneDamageMode = false;
                resourceMine.GotTriggerin(this);
                isInstantDeath = ID_bck;
            } else {
                destruct.GotTriggerin(this);
            }

            var interactive = destruct as DestructibleInteractive;
            // Targets that are not damageable by this weapon were still triggered but do not use
            // up a hit.
            if (interactive != null && !interactive.IsDamageableBy(this)) {
                //Don't attack things such as bounce pads that aren't meant to be damaged
                //from the weapon.
                return;
            }

            OnGetHit();
        }
    }

    protected void OnGetHit() {
        // Destruction is deferred until after GetHitEvent so listeners still see a live weapon.
        bool setLater = false;
        if (destroyWhenHit) {
            setLater = true;
        } else if (hitTimes > 0) {
            hitTimes--;
            // With hitTimes 3, the third counted hit brings it to 0 and destroys the weapon; 0
            // from the start means unlimited hits.
            setLater = hitTimes == 0;
        }
        // let the weapon to do things
        if (GetHitEvent != null) {
            GetHitEvent();
        }
        if (setLater) {
            canAttack = false;
            DestroyObject();
        }
    }

    /// <summary>
    /// Called when this hits vs or interactive stuff on the Environment Layer
    /// </summary>
    public override void InteractEnvironmentObject() {
        if (destroyWhenHit) {
            canAttack = false;
            DestroyObject();
        }
    }

    protected override void OnTriggerExit2D(Collider2D collider) {
        GameObject otherObj = collider.gameObject;
        Destructible destructible = Destructible.TryGetDestructible(otherObj);
        if (destructible != null) {
            destructible.GotTriggerOut(this);
        }
    }

    public virtual void SetChargeRate(float chargeRate, bool sweetSpot = false) {
        // Any charge rate of 1 or more counts as full charge and switches to the full-charge
        // damage type.
        isFullCharge = chargeRate >= 1f;
        damageType = isFullCharge ? fullChargeEffect : _originalDamageType;
        // Linear blend truncated to int: with attack 10, full 30 and rate 0.5 this gives 20.
        _currentDamage = (int)(attackDamage + (chargeRate * (fullChargeDamage - attackDamage)));
        if (sweetSpot) {
            // The sweet spot scales the blended damage and rounds it, e.g. 20 times 1.5 gives 30.
            _currentDamage = Mathf.RoundToInt(_currentDamage * Singleton<DamageManager>.Instance.sweetSpotMultiplier);
        }
        if ((fullChargeEffect & DamageTypes.DAMAGE_KNOCKBACK) != 0) {
            // Knockback is blended by the same rate; it moves from its current value, so repeated
            // calls compound.
            knockBackForce = knockBackForce + (chargeRate * (fullChargeKnockBackForce - knockBackForce));
        }
        if ((fullChargeEffect & DamageTypes.DAMAGE_STUN) != 0) {
            stunTime = fullChargeStunTime;
        }
    }

    public override void SetDamage(int damage) {
        _currentDamage = damage;
    }

    public override int GetDamage() {
        // -1 means no charge or override is set, so the base attack damage is used.
        return _currentDamage > -1 ? _currentDamage : attackDamage;
    }

    public virtual void WaitAndDestroy(float time) {
    }

    public virtual void DestroyObject() {
        PlayDieEffect();

        // Pooled weapons hand the object back through the override instead of being destroyed.
        if (_destroyOverride != null) {
            _destroyOverride();
        } else if (rootTransform != null) {
            
            Destroy(rootTransform.gameObject);
        }


    }

}
