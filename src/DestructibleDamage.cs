/*
 * Describes a damage source that targets read when hit: its amount, element, type, crit chance and
 * hit modifiers. A status effect set through SetStatusEffect replaces the configured element in
 * every element check.
 */
using UnityEngine;

public class DestructibleDamage : Destructible {
    public bool isInstantDeath = false;
    public WeaponTypes weaponType;
    public int attackDamage;
    [HideInInspector]
    public int armorPen = 0;
    [Range(0, 100)]
    public int critChance = 0;
    public DamageElements damageElement;
    public DamageTypes damageType;

    [HideInInspector]
    public Vector2 knockBackForce = Vector2.zero;
    [HideInInspector]
    public float stunTime = 0f;
    [HideInInspector]
    public float stunRate = 0f;

    protected BaseStatusEffect _statusEffect;
    public bool overrideEffectRate {
        get { return _overrideEffectRate; }
    }
    protected bool _overrideEffectRate;

    public bool canBeBlocked = true;
    public int damageRangePercentage = 10;
    
    public DamageElements GetDamageElement() {
        if(_statusEffect != null)
            return _statusEffect.element;
        else
            return damageElement;
    }

    public bool IsDamageElementSet() {
        return (GetDamageElement() != 0);
    }

    public bool MatchesDamageElement(DamageElements otherElement) {
        DamageElements element = GetDamageElement();
        
        return ((otherElement & element) != 0);
    }

    /// <summary>
    /// True only when an element is set and none of its bits is in immuneElement. For example,
    /// element bits 0b010 against immunity 0b011 share a bit, so the result is false.
    /// </summary>
    public bool CanApplyDamageElement(DamageElements immuneElement) {
        DamageElements element = GetDamageElement();
        
        return (element != 0 && (immuneElement & element) == 0);
    }

    /// <summary>
    /// Virtual so subclasses can change how the amount is stored or computed. DestructibleBase
    /// reads it through GetDamage.
    /// </summary>
    public virtual void SetDamage(int damage) {
        attackDamage = damage;
    }

    public virtual int GetDamage() {
        return attackDamage;
    }

    public virtual void InteractEnvironmentObject() {
    }

    public void SetStatusEffect(BaseStatusEffect statusEffect) {
        _statusEffect = statusEffect;
    }

    /// <summary>
    /// DamageOnSpawn toggles this for its active window, and it is read back through
    /// overrideEffectRate.
    /// </summary>
    public void SetEffectRateOverride(bool overrideEffectRate) {
        _overrideEffectRate = overrideEffectRate;
    }
}
