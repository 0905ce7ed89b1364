/*
 * Runs a ground enemy with three modes: walking, a breath attack and a short flight, switched by
 * SetState and two coroutines. A target seen in front while walking starts AttackCoroutine. That
 * coroutine waits for OnBreathStart, pulses attackArea until the minimum time has passed and no
 * front target remains, then moves to _nextState. Damage that drops health below the next health
 * threshold starts a flight or queues one. FlyingCoroutine flies forward until it overlaps a
 * target or has covered maxFlyingDistance, waits for OnLanded, then hits whatever is under it.
 * OnDisable stops the current coroutine and releases both looping sounds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyBreathDragon : EnemyGround
{
    private enum BreathDragonState
    {
        None,
        Walking,
        Attacking,
        Flying
    }

    private const string kSfxParamEnd = "end";
    private const string kAnimParam_Fly = "Fly";

    public Collider2D bodyColliderFlying;
    public DestructibleDamage damage;

    public GameObject attackArea;
    [Range(0, 1)]
    public List<float> healthFlyingThresholds;
    public LayerMask attackableWhileFlying;

    [FMODUnity.EventRef]
    public string sfxFootstep;

    public float minAttackStateTime = 1;
    public float attackInterval = 1;

    public float flyingSpeed = 4;
    public float maxFlyingDistance = 5;
    public float flyingTargetPauseTime = 0.5f;

    [FMODUnity.EventRef]
    public string sfxFireLoop = "event:/enemy/dragon/fire_loop";
    [FMODUnity.EventRef]
    public string sfxFlyLoop = "event:/enemy/dragon/fly_loop";

    private BreathDragonState _state;
    /// <summary>
    /// Read when an attack ends; OnTakeDamage sets it to Flying so that an attack already running
    /// ends in a flight instead of walking.
    /// </summary>
    private BreathDragonState _nextState = BreathDragonState.Walking;

    protected bool _isBreathAttackEnabled;
    protected bool _isLanded;
    protected FMOD.Studio.EventInstance _sfxFireLoop;
    protected FMOD.Studio.EventInstance _sfxFlyLoop;
    private Transform _transform;
    private Coroutine _currCoroutine;

    protected override void Awake()
    {
        base.Awake();
        _transform = transform;
    }

    protected override void Start()
    {
        base.Start();
        bodyColliderFlying.enabled = false;
        attackArea.SetActive(false);
        destructible.TakeDamageEvent += OnTakeDamage;

        SetState(BreathDragonState.Walking);
    }

    protected void OnDisable()
    {
        if (musicManager != null)
        {
            if (_sfxFireLoop != null)
            {
                musicManager.ReleaseEventInstance(_sfxFireLoop);
                _sfxFireLoop = null;
            }

            if (_sfxFlyLoop != null)
            {
                musicManager.ReleaseEventInstance(_sfxFlyLoop);
                _sfxFlyLoop = null;
            }
        }

        if (_currCoroutine != null)
        {
            StopCoroutine(_currCoroutine);
            _currCoroutine = null;
        }
    }

    protected override void SeeFrontTargetIn(GameObject target)
    {
        // Both view handlers ignore targets unless the dragon is walking, so neither attacking nor
        // turning around can start during an attack or a flight.
        if (_state != BreathDragonState.Walking)
        {
            return;
        }

        // The isAttacking guard keeps a second AttackCoroutine from starting while one is running.
        if (!isAttacking)
        {
            _currCoroutine = StartCoroutine(AttackCoroutine());
        }
    }

    protected override void SeeRearTargetIn(GameObject target)
    {
        if (_state != BreathDragonState.Walking)
        {
            return;
        }

        base.SeeRearTargetIn(target);
    }

    /// <summary>
    /// Ends the wait in AttackCoroutine. The fire loop instance is created once and reused, with
    /// its end parameter set back to 0 before each start.
    /// </summary>
    public void OnBreathStart()
    {
        _isBreathAttackEnabled = true;

        if (_sfxFireLoop == null)
        {
            _sfxFireLoop = musicManager.GetEventInstance(sfxFireLoop);
        }

        musicManager.SetEventPosition(_sfxFireLoop, _transform.position);
        _sfxFireLoop.setParameterValue(kSfxParamEnd, 0);
        _sfxFireLoop.start();
    }

    public void OnLanded()
    {
        _isLanded = true;
    }

    private IEnumerator AttackCoroutine()
    {
        float startTime = Time.time;
        SetState(BreathDragonState.Attacking);
        _nextState = BreathDragonState.Walking;
        StopMovement(true);

        Attack();
        // Cleared after Attack() so that the loop below waits for the next OnBreathStart call.
        _isBreathAttackEnabled = false;
        while (!_isBreathAttackEnabled) { yield return null; }

        // && binds tighter than ||, so pulsing goes on while the minimum time has not passed, or
        // while targets are in front and no flight is queued. Example: with minAttackStateTime 1
        // and attackInterval 1 there is at least one pulse, and a queued flight ends the attack
        // once the first second is over, even if targets remain.
        while (Time.time - startTime < minAttackStateTime ||
               frontViewField.targets.Count > 0 && _nextState == BreathDragonState.Walking)
        {
            attackArea.SetActive(true);
            yield return new WaitForSeconds(attackInterval);
            attackArea.SetActive(false);
            yield return null;
        }
        FinishAttack();
        // Setting end to 1 lets the fire loop play out its ending instead of stopping abruptly.
        if (_sfxFireLoop != null) { _sfxFireLoop.setParameterValue(kSfxParamEnd, 1); }

        _currCoroutine = null;
        ResumeMovement();
        // If a flight was queued, this SetState call starts FlyingCoroutine.
        SetState(_nextState);
    }

    private IEnumerator FlyingCoroutine()
    {
        isMovementOverride = true;


        if (_sfxFlyLoop == null)
        {
            _sfxFlyLoop = musicManager.GetEventInstance(sfxFlyLoop);
        }

        _sfxFlyLoop.setParameterValue(kSfxParamEnd, 0);
        _sfxFlyLoop.start();

        List<Collider2D> attackableTargets = new List<Collider2D>();

        Vector2 vel = flyingSpeed * Vector3.right;
        // With the defaults, 5 / 4 gives a flight of 1.25 seconds.
        float flyingDuration = maxFlyingDistance / flyingSpeed;
        float timeElapsed = 0;
        while (timeElapsed < flyingDuration)
        {
            // Velocity is set again every frame because isMovementOverride leaves it to this loop.
            rigidBody2D.velocity = (int)direction * vel;
            if (_sfxFlyLoop != null) { musicManager.SetEventPosition(_sfxFlyLoop, _transform.position); }
            yield return null;

            // Targets are checked after the frame's movement, and the first overlap ends the
            // flight early.
            GetFlyingTargets(ref attackableTargets);
            if (attackableTargets.Count > 0) { break; }
            timeElapsed += Time.deltaTime;
        }
        rigidBody2D.velocity = Vector2.zero;

        // Hovers briefly over the target before landing.
        if (attackableTargets.Count > 0) { yield return new WaitForSeconds(flyingTargetPauseTime); }

        // Reset before the Fly bool is cleared, so only an OnLanded call for this landing ends the
        // wait.
        _isLanded = false;
        anim.SetBool(kAnimParam_Fly, false);
        if (_sfxFlyLoop != null) { _sfxFlyLoop.setParameterValue(kSfxParamEnd, 1); }
        while (!_isLanded) { yield return null; }

        // Targets are gathered again after landing, so only what is under the body at touchdown
        // gets hit.
        GetFlyingTargets(ref attackableTargets);
        if (attackableTargets.Count > 0)
        {
            foreach (var col in attackableTargets)
            {
                var destructibleHealth = col.GetComponentInChildren<DestructibleHealth>();
                if (destructibleHealth == null)
                {
                    Debug.LogWarning(this + ": attack target " + col + " does not have a DestructibleHealth component");
                    continue;
                }

                var target = destructibleHealth as DestructibleBuilding;
                if (target != null)
                {
                    // Deals damage equal to the building's current HP.
                    target.TakeDamage(target.GetHp());
                    continue;
                }

                var hero = destructibleHealth as DestructibleHero;
                if (hero != null)
                {
                    hero.GotTriggerin(damage);

                    var heroPos = hero.transform.position;
                    // Mirrors the hero's offset from the body centre: with the centre at x 10 and
                    // the hero at 11, the hero is moved to 12.
                    heroPos.x += heroPos.x - bodyCollider.bounds.center.x;
                    hero.transform.position = heroPos;
                }

            }
        }


        // wait until landing animation finish
        int landStateHash = anim.GetCurrentAnimatorStateInfo(0).fullPathHash;
        yield return null; //give transition chance
        // The landing animation counts as finished once the animator leaves the state recorded
        // just after landing.
        while (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == landStateHash) { yield return null; }

        _currCoroutine = null;
        isMovementOverride = false;
        SetState(BreathDragonState.Walking);
    }

    /// <summary>
    /// Gathers colliders that overlap the body on the attackableWhileFlying layers, skipping those
    /// whose layer ignores collisions with the body's layer.
    /// </summary>
    private void GetFlyingTargets(ref List<Collider2D> targets)
    {
        targets.Clear();
        Collider2D[] overlapResults;
        int numOverlaps;
        DamageManager.Instance.GetOverlapAreaResults(bodyCollider, attackableWhileFlying, out overlapResults, out numOverlaps);

        int layer = bodyCollider.gameObject.layer;
        for (int i = 0; i < numOverlaps; ++i)
        {
            var collider = overlapResults[i];
            if (Physics2D.GetIgnoreLayerCollision(collider.gameObject.layer, layer))
            {
                continue;
            }

            targets.Add(collider);
        }
    }

    private void SetState(BreathDragonState newState)
    {
        // Returning on an unchanged state keeps a second FlyingCoroutine from being started.
        if (_state == newState) { return; }

        BreathDragonState origState = _state;
        _state = newState;

        bool isFlying = newState == BreathDragonState.Flying;
        // Only moving into or out of Flying changes colliders, animation and movement; Walking and
        // Attacking share one setup.
        if (isFlying || origState == BreathDragonState.Flying)
        {
            if (isFlying)
            {
                StopMovement();
                _currCoroutine = StartCoroutine(FlyingCoroutine());
            }
            else
            {
                ResumeMovement();
            }

            bodyColliderFlying.enabled = isFlying;
            anim.SetBool(kAnimParam_Fly, isFlying);
            rearViewField.enabled = !isFlying;
            // The main body collider becomes a trigger while bodyColliderFlying is enabled.
            bodyCollider.isTrigger = isFlying;
        }
    }

    private void OnTakeDamage()
    {
        if (healthFlyingThresholds.Count < 1) { return; }

        // Only the first threshold is checked per hit. With [0.6, 0.3], dropping to 0.5 removes
        // 0.6 and flies; a later hit to 0.2 removes 0.3 and flies again; a single hit straight to
        // 0.2 removes only 0.6.
        float nextThreshold = healthFlyingThresholds[0];
        float healthPercent = destructible.health.GetHealthPercent();
        if (healthPercent < nextThreshold)
        {
            healthFlyingThresholds.RemoveAt(0);

            if (_state == BreathDragonState.Walking)
            {
                SetState(BreathDragonState.Flying);
            }
            else
            {
                // Takes effect when AttackCoroutine finishes; FlyingCoroutine ends in Walking
                // whatever this holds.
                _nextState = BreathDragonState.Flying;
            }
        }
    }

    public void FootstepEvent()
    {
        musicManager.PlayShot(sfxFootstep, _transform.position);
    }
}
