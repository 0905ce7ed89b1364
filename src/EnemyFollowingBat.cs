/*
 * Flying enemy that sleeps until its dive view field sees something or it takes damage. It then
 * wakes up, and an animation event calls DiveEvent, which lets it fall under gravity until it hits
 * something or one second passes. EndDive switches it to the Fly state: it swaps the dive view
 * field for the front one, frees X movement and starts the fly loop sound. While flying, it
 * follows the closest front target with SmoothDamp, offset by xOffset and yOffset. It picks a new
 * target when the current one leaves the field or a targeted hero faints.
 */
using UnityEngine;
using System.Collections;

public class EnemyFollowingBat : EnemyFlying
{
    protected const string kAnimTrigger_WakeUp = "WakeUp";
    protected const string kAnimTrigger_DiveEnd = "DiveEnd";

    public float movementSmoothTime = 0.3f;
    public float maxSpeed = 5f;
    public float xOffset;
    public float yOffset;

    public ViewField diveViewField;

    protected enum EnemyState { Asleep, WakeUp, Dive, Fly };
    protected EnemyState _state;
    protected bool isTargetLocked;
    protected Transform targetTransform;
    protected Vector3 _smoothVelocity = Vector3.zero;
    protected Hero targetedHero;

    [FMODUnity.EventRef]
    public string sfxAggro = "event:/enemy/chaser/aggro";
    [FMODUnity.EventRef]
    public string sfxFlyLoop = "event:/enemy/chaser/fly_loop";

    protected FMOD.Studio.EventInstance _sfxFlyLoop;

    protected override void Awake()
    {
        base.Awake();

        // Only the dive field is active while asleep, and X is frozen so the dive falls straight
        // down.
        frontViewField.gameObject.SetActive(false);
        diveViewField.gameObject.SetActive(true);

        diveViewField.SeeTargetInEvent += SeeDiveTargetIn;
        // Taking damage calls SeeDiveTargetIn with null, which wakes a sleeping bat the same way a
        // sighting does.
        destructible.TakeDamageEvent += OnTakeDamage;

        rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionX;
    }

    protected void OnDisable()
    {
        if (musicManager != null && _sfxFlyLoop != null)
        {
            musicManager.ReleaseEventInstance(_sfxFlyLoop);
            _sfxFlyLoop = null;
        }
    }

    public override void OnInstantiatedFromSpawner()
    {
        anim.SetTrigger("Fly");
        // A bat made by a spawner skips sleeping and diving and starts in the Fly state.
        EndDive();
    }

    void OnTakeDamage()
    {
        SeeDiveTargetIn(null);
    }

    #region Movement

    protected override void UpdateEnemyMovement()
    {
        // No movement is applied in the Asleep, WakeUp or Dive states. The dive's fall comes only
        // from the gravity set in DoDive.
        if(_state != EnemyState.Fly)
        {
            return;
        }

        if (!isTargetLocked)
        {
            base.UpdateEnemyMovement();
        }
        else
        {
            int i = frontViewField.targets.FindIndex((Collider2D t) => t.gameObject == targetTransform.gameObject);
            // The && binds before the ||, so the bat retargets when the target is gone from the
            // front field or is a Hero who has fainted. A target that is not a Hero is followed
            // for as long as it stays in the field.
            if(i < 0 || targetedHero != null && targetedHero.heroStatus == PlayerStatus.FAINT)
            {
                TrySetNextTarget();
            }
            else
            {
                Vector3 tp = targetTransform.position;
                tp.x += xOffset;
                tp.y += yOffset;

                // maxSpeed caps the approach speed, and movementSmoothTime sets roughly how long
                // the bat takes to reach the offset point.
                transform.position = Vector3.SmoothDamp(transform.position, tp, ref _smoothVelocity, movementSmoothTime, maxSpeed);
            }
        }
    }

    #endregion

    #region Attacks & Damage

    protected override void CheckHitObject(Collision2D collision)
    {
        // Collisions during a dive go through HitObject, which ends the dive instead.
        if (_state != EnemyState.Dive)
        {
            base.CheckHitObject(collision);
        }
    }

    protected override void HitUnAttackableObject()
    {
        // While locked on a target, the base reaction to hitting an unattackable object is
        // skipped.
        if (!isTargetLocked)
        {
            base.HitUnAttackableObject();
        }
    }

    #endregion

    #region View Field

    protected void SeeDiveTargetIn(GameObject target)
    {
        // Only the first call wakes the bat. Later calls, including those from damage, do nothing.
        if (_state == EnemyState.Asleep)
        {
            _state = EnemyState.WakeUp;
            anim.SetTrigger(kAnimTrigger_WakeUp);

            //play awake sfx
            musicManager.PlayShot(sfxAggro, transform.position);
        }
    }

    protected override void SeeFrontTargetIn(GameObject target)
    {
        if (!isTargetLocked)
        {
            TrySetNextTarget();
        }
    }

    protected void TrySetNextTarget()
    {
        var t = frontViewField.GetClosestTarget();

        if (t != null)
        {
            isTargetLocked = true;
            targetTransform = t.transform;
            targetedHero = t.GetComponent<Hero>();
        }
        else
        {
            targetedHero = null;
            isTargetLocked = false;
            targetTransform = null;

            // With no target left, any vertical drift is stopped, while the horizontal velocity is
            // kept.
            Vector2 v = rigidBody2D.velocity;
            if (v.y != 0f)
            {
                v.y = 0f;
                rigidBody2D.velocity = v;
            }
        }
    }
    #endregion

    #region Dive / Fly

    protected override void ResetVars()
    {
        base.ResetVars();

        // Every reset also stops the body.
        rigidBody2D.velocity = Vector2.zero;
    }

    //Called from animation event
    public void DiveEvent()
    {
        // The guard keeps a repeated animation event from starting a second dive coroutine.
        if (_state != EnemyState.Dive)
        {
            _state = EnemyState.Dive;

            StartCoroutine(DoDive());
        }
    }

    protected IEnumerator DoDive()
    {
        rigidBody2D.gravityScale = 1f;
        yield return new WaitForSeconds(1f);

        // If a hit has already ended the dive, the state is Fly and this check does nothing.
        if (_state == EnemyState.Dive)
        {
            EndDive();
        }
    }

    public override void HitObject(Collision2D collision)
    {
        if (_state == EnemyState.Dive)
        {
            EndDive();
        }
        else
        {
            CheckHitObject(collision);
        }
    }

    protected void EndDive()
    {
        rigidBody2D.velocity = Vector2.zero;
        rigidBody2D.gravityScale = 0f;
        // This clears the X freeze set in Awake, so flying can move on both axes.
        rigidBody2D.constraints &= ~RigidbodyConstraints2D.FreezePositionX;

        anim.SetTrigger(kAnimTrigger_DiveEnd);
        _state = EnemyState.Fly;
        // Damage still calls SeeDiveTargetIn after this, but it acts only in the Asleep state.
        diveViewField.SeeTargetInEvent -= SeeDiveTargetIn;
        diveViewField.gameObject.SetActive(false);
        frontViewField.gameObject.SetActive(true);

        if (!string.IsNullOrEmpty(sfxFlyLoop))
        { 
            var musicManager = MusicManager.S;
            // The instance is stored in _sfxFlyLoop, which Update moves with the bat, Die stops
            // and OnDisable releases.
            _sfxFlyLoop = musicManager.GetEventInstance(sfxFlyLoop);
            musicManager.SetEventPosition(_sfxFlyLoop, transform.position);
            _sfxFlyLoop.start();
        }
    }
    #endregion

    protected override void Update()
    {
        base.Update();

        if (!_isDead && _sfxFlyLoop != null)
        {
            // The fly loop follows the bat while it is alive.
            musicManager.SetEventPosition(_sfxFlyLoop, transform.position);
        }
    }

    public override void Die()
    {
        base.Die();

        // The loop fades out once the base Die has marked the bat dead.
        if (_isDead && _sfxFlyLoop != null)
        {
            _sfxFlyLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }
}
