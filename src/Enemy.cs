/*
 * Runs a 2D enemy's walking, turning, knockback, targeting and death, and lets wind, bubble and
 * tornado effects take over its motion. Awake finds the rigidbody, animator and renderer, applies
 * one random offset to health, scale and speed, and stores the resulting base speed. Start sets
 * the facing, hooks the view fields and registers with the level manager. Each physics step,
 * FixedUpdate writes x velocity from speedH and direction unless a flag blocks it. Turns, bounces
 * and knockbacks set isMovementOverride or justChangedDirection, and ResetVars clears them after
 * responseTime. Targets enter through TryAddTarget and leave through TryRemoveTarget, OnHeroFaint
 * or ClearViewField.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// has gravity, health, damage hit, ground movement
public class Enemy : MonoBehaviour, IWindEffect, IBubbleEffect, ITornadoEffect
{
    protected const string kAnimParam_Attack = "Attack";
    protected const string kAnimParam_Idle = "Idle";

    /// <summary>
    /// When false, the random multiplier in Awake still changes health and speed but leaves the
    /// root scale alone.
    /// </summary>
    public bool isSizeVariationEnabled = true;
    public int enemyStrength;

    /// <summary>
    /// Objects currently seen. Hero entries are mirrored in _targetedHeroes, together with a faint
    /// subscription, and destroyed entries are purged in Update.
    /// </summary>
    protected List<GameObject> targets = new List<GameObject>();

    protected MusicManager musicManager;
    public ViewFieldBase frontViewField;
    public ViewFieldBase rearViewField;

    public float speedH = 2.0f;
    public Vector2 attackKnockBackForce = new Vector2(5f, 5f);
    public Directions direction = Directions.RIGHT;
    /// <summary>
    /// Seconds that a turn, bounce or knockback keeps its flags set before ResetVars clears them.
    /// </summary>
    protected float responseTime = 0.25f;

    protected bool isAttacking = false;

    public Animator anim;
    public Rigidbody2D _rigidbody;
    protected Rigidbody2D rigidBody2D; //temp keep for some references
    public Transform[] stickBodies;

    // reference to enemy gameParent,
    // to align to the bottom of the model instead of the bottom of the whole prefab
    protected GameObject enemyBody;
    public SpriteRenderer enemyShadow;

    protected bool _isFlying = false;
    public bool isShiftEnemy = false;
    public bool justChangedDirection = false;

    /// <summary>
    /// Rate last given to SetSpeedByRate; ResetSpeed returns it to 1.
    /// </summary>
    protected float _currentSpeedRate = 1f;
    /// <summary>
    /// speedH after Awake's variation. SetSpeedByRate scales from this value, so rates replace each
    /// other instead of compounding: with origin 2, rate 0.5 gives 1, and a later rate 2 gives 4,
    /// not 2.
    /// </summary>
    protected float originSpeed;

    private bool _isSpawnedForTD = false;
    protected GameObject tdIndicator;

    // inclusive of attacking, damaged
    public bool isAbleToAttack = true;
    public bool canGetBounce = true;
    /// <summary>
    /// While true, FixedUpdate skips the walking code, so a velocity set by a knockback or bounce
    /// is not overwritten.
    /// </summary>
    public bool isMovementOverride = false;
    /// <summary>
    /// Set by StopMovement and cleared by ResumeMovement. While set, the walk code stops writing
    /// speed into x velocity.
    /// </summary>
    public bool isStopMovement = false;
    protected bool isStuck = false;
    /// <summary>
    /// When set, stopping keeps the current x velocity, so the body slides instead of halting.
    /// </summary>
    protected bool isSlidable = false;
    protected bool isStunned = false;
    protected bool _isDead = false;
    public bool isPatrol;

    /// <summary>
    /// A value of zero means unset. Awake fills in the defaults, and SetPlayerAllyLayer swaps both
    /// masks.
    /// </summary>
    protected LayerMask offensiveKnockbackMask;
    protected LayerMask unattackableLayer;

    public string sfx_attack;

    public DestructibleEnemy destructible;

    public Collider2D bodyCollider;

    protected Vector2 windForce;
    /// <summary>
    /// Fields the enemy is inside. Their forces are summed each physics step in
    /// CheckMovementinWindfield.
    /// </summary>
    protected List<WindField> windFields = new List<WindField>();

    protected bool isInBubble = false;
    protected SpriteRenderer _renderer;

    protected System.Collections.Generic.List<Hero> _targetedHeroes = new List<Hero>();
    protected TornadoField _tornado;
    /// <summary>
    /// Non-null while a knockback is running. ApplyForce ignores new forces until
    /// ResetForceCoroutine clears it.
    /// </summary>
    protected Coroutine _resetForceCoroutine;

    public event Action<GameObject> EnemyDiedEvent;

    public GameObject body { get { return enemyBody; } }
    public bool isFlying { get { return _isFlying; } }
    public float currentSpeedRate { get { return _currentSpeedRate; } }
    public bool isSpawnedForTD { get { return _isSpawnedForTD; } }
    public bool isDead { get { return _isDead; } }
    public SpriteRenderer renderer { get { return _renderer; } }
    public bool isInTornado { get { return _tornado != null; } }

    protected virtual void Awake()
    {
        // The destructible is resolved first because its root, not this transform, is where the
        // rigidbody, animator and renderer are searched.
        if (destructible == null) {
            destructible = GetComponentInChildren<DestructibleEnemy>();
        }

        Transform root;
        if (destructible != null) {
            // The destructible's sprite takes priority; the child search below runs only if it is
            // null.
            _renderer = destructible.entitySprite;
            root = destructible.GetRoot();
        } else {
            root = transform;
        }

        if (_rigidbody == null) {
            _rigidbody = root.GetComponentInChildren<Rigidbody2D>();
        }
        // Both rigidbody fields point to one component, and the rest of the class uses them
        // interchangeably.
        rigidBody2D = _rigidbody;

        if (anim == null) {
            anim = root.GetComponentInChildren<Animator>();
        }

        if (_renderer == null) {
            _renderer = root.GetComponentInChildren<SpriteRenderer>();
        }

        // Enemy Size and Health Variation
        // * Apply size and health variations to enemies if these options are enabled.
        // * Attempt to put both variations into one multiplier to reduce redundancy since size
        //   (thus collision size) correlates directly with enemy health.
        float randomOffset = UnityEngine.Random.Range(-1f, 1f); // a tiny bit of correlation between Health and Size/Speed seems ok?

        float enemySizeAndHealthVariation = GameManager.S.enemySizeAndHealthVariation;
        // A variation of zero or less leaves health and scale unchanged. The multiplier ranges
        // from 1 minus the variation to 1 plus it, so variation 0.2 gives 0.8 to 1.2.
        if (enemySizeAndHealthVariation > 0)
        {
            float multiplier = 1f + randomOffset * enemySizeAndHealthVariation;
            if (destructible != null) {
                // Both variations share one random offset, so a larger enemy also gets more
                // health; e.g. variation 0.2 and offset 0.5 gives multiplier 1.1, so 50 HP becomes
                // 55. Health may have woken first and filled up to the old maximum, so it is
                // filled again.
                destructible.health.maxHP = Mathf.CeilToInt(destructible.health.maxHP * multiplier);
                destructible.health.SetHP(destructible.health.maxHP);
            }
            if (isSizeVariationEnabled) {
                // Scaling the root also scales the colliders, so a tougher enemy is also a bigger
                // target.
                root.localScale = root.localScale * multiplier;
            }
        }
        
        // Apply Speed Variation
        float enemySpeedVariation   = GameManager.S.enemySpeedVariation;
        if (enemySpeedVariation > 0)
        {
            // This uses the same offset as size, so a bigger enemy is also faster. For example,
            // speed 2 with variation 0.1 and offset 0.5 becomes 2 × 1.05 = 2.1.
            float multiplier = 1f + randomOffset * enemySpeedVariation;
            speedH = speedH * multiplier;
        }

        // The defaults are applied only when no mask was assigned before Awake runs.
        if (offensiveKnockbackMask == 0) {
            offensiveKnockbackMask = Layers.EnemyOffensiveKnockbackMask;
        }

        if (unattackableLayer == 0) {
            unattackableLayer = Layers.GroundMask;
        }

        // Stored after the variation, so ResetSpeed and SetSpeedByRate work from the varied speed,
        // not from the inspector value.
        originSpeed = speedH;

        // A child named Body, when present, becomes the body used for alignment and the collider
        // lookup; otherwise the whole object is used.
        Transform bodyTransform = transform.Find("Body");
        if (bodyTransform != null)
            enemyBody = bodyTransform.gameObject;
        else
            enemyBody = gameObject;

        // Collider may be on separate GameObject
        if (bodyCollider == null) {
            bodyCollider = enemyBody.GetComponent<Collider2D>();
            if (bodyCollider == null) {
                Debug.LogError(name + " bodyCollider not found");
            }
        }
    }

	// Use this for initialization
	protected virtual void Start () 
    {
        musicManager = MusicManager.S;

        // change initial looking direction
        if (!isShiftEnemy)
        {
            if (direction == Directions.LEFT)
            {
                // The scale is mirrored only when it is still positive, so a prefab that is
                // already mirrored is not turned back. Shift enemies never mirror here.
                if (transform.localScale.x > 0)
                {
                    Vector3 facingScale = transform.localScale;
                    facingScale.x *= -1;
                    transform.localScale = facingScale;
                }
            }
        }

        // Start the current animation at a random point so enemies don't animate in sync.
        if (anim != null)
        {
            AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);
            anim.Play(stateInfo.fullPathHash, 0, UnityEngine.Random.Range(0f, 1f));
        }

        // The view fields report new targets through events, and subclasses decide how to react by
        // overriding SeeFrontTargetIn and SeeRearTargetIn.
        if (frontViewField != null)
            frontViewField.SeeTargetInEvent += SeeFrontTargetIn;
        if (rearViewField != null)
            rearViewField.SeeTargetInEvent += SeeRearTargetIn;

        EnemyLevelManager enemyLevelManager = EnemyLevelManager.S;
        if (enemyLevelManager != null) {
            enemyLevelManager.RegisterEnemy(this);
        }
    }

    public virtual void OnInstantiatedFromSpawner() {
    }

    public void SetEnabled(bool isEnabled)
    {
        // Returns early when the state is unchanged, so repeated calls do nothing.
        if (enabled == isEnabled) {
            return;
        }

        enabled = isEnabled;
        if (anim != null) {
            anim.enabled = isEnabled;
        }

        // Physics simulation is toggled along with the component. The velocity is zeroed on
        // disable, so re-enabling starts from rest.
        _rigidbody.simulated = isEnabled;
        if (!isEnabled) {
            rigidBody2D.velocity = Vector2.zero;
        }
    }
	
	// Update every frame
	protected virtual void Update () 
    {
        // remove null targets
        if (targets.Count > 0)
        {
            // Unity's overloaded == treats destroyed objects as null, so targets destroyed since
            // the last frame are dropped too.
            targets.RemoveAll(t => t == null);
        }
	}

    protected virtual void FixedUpdate()
    {
        // Walking is skipped while dead, overridden, in a tornado or stunned. Stick bodies are
        // still pinned on every step regardless.
        bool updateMove = !_isDead && !isMovementOverride && !isInTornado && !isStunned;
        if (updateMove) {
            UpdateEnemyMovement();
        }
        UpdateEnemyStickBodies();
    }

    protected virtual void UpdateEnemyMovement()
    {
        // moving by direction
        if (!isMovementOverride)
        {
            Vector2 rbVelocity = rigidBody2D.velocity;

            // The cast value of direction multiplies the speed, so its numeric value sets the sign
            // of the x velocity. Only x is written, which leaves y to gravity and jumps.
            if (!isStopMovement)
                rbVelocity.x = speedH * (float)direction;
            else
            {
                // A stopped enemy that is slidable keeps whatever x velocity it already has.
                if (!isSlidable)
                    rbVelocity.x = 0f;
            }

            rigidBody2D.velocity = rbVelocity;
        }

        // Wind runs after the walk velocity has been written, so its x force adds on top of
        // walking.
        CheckMovementinWindfield();
    }

    protected virtual void UpdateEnemyStickBodies()
    {
       // fix the stick bodies
       foreach (Transform trans in stickBodies)
       {
           if (trans != null)
               trans.localPosition = Vector3.zero;
       }
    }

    protected virtual void Flip()
    {
        // justChangedDirection blocks further turns until ResetVars runs responseTime later.
        // Without it, several contacts in quick succession could turn the enemy back and forth.
        if(justChangedDirection == false)
        {
            if (!isShiftEnemy)
            {
                // Targets seen while facing the old way are dropped, and any running attack is
                // finished.
                ClearViewField();

                // Turn around
                direction = DirectionUtil.Flip(direction);

                Vector3 facingScale = transform.localScale;
                facingScale.x *= -1;
                transform.localScale = facingScale;

                justChangedDirection = true;
                Invoke("ResetVars", responseTime);
            }
            else
            {
                // Shift Enemy Turns back and forth
                direction = DirectionUtil.Flip(direction);
                
                justChangedDirection = true;
                Invoke("ResetVars", responseTime);
            }
        }
    }

    protected virtual void ClearViewField()
    {
        // Clear the GameObject list of heroes because we're turning around
        targets.Clear();
        // Faint handlers are removed before the list is cleared. Otherwise OnHeroFaint would still
        // be called for heroes that are no longer tracked.
        foreach (Hero hero in _targetedHeroes) {
            if (hero != null) hero.faintEvent -= OnHeroFaint;
        }
        _targetedHeroes.Clear();
        if (frontViewField != null) frontViewField.targets.Clear();
        if (rearViewField != null) rearViewField.targets.Clear();

        if (isAttacking)
            FinishAttack();
    }

    protected bool TryAddTarget(GameObject targetGO)
    {
        bool anyChange = false;
        // Duplicates are ignored. A non-hero object is always added. A hero is added and
        // subscribed to its faint event only if it has not fainted. Returns true only when the
        // list changed.
        if (!targets.Contains(targetGO))
        {
            Hero hero = targetGO.GetComponent<Hero>();
            if (hero == null) {
                targets.Add(targetGO);
                anyChange = true;
                return anyChange;
            }

            if (hero.heroStatus != PlayerStatus.FAINT) {
                _targetedHeroes.Add(hero);
                hero.faintEvent += OnHeroFaint;
                targets.Add(targetGO);
                anyChange = true;
            }
        }
        return anyChange;
    }

    protected void TryRemoveTarget(GameObject targetGO)
    {
        if (targets.Contains(targetGO))
        {
            targets.Remove(targetGO);

            // A hero also leaves _targetedHeroes and loses its faint subscription, which keeps the
            // two lists in step.
            Hero hero = targetGO.GetComponent<Hero>();
            if (hero != null) {
                _targetedHeroes.Remove(hero);
                hero.faintEvent -= OnHeroFaint;
            }
        }
    }

    protected GameObject GetClosestTarget()
    {
        GameObject target = null;
        float pos = transform.position.x;
        float minDist = float.MaxValue;

        // Only horizontal distance counts. With the enemy at x 0 and targets at x 3 and -1, the
        // distances are 3 and 1, so the second target wins. The strict comparison keeps the
        // earlier target on a tie, and an empty list returns null.
        foreach (GameObject targetGO in targets)
        {
            float dist = Mathf.Abs(targetGO.transform.position.x - pos);
            if (minDist > dist)
            {
                minDist = dist;
                target = targetGO;
            }
        }

        return target;
    }

    protected Hero GetClosestTargetHero()
    {
        Hero closestTarget = null;
        float pos = transform.position.x;
        float minDist = float.MaxValue;

        // Same search as GetClosestTarget, but over tracked heroes only.
        foreach (Hero targetedHero in _targetedHeroes) {
            float dist = Mathf.Abs(targetedHero.transform.position.x - pos);
            if (minDist > dist) {
                minDist = dist;
                closestTarget = targetedHero;
            }
        }
        return closestTarget;
    }

    protected void OnHeroFaint() {
        // The event does not say which hero fainted, so the method removes the first fainted hero
        // it finds. The break right after Remove stops the foreach from continuing over the
        // changed list, so each call removes at most one hero.
        foreach (Hero hero in _targetedHeroes) {
            if (hero.heroStatus != PlayerStatus.FAINT) {
                continue;
            }

            _targetedHeroes.Remove(hero);
            targets.Remove(hero.gameObject);
            break;
        }
    }

    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        // Release from tornado when collides with ground.
        if(isInTornado 
            && ((unattackableLayer & (1 << collision.gameObject.layer)) != 0)) 
        {
            // The tornado object is destroyed before ExitTornado runs, because ExitTornado sets
            // _tornado to null.
            Destroy(_tornado.rootGameObject);
            ExitTornado(_tornado);
        }
    }

    public virtual void HitObject(Collision2D collision)
    {
        CheckHitObject(collision);
    }

    protected virtual void CheckHitObject(Collision2D collision)
    {
        // Only the first contact point is checked.
        ContactPoint2D contactPoint = collision.contacts[0];

        float dir_x = contactPoint.point.x - transform.position.x;
        // The sign of dir_x is compared with the sign of direction. A product of zero or less
        // means the contact is not on the side the enemy is moving toward, so it is ignored.
        if (dir_x * (int)direction <= 0) {
            /* not in the moving direction */
            return;
        }

        // Either actively attack the hit object or the object hurt the enemy
        int layer = contactPoint.collider.gameObject.layer;
        // Attackable layers are tested first, so a layer that appears in both masks counts as
        // attackable.
        if (Layers.IsMatch(layer, offensiveKnockbackMask)) {
            HitAttackableObject();
        } else if (Layers.IsMatch(layer, unattackableLayer)) {
            HitUnAttackableObject();
        }
    }

    protected virtual void HitAttackableObject()
    {
        OffensiveKnockBack();
    }

    protected virtual void HitUnAttackableObject()
    {
        // Turn around
        justChangedDirection = false;
        rigidBody2D.velocity = Vector2.zero;
        Flip();
     }

    public virtual void OffensiveKnockBack()
    {
        // The push goes opposite to the facing. With the default force (5,5) and direction d, the
        // velocity becomes (-5·d, 5).
        ApplyForce(attackKnockBackForce, -(int) direction);
    }

    public virtual void DefensiveKnockBack(Vector2 force, Directions toward)
    {
        ApplyForce(force, (int) toward);
    }
    
    protected virtual void ApplyForce(Vector2 force, float xMultiplier)
    {
        if (force == Vector2.zero || _resetForceCoroutine != null) {
            // Nothing to apply, or a knockback is already in progress.
            return;
        }

        // XOR removes the X freeze only because the check above has just proved it is set.
        if ((_rigidbody.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) {
            // Unlock horizontal movement if this enemy was locked horizontally
            _rigidbody.constraints ^= RigidbodyConstraints2D.FreezePositionX;
        }
        
        // The override keeps the walk code from overwriting this velocity until
        // ResetForceCoroutine calls ResetVars. The velocity is set directly rather than added as a
        // force.
        isMovementOverride = true;
        _rigidbody.velocity = new Vector2(force.x * xMultiplier, force.y);

        _resetForceCoroutine = StartCoroutine(ResetForceCoroutine());
    }

    protected IEnumerator ResetForceCoroutine()
    {
        // Wait for force to do its job for the responseTime's duration, before it kills the force
        // Otherwise, the force would not matter to this entity.
        yield return new WaitForSeconds(responseTime);

        ResetVars();    // Sets it back to a non knockback walking state
        // Clearing the handle is what lets the next ApplyForce through.
        _resetForceCoroutine = null;
    }

    public virtual void GetStun(float stunTime)
    {
        isStunned = true;
        // Any pending resume from an earlier stun is cancelled, so a new stun always lasts its
        // full stunTime from now.
        CancelInvoke("ResumeMovement");
        StopMovement();
        Invoke("ResumeMovement", stunTime);
    }

    public void SetPlayerAllyLayer(bool setting)
    {
        if (setting) {
            // As an ally, the enemy knocks back against enemies and turns at ground, environment,
            // platform and building layers. It also turns around at once, unless a recent turn is
            // still blocking Flip.
            offensiveKnockbackMask = 1 << Layers.Enemy;
            unattackableLayer = 1 << Layers.Ground | 
                                1 << Layers.Environment | 
                                1 << Layers.Platform | 
                                1 << Layers.Building;

            Flip();
        } else {
            offensiveKnockbackMask = Layers.EnemyOffensiveKnockbackMask;
            unattackableLayer = Layers.GroundMask;
        }
    }

    public virtual void StartPatrol()
    {
        isPatrol = true;
    }

    public virtual void StartPatrol(float delayTime)
    {
        // Sets isPatrol after delayTime through a delayed call by name.
        Invoke("StartPatrol", delayTime);
    }

    // If force.y != 0, only the vertical velocity is replaced.
    // Otherwise the whole velocity is set and movement is reset after responseTime.
    public virtual void GetBounce(Vector2 force)
    {
        if (force.y != 0)
        {
            Vector2 rbVelocity = rigidBody2D.velocity;
            rbVelocity.y = force.y;
            rigidBody2D.velocity = rbVelocity;
        }
        else
        {
            isMovementOverride = true;
            rigidBody2D.velocity = force;
            Invoke("ResetVars", responseTime);
        }
    }

    protected virtual void Attack()
    {
        if (anim != null) {
            anim.SetBool(kAnimParam_Attack, true);
        }
        // Attack is finished by FinishAttack, which ClearViewField calls on every turn.
        isAttacking = true;
    }

    protected virtual void Charge()
    {
        StopMovement();
        if (anim != null)
            anim.SetBool("Charge", true);
    }

    protected virtual void FinishAttack()
    {
        if (anim != null) {
            anim.SetBool(kAnimParam_Attack, false);
        }
        isAttacking = false;
    }

    public bool IsAttacking()
    {
        return isAttacking;
    }

    public virtual void SetIsSpawnedForTD(bool isSpawnedForTD)
    {
        _isSpawnedForTD = isSpawnedForTD;
        // Clearing the flag returns any indicator to the pool.
        if (!_isSpawnedForTD && tdIndicator != null)
        {
            PoolManager.S.PutObject(PoolManager.S.enemyArrowIndicator, tdIndicator);
            tdIndicator = null;
        }
    }

    public void AddTDIndicator()
    {
        // Takes an indicator from the pool and points it at this enemy. Die, OnDestroy and
        // SetIsSpawnedForTD return it.
        tdIndicator = PoolManager.S.GetObject(PoolManager.S.enemyArrowIndicator, Vector3.zero);
        var indicator = tdIndicator.GetComponent<EnemyIndicator>();
        indicator.SetTarget(this);
    }

    public virtual void Die()
    {
        // The guard makes Die run only once. OnDestroy calls Die as well, so after a normal death
        // that call returns here.
        if (_isDead) {
            return;
        }

        _isDead = true;
        if (tdIndicator != null) {
            PoolManager.S.PutObject(PoolManager.S.enemyArrowIndicator, tdIndicator);
            tdIndicator = null;
        }

        // Listeners hear about the death before the object is destroyed.
        EnemyDiedEvent?.Invoke(gameObject);

        // Coroutines cannot start on an inactive object, so an inactive enemy is only marked dead
        // here.
        if (gameObject.activeInHierarchy) {
            if (destructible != null) {
                StartCoroutine(Destructible.DoDestroy(destructible.rootTransform));
            } else {
                Destroy(gameObject);
            }
        }
    }

    public virtual void GetHit(DestructibleDamage collisionDestruct)
    {

    }

    protected virtual void OnDestroy()
    {
        GameManager gameManager = GameManager.S;
        if (GameManager.isShuttingDown || gameManager == null) {
            return;
        }
        
        // When the level has ended or is loading, the pool and other managers may be torn down in
        // the same pass.
        bool _isLevelEnded  = gameManager.GetEndGameResult() != EndGameType.None || 
                                    gameManager.IsLoadingLevel();

        // Drop arrow indictor.
        if (tdIndicator != null) {
            if (_isLevelEnded) {
                // If level is changing then the PoolManager is going to be destroyed as well
                Destroy(tdIndicator);

            } else {
                PoolManager.S.PutObject(PoolManager.S.enemyArrowIndicator, tdIndicator);
            }
            tdIndicator = null;
        }

        // During normal play, destroying the enemy still goes through Die so that EnemyDiedEvent
        // fires. If the enemy is already dead, Die returns at once.
        if (!_isLevelEnded) {
            Die();
        }

        EnemyLevelManager enemyLevelManager = EnemyLevelManager.S;
        if (enemyLevelManager != null) {
            enemyLevelManager.UnregisterEnemy(this);
        }

        windFields.Clear();
    }

    public void SetAnimatorSpeed(float newAnimSpeed)
    {
        anim.speed = newAnimSpeed;
    }

    protected virtual void ResetVars()
    {
        // Clears the flags set by Flip, GetBounce and ApplyForce. isStopMovement and isStunned are
        // left alone.
        isMovementOverride = false;
        justChangedDirection = false;
    }

    public void SetDirection(Directions newDirection)
    {
        // Flip toggles the direction, so it is called only when the direction differs. If the turn
        // guard is still set, Flip does nothing and the direction stays as it was.
        if (direction != newDirection)
        {
            Flip();
        }
    }

    public virtual void SetDirectionAbsolute(Directions newDirection)
    {
        SetDirection(newDirection);
    }

    public virtual void SetSpeed(float speed)
    {
        if (speed == 0) {
            Debug.LogWarning(this + " is using SetSpeed(0) to stop; use StopMovement() instead");
        }
        speedH = speed;
    }

    public virtual void SetSpeedByRate(float rate)
    {
        if (rate == 0) {
            Debug.LogWarning(this + " is using SetSpeedByRate(0) to stop; use StopMovement() instead");
        }

        _currentSpeedRate = rate;
        // For example, originSpeed 2 with rate 1.5 gives speedH 3.
        speedH = originSpeed * rate;
    }

    public virtual void ResetSpeed()
    {
        _currentSpeedRate = 1f;
        speedH = originSpeed;
    }

    public void ResumeAction()
    {
        ResumeAttack();
        ResumeMovement();
    }

    public void SetSlidable(bool setting)
    {
        isSlidable = setting;
    }

    public virtual void StopAttack()
    {
        isAbleToAttack = false;
    }

    public virtual void ResumeAttack()
    {
        isAbleToAttack = true;
    }

    public virtual void StopMovement()
    {
        if (!isSlidable)
        { 
            // Only x is zeroed, so a stopped enemy still falls.
            rigidBody2D.velocity = new Vector2(0, rigidBody2D.velocity.y);
        }
        isStopMovement = true;
    }

    public virtual void StopMovement(bool freezeX, bool freezeY = false)
    {
        StopMovement();

        if (freezeX)
            rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionX;
        // Y is unfrozen when it is not requested, so any call with freezeY false also releases an
        // earlier Y freeze.
        if (freezeY)
            rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionY;
        else if ((rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionY) != 0)
            rigidBody2D.constraints ^= RigidbodyConstraints2D.FreezePositionY;
    }

    public virtual void ResumeMovement()
    {
        // Only the X freeze is released. isSlidable is reset too, so a slide setting must be set
        // again after each resume.
        if ((rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
            rigidBody2D.constraints ^= RigidbodyConstraints2D.FreezePositionX;
        isStopMovement = false;
        isStunned = false;
        isSlidable = false;
    }

    protected virtual void CheckMovementinWindfield()
    {
        if (windFields.Count > 0)
        {
            // An enemy parented to a MovingPlatform-tagged object ignores wind.
            if (transform.parent == null || transform.parent.tag != "MovingPlatform")
            {
                Vector3 pos = transform.position;
                Vector2 force = Vector2.zero;

                foreach (WindField windField in windFields)
                {
                    force += windField.GetWindForceAtCurrPos(pos);
                }

                Vector2 rbVelocity = rigidBody2D.velocity;
                // Wind adds to x but replaces y. For example, walking at x 2 with a summed wind of
                // (1,3) gives velocity (3,3).
                rbVelocity.x += force.x;
                rbVelocity.y = force.y;

                rigidBody2D.velocity = rbVelocity;
            }
        }
    }

    public virtual void SetPenetrate(bool setting)
    {

    }

    public virtual void EnterWindField(WindField enterWindField)
    {
        if (windFields.Contains(enterWindField)) {
            return;
        }

        windFields.Add(enterWindField);

        // disable the sliderjoint 2D, otherwise the wind can't lift up the object
        SliderJoint2D sliderJoint2D = GetComponent<SliderJoint2D>();
        if (sliderJoint2D != null) {
            sliderJoint2D.enabled = false;
        }
    }

    public virtual void ExitWindField(WindField exitWindField)
    {
        if (windFields.Count == 0 || !windFields.Contains(exitWindField)) {
            return;
        }
        
        windFields.Remove(exitWindField);

        // The slider joint is restored only after the last field is left.
        if (windFields.Count == 0) {
            SliderJoint2D sliderJoint2D = GetComponent<SliderJoint2D>();
            if (sliderJoint2D != null) {
                sliderJoint2D.enabled = true;
            }
        }
    }

    public void EnterBubble(SnowflyBubble targetBubble) {
        isInBubble = true; 
        if (enemyShadow) {
            enemyShadow.enabled = false;
        }
        // The bubble drops every wind field without calling ExitWindField, so the joint is
        // re-enabled here before the list is cleared.
        if (windFields.Count > 0) {
            SliderJoint2D sliderJoint2D = GetComponent<SliderJoint2D>();
            if (sliderJoint2D != null) {
                sliderJoint2D.enabled = true;
            }
        }
        windFields.Clear();
        StopMovement();
    }

    public void ExitBubble() {
        isInBubble = false;
        if (enemyShadow) {
            enemyShadow.enabled = true;
        }
        ResumeMovement();
    }

    public virtual void EnterTornado(TornadoField tornado) 
    {
        _tornado = tornado;
        StopMovement();
    }

    /// <summary>
    /// The field passed in is ignored; whatever tornado was stored is cleared.
    /// </summary>
    public virtual void ExitTornado(TornadoField tornado) {
        _tornado = null;
        ResumeMovement();
    }

    public virtual void EnterTrapped() {}
    public virtual void ExitTrapped() {}

    // hit target in the front field
    protected virtual void SeeFrontTargetIn(GameObject target) { }

    // hit target in the rear field
    protected virtual void SeeRearTargetIn(GameObject target)
    {
        // Do not flip because of rear target when front field is populated
        bool optFrontFieldIsNotPopulated = frontViewField == null || frontViewField.targets.Count < 1;
        if (optFrontFieldIsNotPopulated) {
            Flip();
        }
    }

    protected virtual void PlayAnimation(string animName, bool isPlay)
    {
        // The two overloads differ in kind: this one sets a bool parameter, and the other fires a
        // trigger.
        anim.SetBool(animName, isPlay);
    }

    protected virtual void PlayAnimation(string animName)
    {
        anim.SetTrigger(animName);
    }
}
