/*
 * Drives a ground-bound sand worm that patrols back and forth between the x edges of its sense
 * area. It speeds up for each target the sense view field holds. Targets in that field start
 * ChaseCoroutine, and chaseable targets seen in front trigger attacks. After maxEnemiesKilled
 * bites it hides and fades out, rests, then fades back in and resumes. The movement sound loop is
 * created in OnEnable, moved with the worm each frame, paused while resting and released in
 * OnDisable.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;

/// <summary>
/// Defines the behavior of the sand worm enemy.
/// </summary>
public class EnemyBeastSandWorm : Enemy
{
    /// <summary>
    /// This animator bool is set true at start and whenever the worm is idle and not resting, and
    /// false while ChaseCoroutine is running.
    /// </summary>
    protected const string kAnimParam_Chase = "Chase";
    #region Public Vars
    /// <summary>
    /// Extra movement speed used when chasing player.
    /// </summary>
    public float chaseSpeed;
    /// <summary>
    /// The hit script of the sand worm.
    /// </summary>
    public DestructibleHazardBite hitScript;
    public BoxCollider2D senseAreaCollider;
    /// <summary>
    /// The view field that detects player.
    /// </summary>
    public ViewField senseViewField;
    public Collider2D attackTrigger;
    /// <summary>
    /// Added to originSpeed once per target in senseViewField. The sum is capped at chaseSpeed.
    /// </summary>
    public float changeSpeedRate = .1f;
    public Vector2 attackVector;
    /// <summary>
    /// Number of enemies to kill after attacks.
    /// </summary>
    public int maxEnemiesKilled = 3;
    /// <summary>
    /// Time to regain eat after reaching max kills.
    /// </summary>
    public float restTime = 10f;
    /// <summary>
    /// The move speed during rest.
    /// </summary>
    public float restSpeedH = .5f;
    /// <summary>
    /// The duration for fade in/out during rest.
    /// </summary>
    public float fadeDuration = 2f;
    public GameObject Head = null;
    [EventRef]
    public string sfxDive = "event:/enemy/sandworm/dive";
    [EventRef]
    public string sfxAttack = "event:/enemy/sandworm/attack";
    [EventRef]
    public string sfxMoveLoop = "event:/enemy/sandworm/movement_loop";

    private FMOD.Studio.EventInstance _sfxMoveLoop;
    #endregion

    #region Private Vars
    /// <summary>
    /// Whether if it is chasing player.
    /// </summary>
    private bool isChasing;
    /// <summary>
    /// Whether if it is resting (not in play area).
    /// </summary>
    private bool resting;
    /// <summary>
    /// Patrol limits, read once in Start from the sense area collider's bounds.
    /// </summary>
    private float maxX;
    private float minX;
    private Vector3 ori_localHead;
    private Coroutine _chaseCoroutine;
    #endregion

    #region Unity Methods
    /// <summary>
    /// Use this for initialization.
    /// </summary>
    protected override void Start()
    {
        // Start Enemy::Start().
        base.Start();

        // A disabled collider reports empty bounds, so it is enabled just long enough to read the
        // patrol limits and then restored.
        bool originalSenseAreaColliderEnable = senseAreaCollider.enabled;
        senseAreaCollider.enabled = true;
        this.maxX = senseAreaCollider.bounds.max.x;
        this.minX = senseAreaCollider.bounds.min.x;
        senseAreaCollider.enabled = originalSenseAreaColliderEnable;
        // The bite collider stays off except between EnableAttackCollider and FinishAttack.
        attackTrigger.enabled = false;

        if (hitScript == null)
        {
            hitScript = GetComponentInChildren<DestructibleHazardBite>();
        }

        senseViewField.SeeTargetInEvent += OnSenseTargetEnter;
        senseViewField.SeeTargetOutEvent += OnSenseTargetExit;

        anim.SetBool(kAnimParam_Chase, true);
    }

    protected void OnEnable()
    {
        if (!string.IsNullOrEmpty(sfxMoveLoop))
        {
            // musicManager is assigned here, so the loop must be created before any other method
            // uses it.
            musicManager = MusicManager.S;
            _sfxMoveLoop = musicManager.GetEventInstance(sfxMoveLoop);
            musicManager.SetEventPosition(_sfxMoveLoop, transform.position);
            _sfxMoveLoop.start();
        }
    }

    protected void OnDisable()
    {
        // A later OnEnable creates a fresh instance, because the old one is released here.
        if (musicManager != null && _sfxMoveLoop != null)
        {
            musicManager.ReleaseEventInstance(_sfxMoveLoop);
            _sfxMoveLoop = null;
        }
    }

    #endregion

    #region SandWorm Behavior
    /// <summary>
    /// Update this enemy's moving mechanic
    /// (flip before wall, increase move speed when chasing, ...).
    /// </summary>
    protected override void UpdateEnemyMovement()
    {
        // Moves speedH units per second along direction, then updates speedH for the next frame.
        // For example, originSpeed 1 with 3 targets and changeSpeedRate 0.1 gives 1.3, unless
        // chaseSpeed is lower. While resting, speedH is restSpeedH.
        Vector3 position = transform.position;
        position += speedH * (int)direction * Vector3.right * Time.deltaTime;
        transform.position = position;
        if (_sfxMoveLoop != null)
        {
            musicManager.SetEventPosition(_sfxMoveLoop, position);
        }

        if (isAttacking)
        {
            if (Head != null)
            {
                // While the attack lasts, the head's upward velocity is reset to 10 every frame.
                // FinishAttack restores its position and zeroes the velocity.
                Head.GetComponent<Rigidbody2D>().velocity = Vector3.up * 10;
            }
        }

        // Flip before wall.
        if ((position.x >= maxX && direction == Directions.RIGHT)
            || (position.x <= minX && direction == Directions.LEFT)
        )
        {
            // Flip is debounced by justChangedDirection, so staying past an edge for several
            // frames flips only once.
            Flip();
        }

        // Speed up when chasing.
        speedH = resting ? restSpeedH : Mathf.Min(originSpeed + senseViewField.targets.Count * changeSpeedRate, chaseSpeed);
    }

    /// <summary>
    /// Flip this sand worm (change direction and sprite facing).
    /// </summary>
    protected override void Flip()
    {
        // While the flag is set, further flips are ignored. ResetVars is scheduled after
        // responseTime.
        if (!justChangedDirection)
        {
            direction = DirectionUtil.Flip(direction);
            Vector3 localScale = transform.localScale;
            localScale.x *= -1;
            transform.localScale = localScale;

            justChangedDirection = true;
            base.Invoke("ResetVars", responseTime);
        }
    }

    /// <summary>
    /// Attack.
    /// </summary>
    protected override void Attack()
    {
        // Run base.Attack().
        base.Attack();
        if (Head)
        {
            // Saves the head's resting local position so that FinishAttack can put it back after
            // the upward push.
            ori_localHead = Head.transform.localPosition;
        }

        // Shot attack sound
        musicManager.PlayShot(sfxAttack, transform.position);
    }

    protected void EnableAttackCollider()
    {
        attackTrigger.enabled = true;
    }

    /// <summary>
    /// Reset the attack state and rest after reaching max kills.
    /// </summary>
    protected override void FinishAttack()
    {
        // Run base.FinishAttack().
        base.FinishAttack();
        attackTrigger.enabled = false;

        // Cleared here explicitly, so later checks in this class see the attack as over whatever
        // the base method does.
        isAttacking = false;
        if (Head != null)
        {
            Head.transform.localPosition = ori_localHead;
            Head.GetComponent<Rigidbody2D>().velocity = Vector3.zero;
        }
        // For example, with maxEnemiesKilled 3 the third counted hit sends the worm to rest. The
        // counter is only cleared in FinishResting.
        if (hitScript.enemyHits >= maxEnemiesKilled)
        {
            Rest();
        }

        anim.SetBool(kAnimParam_Chase, !resting && senseViewField.targets.Count == 0);
    }

    /// <summary>
    /// Enters the rest phase at most once at a time. It disables sensing so no targets are chased
    /// or attacked, plays the dive sound, pauses the loop and starts the fade cycle.
    /// </summary>
    protected void Rest()
    {
        if (resting)
        {
            return;
        }
        resting = true;
        speedH = restSpeedH;
        senseAreaCollider.enabled = false;
        frontViewField.enabled = false;
        senseViewField.enabled = false;

        // Sand dive sound
        musicManager.PlayShot(sfxDive, transform.position);
        if (_sfxMoveLoop != null)
        {
            // The loop is stopped rather than released, so FinishResting can restart the same
            // instance.
            _sfxMoveLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        StartCoroutine(RestCoroutine());
    }

    protected IEnumerator RestCoroutine()
    {
        LeanTween.color(gameObject, Color.clear, fadeDuration);
        // With restTime 10 and fadeDuration 2, the fade-out starts, the delay is max(2, 8) = 8,
        // and the fade-in takes 2 more, so the rest lasts 10 s. With restTime 3, the delay is
        // max(2, 1) = 2, so the fade-out always completes before the fade-in.
        float reappearDelay = Mathf.Max(fadeDuration, restTime - fadeDuration);
        yield return new WaitForSeconds(reappearDelay);
        LeanTween.color(gameObject, Color.white, fadeDuration);
        yield return new WaitForSeconds(fadeDuration);
        FinishResting();
    }

    private void FinishResting()
    {
        if (!resting)
        {
            return;
        }
        resting = false;
        // Clears the bite count so that the FinishAttack call below does not send the worm
        // straight back to rest.
        hitScript.ResetHitCounters();
        isChasing = false;
        senseAreaCollider.enabled = true;
        frontViewField.enabled = true;
        senseViewField.enabled = true;
        if (_sfxMoveLoop != null)
        {
            _sfxMoveLoop.start();
        }

        // Reused to close the attack collider, reset the head and set the Chase parameter now that
        // resting is false.
        FinishAttack();
    }

    protected IEnumerator ChaseCoroutine()
    {
        // Set before the first wait so that OnSenseTargetEnter does not start a second coroutine
        // during the delay.
        isChasing = true;

        float randomTime = UnityEngine.Random.Range(0f, 1f);
        yield return new WaitForSeconds(randomTime);
        anim.SetBool(kAnimParam_Chase, false);

        // Polls at random 0–1 s intervals until the field is empty, or until OnSenseTargetExit or
        // FinishResting clears isChasing.
        while (isChasing && senseViewField.targets.Count > 0)
        {
            randomTime = UnityEngine.Random.Range(0f, 1f);
            yield return new WaitForSeconds(randomTime);
        }

        isChasing = false;
        anim.SetBool(kAnimParam_Chase, !resting);
    }

    protected void OnSenseTargetEnter(GameObject target)
    {
        if (!IsTargetChaseable(target))
        {
            return;
        }

        if (!isChasing)
        {
            StartCoroutine(ChaseCoroutine());
        }
    }

    protected void OnSenseTargetExit(GameObject target)
    {
        // Chasing stops only when the last target has left, not when any one target leaves.
        if (senseViewField.targets.Count == 0)
        {
            isChasing = false;
        }
    }
    #endregion
    /// <summary>
    /// Rejects every target while resting, as well as the worm itself, robot enemies and other sand
    /// worms. Anything that is not a DestructibleEnemy counts as chaseable.
    /// </summary>
    protected bool IsTargetChaseable(GameObject target)
    {
        if (resting)
        {
            return false;
        }
        if (target == gameObject)
        {
            return false;
        }

        var destructible = Destructible.TryGetDestructible(target) as DestructibleEnemy;
        if (destructible != null)
        {
            if (destructible.isRobot)
            {
                return false;
            }

            var enemyHit = destructible.currentEnemy;
            if (enemyHit is EnemyBeastSandWorm) return false;
        }

        return true;
    }
    protected override void SeeFrontTargetIn(GameObject target)
    {
        if (!IsTargetChaseable(target))
        {
            return;
        }

        // Conduct hit object prefabs
        if (target.layer == Layers.Environment)
        {
            // Environment objects tagged Fire turn the worm around. Other environment objects are
            // ignored.
            if (target.CompareTag("Fire"))
            {
                Flip();
            }
        }
        else if (!isAttacking && isChasing && !this.justChangedDirection)
        {
            // Anything else is attacked only during a chase, outside an attack and not right after
            // a flip.
            Attack();
        }
    }
}
