/*
 * Ground enemy that flies, records its starting height and plays a looping FMOD movement sound
 * that follows it. StopMovement can take it out of flight by releasing the Y constraint.
 * ResumeMovement then locks Y and runs CheckReturnFloat, which keeps upSpeed at the horizontal
 * speed until the body is back at originY, then restores flight and resumes through the flying
 * branch. The sound instance is created in OnEnable and released in OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class EnemyFloat : EnemyGround
{
    [EventRef]
    public string sfxMoveLoop;
    
    protected float originY;
    protected float upSpeed;
    protected Coroutine _resumeFloatCoroutine;
    protected EventInstance _sfxMoveLoop;

    protected override void Start()
    {
        base.Start();
        _isFlying = true;
        originY = transform.position.y;
    }

    protected void OnEnable()
    {
        if (!string.IsNullOrEmpty(sfxMoveLoop))
        {
            musicManager = MusicManager.S;
            // Assigned here because OnEnable runs before Start.
            _sfxMoveLoop = musicManager.GetEventInstance(sfxMoveLoop);

            musicManager.SetEventPosition(_sfxMoveLoop, transform.position);
            _sfxMoveLoop.start();
        }
    }

    protected virtual void OnDisable()
    {
        if (musicManager != null && _sfxMoveLoop != null)
        {
            musicManager.ReleaseEventInstance(_sfxMoveLoop);
            _sfxMoveLoop = null;
        }
    }

    protected override void GroundCheck()
    {
        // The ground check is skipped while the enemy is not flying.
        if (!_isFlying) {
            return;
        }

        base.GroundCheck();
    }

    protected override void UpdateEnemyMovement() {
        if (groundCheck.IsFrontFootBlocked()) {
            Flip();
        }

        if (_sfxMoveLoop != null)
        {
            musicManager.SetEventPosition(_sfxMoveLoop, transform.position);
        }

        base.UpdateEnemyMovement();
    }

    public override void StopMovement(bool freezeX, bool freezeY)
    {
        if (_resumeFloatCoroutine != null) {
            StopCoroutine(_resumeFloatCoroutine);
            _resumeFloatCoroutine = null;
        }

        if (_sfxMoveLoop != null)
        {
            _sfxMoveLoop.stop(STOP_MODE.ALLOWFADEOUT);
        }

        base.StopMovement(freezeX, freezeY);

        if (!freezeY) {
            _isFlying = false;
            // The XOR runs only when the bit is set, so it always clears FreezePositionY and never
            // sets it.
            if ((rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) {
                rigidBody2D.constraints ^= RigidbodyConstraints2D.FreezePositionY;
            }
        }
    }

    public override void ResumeMovement()
    {
        // Out of flight: wait in CheckReturnFloat before the normal resume.
        if (!_isFlying) {
            // Manually stop y position change
            rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionY;
            _resumeFloatCoroutine = StartCoroutine(CheckReturnFloat());
        } else {
            base.ResumeMovement();
            if (_sfxMoveLoop != null)
            {
                _sfxMoveLoop.start();
            }
        }
    }

    protected IEnumerator CheckReturnFloat() {
        var _transform = transform;
        while (_transform.position.y < originY) {
            upSpeed = speedH;
            yield return null;
        }

        upSpeed = 0;
        _isFlying = true;
        // _isFlying is now true, so this call takes the normal resume branch and restarts the loop
        // sound.
        ResumeMovement();
        _resumeFloatCoroutine = null;
    }

    public virtual void Drop() {
        rigidBody2D.gravityScale = originGravity;
        // Only undoes a climb in progress, and then restores the original horizontal speed.
        if (upSpeed != 0) {
            upSpeed = 0;
            speedH = originSpeed;
        }
    }
}
