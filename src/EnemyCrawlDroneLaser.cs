/*
 * Crawling drone that stops at intervals to fire a laser, with looping FMOD sounds for movement
 * and for the laser. Enabling starts the walk animation, the movement loop and the Fire coroutine;
 * disabling stops the coroutine, ends any attack and releases both sound instances. Attack halts
 * movement, which fades the movement sound, and opens the laser; FinishAttack resumes movement,
 * which restarts that sound, and closes the laser.
 */
using UnityEngine;
using System.Collections;
using FMOD.Studio;
using FMODUnity;

public class EnemyCrawlDroneLaser : EnemyCrawl
{
    protected const string kAnimParam_Walk = "Walk";

    [EventRef] public string sfxlaserLoop = "event:/enemy/crawling_laser/laser_loop";
    [EventRef] public string sfxMoveLoop = "event:/enemy/crawling_laser/movement_loop";
    protected EventInstance _sfxLaserLoop;
    protected EventInstance _sfxMoveLoop;

    public float fireTime;
    public float fireRate;
    public HazardSentryLaser laserControl;

    private Coroutine _fireCoroutine;

    #region MonoBehaviour
    protected void OnEnable()
    {
        anim.SetBool(kAnimParam_Walk, true);
        if (!string.IsNullOrEmpty(sfxMoveLoop))
        {
            musicManager = MusicManager.S;
            // The instance is only fetched while the field is null, which OnDisable sets after
            // releasing it.
            if (_sfxMoveLoop == null)
            {
                _sfxMoveLoop = musicManager.GetEventInstance(sfxMoveLoop);
            }
            musicManager.SetEventPosition(_sfxMoveLoop, transform.position);
            _sfxMoveLoop.start();
        }

        _fireCoroutine = StartCoroutine(Fire());
    }

    protected void OnDisable()
    {
        // FinishAttack is only called when the coroutine was still running, so a drone disabled
        // mid-fire has its laser closed.
        if (_fireCoroutine != null)
        {
            StopCoroutine(_fireCoroutine);
            _fireCoroutine = null;
            FinishAttack();
        }

        if (musicManager != null)
        {
            if (_sfxLaserLoop != null)
            {
                musicManager.ReleaseEventInstance(_sfxLaserLoop);
                _sfxLaserLoop = null;
            }

            if (_sfxMoveLoop != null)
            {
                musicManager.ReleaseEventInstance(_sfxMoveLoop);
                _sfxMoveLoop = null;
            }
        }
    }
    #endregion

    private IEnumerator Fire()
    {
        WaitForSeconds waitFireRate = new WaitForSeconds(fireRate);
        while (enabled)
        {
            yield return waitFireRate;
            // Fires only when upright on a surface: rotations and airborne time are waited out
            // before each shot.
            while (isRotating || !grounded)
            {
                yield return null;
            }

            Attack();

            float timeElapsed = 0f;
            while (timeElapsed < fireTime)
            {
                float currentAngle = transform.rotation.eulerAngles.z;
                // Stops the beam early once the drone leaves a right angle, e.g. 268.7 rounds to
                // 269 and breaks, while 270 keeps firing.
                if (Mathf.RoundToInt(currentAngle) % 90 != 0) { break; }
                yield return null;
                timeElapsed += Time.deltaTime;
            }
            FinishAttack();
        }

        _fireCoroutine = null;
    }

    protected override void EnemyDrop()
    {
        // Closes the laser and stops its sound before the base drop logic runs.
        if (isAttacking) { FinishAttack(); }
        base.EnemyDrop();
    }

    #region Abstract Methods
    protected override void Attack()
    {
        isAttacking = true;
        isMovementOverride = true;
        StopMovement();
        anim.SetBool(kAnimParam_Walk, false);

        // fire
        laserControl.ActiveTrigger();
        if (!string.IsNullOrEmpty(sfxlaserLoop))
        {
            if (_sfxLaserLoop == null)
            {
                _sfxLaserLoop = musicManager.GetEventInstance(sfxlaserLoop);
            }
            musicManager.SetEventPosition(_sfxLaserLoop, transform.position);
            _sfxLaserLoop.start();
        }
    }

    protected override void FinishAttack()
    {
        // Nothing to undo when neither attacking nor the laser collider is on, which lets
        // OnDisable and EnemyDrop call it freely.
        if (!isAttacking && !laserControl.laserCollider.enabled) { return; }

        isAttacking = false;
        isMovementOverride = false;
        ResumeMovement();
        anim.SetBool(kAnimParam_Walk, true);

        if (_sfxLaserLoop != null)
        {
            _sfxLaserLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        laserControl.DeactiveTrigger();
    }
    #endregion

    #region Audio Event
    public override void ResumeMovement()
    {
        base.ResumeMovement();
        if (_sfxMoveLoop != null)
        {
            _sfxMoveLoop.start();
        }
    }

    public override void StopMovement()
    {
        base.StopMovement();
        if (_sfxMoveLoop != null)
        {
            _sfxMoveLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }
    #endregion
}
