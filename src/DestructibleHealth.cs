using System;
using UnityEngine;

using System.Collections;

/// <summary>
/// A destructible backed by a Health component, adding hit flashing, short invincibility after a
/// hit and a single death pass.
/// </summary>
public class DestructibleHealth : Destructible {
    /// <summary> A reference to this object's <Healht> component</summary>
    public Health health;
    public float invincibleTime;
    /// <summary>
    /// Set once on death so CheckDie never runs its death steps twice while the die particles are
    /// still playing.
    /// </summary>
    [HideInInspector] public bool isDie; // for prevent double destroy, because after 0.5s particle haven't done

    public SpriteRenderer entitySprite;
    protected Color spriteOriginColor;
    public Transform objectRoot;
    protected Coroutine _invincibleCoroutine;
    protected bool _isInvincible;

    /// <summary> An event triggered when the health of this entity changes value (increase or decrease).</summary>
    public event Action hpChangedEvent;

    /// <summary> Indicates whether this destructible entity will change its color once it is damaged by an enemy attack or enemy weapon.</summary>
    protected bool flashDamageColor = true;

    /// <summary> the duration of the destructible entity changing to damage color</summary>
    protected float changeColorDuration = 0.1f;

    /// <summary> The Color taken on to represent the destructible entity taking damage</summary>
    public Color damageColor = Color.red;

    protected override void Awake()
    {
        base.Awake();

        // A clear damage color would make the flash invisible, so it falls back to red.
        if (damageColor == Color.clear)
        {
            Debug.LogWarning(this + ": damageColor is clear; defaulting to red. Please fix.");
            damageColor = Color.red;
        }

        // Root
        if (objectRoot == null)
        {
            objectRoot = transform;
        }

        // Body Sprite
        if (entitySprite == null)
        {
            // Falls back to the first SpriteRenderer under the root; entitySprite may still be
            // null if none exists.
            entitySprite = objectRoot.GetComponentInChildren<SpriteRenderer>();
        }

        if (entitySprite != null)
        {
            // Stored so flashes and ResetColor can return to the sprite's starting tint.
            spriteOriginColor = entitySprite.color;
        }
    }

    protected override void Start()
    {
        base.Start();
        // Subscribed in Start, so the Health component must be assigned before Start runs.
        health.hpIncreasedEvent += OnHealthIncreased;
        health.hpDecreasedEvent += OnHealthDecreased;
    }


    /// <summary>
    /// Get rid of this destructible object
    /// </summary>
    public void GotDestroy()
    {
        // Deals max HP as damage; the temporary post-hit invincibility is lifted first so it still kills.
        if (_invincibleCoroutine != null)
        {
            _isInvincible = false;
        }
        TakeDamage(health.maxHP);
    }

    /// <summary>
    /// Deal damage to entity
    /// </summary>
    /// <param name="damage">The incoming damage taken by this <Destructible></param>
    public virtual void TakeDamage(int damage)
    {
        // While invincible the hit is dropped entirely: no effect, no HP change, no event.
        if (_isInvincible)
        {
            return;
        }

        _lastDamageTime = Time.time;
        PlayHitEffect();

        // Health is lowered through AddHP with a negative value, which raises hpDecreasedEvent and
        // shows the damage text.
        health.AddHP(-damage);

        // Only trigger temp invincibility if still alive
        if (health.currHP > 0 && invincibleTime > 0 && _invincibleCoroutine == null)
        {
            _invincibleCoroutine = StartCoroutine(TemporaryInvincibility(invincibleTime));
        }

        hpChangedEvent?.Invoke();

        // Runs after listeners are told about the change, so they see the new HP before death
        // handling.
        CheckDie();
    }

    /// <summary>
    /// Choose between damaging the object and causing an instant death based on the projectile affecting the <DestructuctibleHealth>
    /// </summary>
    /// <param name="collisionDestruct">The interactor (projectile) that takes damage otherwise causes an instant death (by default).</param>
    public override void GotTriggerin(DestructibleDamage collisionDestruct)
    {
        // Ignore damage if invincible
        if (_isInvincible || NotEnoughTimeSinceLastDamage())
        {
            return;
        }

        // The hit effect plays here and again inside TakeDamage, so a trigger hit plays it twice.
        PlayHitEffect();

        // Instant-death projectiles deal the full max HP whatever their own damage.
        if (collisionDestruct.isInstantDeath)
        {
            TakeDamage(health.maxHP);
        }
        else
        {
            dmgTaken = collisionDestruct.GetDamage();
            TakeDamage(dmgTaken);
        }
    }

    protected virtual void CheckDie()
    {
        if (health.currHP <= 0 && !isDie)
        {
            isDie = true;
            PlayDieEffect();

            // Heroes standing on or attached to this object are released before it goes away.
            HeroManager.S.UnparentHeroesFromDestroyedObject(rootTransform);

            //Deactive all collider tags, so it doesn't take damage or collide with anything
            Collider2D[] allColliders = rootTransform.GetComponentsInChildren<Collider2D>();
            // Retagging every child collider as "Ignore" stops further hits and collisions during
            // the destroy delay.
            foreach (Collider2D cl in allColliders)
                cl.gameObject.tag = "Ignore";

            //only destroy if there is not an onDeathCallback
            if (_onDeathCallback != null)
            {
                _onDeathCallback();
            }
            else
            {
                StartCoroutine(Destructible.DoDestroy(rootTransform));
            }
        }
    }

    public virtual void IncreaseHealth(int increaseHp)
    {
        health.AddHP(increaseHp);

        hpChangedEvent?.Invoke();
    }
    
    /// <summary> Container for actions to perform when the health of this object has increased.</summary>
    /// <param name="increaseHp">The value by which the entity's health increased.</param>
    protected virtual void OnHealthIncreased(int increaseHp)
    {
        IncreaseHealthText(increaseHp);
    }

    /// <summary> Container for actions to perform when the health of this object has decreased.</summary>
    /// <param name="damage">The value by which the entity's health decreased.</param>
    protected virtual void OnHealthDecreased(int damage)
    {
        // The decrease arrives as a signed change, so it is made positive for the damage text.
        dmgTaken = Mathf.Abs(damage);
        ShowDamageText();
    }

    /// <summary> Checks whether this destructible entity is at full health.</summary>
    /// <return> A bool indicating whether this entity has gotten damaged.</return>
    public bool IsGetDamage()
    {
        // True once HP is below max, i.e. the entity has taken damage.
        return !health.IsMaxHealth();
    }

    /// <summary>
    /// Gives the entity's current health value (HP).
    /// </summary>
    /// <return> This entity's current HP value.</return>
    public int GetHp()
    {
        return health.currHP;
    }

    /// <summary>
    /// Changes the destructible entity's color to show a damage effect.
    /// </summary>
    /// <param name="newColor">The <b>new</b> <Color> we are giving the entity to represent damage taken.</param>
    public void FlashColor(Color newColor)
    {
        // Ping-pongs from the original color to newColor and back once, so the sprite ends at its
        // starting tint.
        LTDescr lt = LeanTween.value(entitySprite.gameObject,
            UpdateSpriteColor, spriteOriginColor, newColor, changeColorDuration);
        lt.setLoopPingPong(1);
    }

    /// <summary>
    /// Changes the destructible entity's color
    /// </summary>
    /// <param name="newColor">The <b>new</b> <Color> we are giving the entity.</param>
    public void ChangeColor(Color newColor)
    {
        if (entitySprite == null)
        {
            return;
        }
        // Tweens from the current color rather than the original one, so it can continue from an
        // earlier change.
        LeanTween.value(entitySprite.gameObject,
            UpdateSpriteColor, entitySprite.color, newColor, changeColorDuration);
    }

    public virtual void UpdateSpriteColor(Color color)
    {
        if (entitySprite == null)
        {
            return;
        }
        entitySprite.color = color;
    }

    protected virtual void ResetColor()
    {
        entitySprite.color = spriteOriginColor;
    }

    public void SetIsInvincible(bool isInvincible)
    {
        _isInvincible = isInvincible;
    }

    public bool IsInvincible()
    {
        return _isInvincible;
    }

    /// <summary>
    /// For making boss temporarily invincibile after taking a hit.
    /// </summary>
    protected IEnumerator TemporaryInvincibility(float duration)
    {
        // The flag is raised for the whole duration; subclasses can react to its end in
        // ResetInvincibility.
        _isInvincible = true;
        yield return new WaitForSeconds(duration);
        ResetInvincibility();
        _isInvincible = false;
        _invincibleCoroutine = null;
    }

    protected virtual void ResetInvincibility()
    {

    }
}
