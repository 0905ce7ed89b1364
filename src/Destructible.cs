/*
 * Base for anything that can be hit. It resolves a root transform, routes collisions from its own
 * object and from relay sub-objects into overridable handlers, and provides shared hit, death,
 * damage-text and pooled-effect helpers. The static lookups resolve a Destructible from any
 * object, going through its CollisionRelay when the object carries none. Destruction has two
 * steps: DoDestroy raises PreDestroyEvent, and Unity's OnDestroy later raises OnDestroyEvent.
 * Subclasses set dmgTaken, criticalHit and armorReduction before calling ShowDamageText, which
 * reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Destructible : MonoBehaviour {
    public Transform rootTransform;
    public GameObject hitParticle;
    public Vector2 hitLocOffset;
    public GameObject dieParticle;
    [FMODUnity.EventRef]
    public string sfx_hit;
    [FMODUnity.EventRef]
    public string sfx_die;
    protected bool criticalHit = false;
    protected bool armorReduction = false;

    public bool isPreDestroy {
        get { return _isPreDestroy; }
    }

    public CollisionRelay[] collidableSubobjects;

    public event Action<DestructibleDamage> DamageTriggerInEvent;
    public event Action PreDestroyEvent;
    public event Action<Destructible> OnDestroyEvent;
    protected int dmgTaken = 0;
    protected bool _isPreDestroy;
    protected Action _onDeathCallback;

    [NonSerialized] public EquipmentColor _equipmentColor;

    protected float _lastDamageTime;

    [Range(0f, 1f)]
    public float playSfxhitRate = 1f;

    /// <summary>
    /// Runs before Start, so rootTransform is set before any handler uses it. The colour component
    /// is fetched only when the manager enables that feature and none was assigned.
    /// </summary>
    protected virtual void Awake() {
        if (rootTransform == null)
            rootTransform = GetRoot();

        if (Singleton<DamageManager>.Instance.isEquipmentColorEnabled && _equipmentColor == null)
            _equipmentColor = GetComponent<EquipmentColor>();
    }

    protected virtual void Start() {

    }

    /// <summary>
    /// Coroutine that flags the target, moves it 200 units down and destroys it one fixed timestep
    /// later. The null check covers a target that something else destroyed during the wait.
    /// </summary>
    public static System.Collections.IEnumerator DoDestroy(Transform target) {
        Destructible objectTarget = target.gameObject.GetComponent<Destructible>();
        if (objectTarget != null)
            objectTarget.OnPreDestroy();

        target.Translate(Vector3.down * 200f);
        yield return new WaitForSeconds(Time.fixedDeltaTime);

        if (target != null)
            Destroy(target.gameObject);
    }

    public void OnPreDestroy() {
        _isPreDestroy = true;

        if (PreDestroyEvent != null)
            PreDestroyEvent();
    }

    protected virtual void OnDestroy() {
        if (OnDestroyEvent != null)
            OnDestroyEvent(this);
    }

    void OnEnable() {
        // Hooks each relay into this object's virtual handlers, so subclass overrides also receive
        // hits on the sub-objects. OnDisable removes the same handlers, so re-enabling does not
        // subscribe twice.
        foreach (var collidableSubobject in collidableSubobjects) {
            if (collidableSubobject != null) {
                collidableSubobject.destructible = this;
                collidableSubobject.triggerEnterEvent += OnTriggerEnter2D;
                collidableSubobject.triggerExitEvent += OnTriggerExit2D;
                collidableSubobject.collisionEnterEvent += OnCollisionEnter2D;
            }
        }
    }

    void OnDisable() {
        foreach (var collidableSubobject in collidableSubobjects) {
            if (collidableSubobject != null) {
                collidableSubobject.triggerEnterEvent -= OnTriggerEnter2D;
                collidableSubobject.triggerExitEvent -= OnTriggerExit2D;
                collidableSubobject.collisionEnterEvent -= OnCollisionEnter2D;
            }
        }
    }


    /// <summary>
    /// Resolves the root once and caches it. The matching subclass field is used, and if it is null
    /// the root falls back to this object's own transform.
    /// </summary>
    public Transform GetRoot() {
        if (rootTransform == null) {
            if (this is DestructibleWeapon)
                rootTransform = (this as DestructibleWeapon).weaponRoot;
            if (this is DestructibleHealth)
                rootTransform = (this as DestructibleHealth).objectRoot;
            if (this is DestructibleEnemy)
                rootTransform = (this as DestructibleEnemy).enemyRoot;

            if (rootTransform == null)
                rootTransform = this.transform;
        }

        return rootTransform;
    }

    /// <summary>
    /// Looks on the object first, then anywhere under the root of the Destructible found for it,
    /// including one reached through a relay.
    /// </summary>
    public static T TryGetComponent<T>(GameObject go) where T : Component {
        T component = go.GetComponent<T>();

        if (component == null) {
            Destructible destructible = TryGetDestructible(go);
            if (destructible != null)
                component = destructible.GetRoot().GetComponentInChildren<T>();
        }

        return component;
    }

    /// <summary>
    /// Returns the object's own Destructible if it has one, otherwise the one registered on its
    /// CollisionRelay, otherwise null.
    /// </summary>
    public static Destructible TryGetDestructible(GameObject go) {
        Destructible destructible = go.GetComponent<Destructible>();

        if (destructible == null) {
            CollisionRelay collisionRelay = go.GetComponent<CollisionRelay>();
            if (collisionRelay != null)
                destructible = collisionRelay.destructible;
        }

        return destructible;
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider) { }
    protected virtual void OnTriggerExit2D(Collider2D collider) { }
    protected virtual void OnCollisionEnter2D(Collision2D collision) { }

    /// <summary>
    /// The horizontal offset is multiplied by the world x scale, so it mirrors when the object is
    /// flipped. For example, offset (0.5, 1) at scale x -2 places the effect 1 unit left and 1 unit
    /// up. The sound plays when a roll in 0..1 is at most playSfxhitRate, so a rate of 0.25 plays
    /// on about a quarter of hits.
    /// </summary>
    public virtual void PlayHitEffect(float ignore = -1f) {
        Vector2 offsetVector = hitLocOffset;
        offsetVector.x *= transform.lossyScale.x;
        Vector3 pos = transform.position + (Vector3)offsetVector;

        PoolManager.S.TryPlayPooledEffect(hitParticle, pos);

        if (!string.IsNullOrEmpty(sfx_hit) && UnityEngine.Random.Range(0f, 1f) <= playSfxhitRate) {
            MusicManager.S.PlayShot(sfx_hit, pos);
        }
    }

    public virtual void PlayDieEffect(float ignore = -1f) {
        PoolManager.S.TryPlayPooledEffect(dieParticle, transform.position);

        if (!string.IsNullOrEmpty(sfx_die)) {
            MusicManager.S.PlayShot(sfx_die, transform.position);
        }
    }

    public void SetDeathCallback(Action deathCallback) {
        _onDeathCallback = deathCallback;
    }

    /// <summary>
    /// True until the manager's minimum gap has passed since _lastDamageTime. For example, with a
    /// 0.2 gap, a check at 5.1 after damage at 5.0 gives 0.1 and returns true.
    /// </summary>
    protected bool NotEnoughTimeSinceLastDamage() {
        float deltaTime = Time.time - _lastDamageTime;

        return (deltaTime < Singleton<DamageManager>.Instance.minTimeBetweenDamage);
    }

    public virtual void GotTriggerin(DestructibleDamage collisionDestruct) {
        if (DamageTriggerInEvent != null)
            DamageTriggerInEvent(collisionDestruct);
    }

    public virtual void GotTriggerOut(DestructibleDamage collisionDestruct) {

    }

    protected bool _isHealthTextEnabled = true;

    public void SetHealthTextEnabled(bool enabled) {
        _isHealthTextEnabled = enabled;
    }

    protected virtual void ShowDamageText() {
        ShowDamageText(rootTransform);
    }

    /// <summary>
    /// Damage of zero or more spawns the effects. The number itself appears only when text is
    /// enabled and the damage is above zero.
    /// </summary>
    protected void ShowDamageText(Transform targetTransform) {
        if (dmgTaken > -1) {
            if (_isHealthTextEnabled && dmgTaken > 0)
                Singleton<DamageManager>.Instance.ShowDamageText(targetTransform, dmgTaken, (this is DestructibleHero), armorReduction, criticalHit);

            SpawnDamageEffects(targetTransform);
        }
    }

    protected virtual void SpawnDamageEffects() {
        SpawnDamageEffects(rootTransform);
    }

    /// <summary>
    /// Effect lifetimes grow by 0.01 seconds per damage point. For example, 50 damage gives a range
    /// of 0.8 to 1.1 seconds, and the upper end is capped at 3. The rising shield effect marks
    /// non-critical hits that were armor-reduced or did zero damage, and every critical hit plays
    /// the crit effect.
    /// </summary>
    protected void SpawnDamageEffects(Transform targetTransform) {
        PoolManager poolManager = PoolManager.S;
        float maxLifeTime = 3f;
        float dmgFactor = dmgTaken * 0.01f;
        float minLifeTime = 0.3f + dmgFactor;
        float maxLifeTime_ = (0.6f + dmgFactor);
        maxLifeTime_ = Mathf.Min(maxLifeTime_, maxLifeTime);

        if (armorReduction || dmgTaken == 0) {
            if (!criticalHit) {
                float shieldTime = UnityEngine.Random.Range(minLifeTime, maxLifeTime_);
                GameObject go = poolManager.TryPlayPooledEffect(poolManager.fxShield, targetTransform.position, shieldTime);
                if (go != null) {
                    var shieldBody = go.GetComponent<Rigidbody>();
                    shieldBody.velocity = new Vector3(0f, 8f, 0f);
                }
            }
        }

        if (criticalHit) {
            float critTime = UnityEngine.Random.Range(minLifeTime, maxLifeTime_);
            poolManager.TryPlayPooledEffect(poolManager.fxCrit, targetTransform.position, critTime);
        }
    }

    protected void IncreaseHealthText(int increaseHp) {
        if (_isHealthTextEnabled && increaseHp > 0)
            Singleton<DamageManager>.Instance.ShowHealthIncreasedText(increaseHp, transform.position);
    }

    /// <summary>
    /// Elements are bit flags, so any shared bit counts as a match.
    /// </summary>
    public bool MatchesDamageElement(DamageElements element1, DamageElements element2) {
        return ((element1 & element2) != 0);
    }
}
