/*
 * Moves a door between its resting position and an open position offset along doorDirection,
 * driven by switch presses counted in ActiveTrigger and DeactiveTrigger. OpenDoor and CloseDoor
 * first ask the child DoorCollideCheck whether the path is blocked, then restart MoveDoor.
 * MoveDoor may pause game time to pan the camera onto the door, moves the door using unscaled
 * time, and ends in OnMoveFinished. The collide check calls back StopMoving, DoorPathBlock and
 * DoorPathClear as obstacles arrive or leave. doorStatus is copied into the collide check and
 * switches the obstacle destroyer collider, and the icons are tinted to show progress.
 */
using FMODUnity;
using FMOD.Studio;
using UnityEngine;
using System.Collections;

public class ActiveDoorControl : ActiveObject
{
    /// <summary>
    /// Chooses an icon tint in SetIconColor; the tint also depends on isOneTimeDoor and
    /// isTurnbaseDoor.
    /// </summary>
    protected enum DoorIconState { Closed, Moving, Opened, Locked };

    /// <summary>
    /// FMOD parameter on doorSound, set to 0 when a move starts and to 1 in OnMoveFinished.
    /// </summary>
    private const string kSfxParamEnd = "end";
    public DoorSwitchDirections doorDirection;
    protected DoorCollideCheck doorScript;
    protected BoxCollider2D doorCollider;
    public BoxCollider2D obstacleDestroyer;
    public bool fadeDoor;
    public bool focusCamera = true; // Enable camera focus when door opens
    /// <summary>
    /// Seconds DeactiveTrigger waits before CloseDoor when the door is at rest; zero or less closes
    /// at once.
    /// </summary>
    public float delayCloseTime;
    public bool isOneTimeDoor;
    public bool isTurnbaseDoor;
    /// <summary>
    /// Set once a one-time door finishes opening; after that ActiveTrigger, DeactiveTrigger and
    /// DoorPathClear do nothing for this door.
    /// </summary>
    protected bool isDeactive;
    public float openSpeed;
    public SpriteRenderer[] activeIcons;
    /// <summary>
    /// Local-space target of an open move; IsOpenOrOpening compares the door's local position to it
    /// exactly.
    /// </summary>
    protected Vector3 openPosition;
    protected Vector3 originalPosition;
    /// <summary>
    /// Direction of the current or last move: true toward openPosition, false toward
    /// originalPosition.
    /// </summary>
    protected bool isOpenDoor;

    /// <summary>
    /// Handle of the running MoveDoor. It is cleared when the move ends or by StopMoving, and any
    /// old move is stopped before a new one starts, so only one moves the door.
    /// </summary>
    protected Coroutine _movingCoroutine = null;
    /// <summary>
    /// Stays true while MoveDoor waits for the camera; either camera callback clears it.
    /// </summary>
    protected bool _isWaitingForCamFocus = false;
    /// <summary>
    /// Set when the player skips the camera focus, so MoveDoor neither pans back nor waits for the
    /// pan afterwards.
    /// </summary>
    protected bool _isCamFocusSkipped = false;

    /// <summary>
    /// Changed only through SetState, so the obstacle destroyer stays in step with it.
    /// </summary>
    protected DoorState doorStatus;

    /// <summary>
    /// Created on the first move that has a sound and released in OnDisable.
    /// </summary>
    protected EventInstance doorSound;
    [EventRef]
    public string sfx_door;

    void Start()
    {
        // Both lookups include this object itself; the collider's size sets how far the door
        // travels.
        doorScript = transform.GetComponentInChildren<DoorCollideCheck>();
        doorCollider = transform.GetComponentInChildren<BoxCollider2D>();
        if (doorScript != null)
        {
            // Links the collide check back to this door so it can stop or reverse it.
            doorScript.connectControl = this;
            doorScript.moveDirection = doorDirection;
        }

        originalPosition = transform.localPosition;
        openPosition = originalPosition;
        // Every direction offsets by the collider's height (size.y): a height of 3 with RIGHT
        // gives originalPosition + (3, 0, 0).
        if (doorDirection == DoorSwitchDirections.UP)
            openPosition += Vector3.up * doorCollider.size.y;
        else if (doorDirection == DoorSwitchDirections.DOWN)
            openPosition += Vector3.down * doorCollider.size.y;
        else if (doorDirection == DoorSwitchDirections.LEFT)
            openPosition += Vector3.left * doorCollider.size.y;
        else if (doorDirection == DoorSwitchDirections.RIGHT)
            openPosition += Vector3.right * doorCollider.size.y;

        // Starts with every icon in the closed tint and the obstacle destroyer disabled.
        SetIconColor(-1, DoorIconState.Closed);
        SetState(DoorState.NotMoving);
    }

    void OnDisable()
    {
        var mm = MusicManager.S;
        // Hands the FMOD instance back to the music manager and drops the reference, so a
        // re-enabled door creates a new one.
        if (mm != null && doorSound != null)
        {
            mm.ReleaseEventInstance(doorSound);
            doorSound = null;
        }
    }

    protected void SetState(DoorState newState)
    {
        doorStatus = newState;
        // The destroyer collider is live only while the door is moving.
        if (obstacleDestroyer != null)
            obstacleDestroyer.enabled = doorStatus != DoorState.NotMoving;
    }

    /// <summary>
    /// Runs one open or close move in this order: optional camera focus with game time paused,
    /// sound start, unscaled lerp to the target, OnMoveFinished, camera return, time scale restore.
    /// </summary>
    protected IEnumerator MoveDoor()
    {
        Transform doorTransform = transform;

        var cameraManager = CameraManager.S;
        // Only opening moves focus the camera, and never during a cut scene.
        if (isOpenDoor && focusCamera && GameManager.S.currentGameStatus != GameStatuses.CUT_SCENE)
        {
            // Pause game logic but keep rendering loop active
            Time.timeScale = 0f;

            _isWaitingForCamFocus = true;
            _isCamFocusSkipped = false;

            // Either callback ends the wait loop below: reaching the target or being skipped.
            StartCoroutine(cameraManager.SkippableCameraFocusCoroutine(doorTransform, OnCameraReachedTarget, OnCameraFocusSkipped));

            // yield return null still resumes every frame while timeScale is 0, so this loop keeps
            // polling.
            while (_isWaitingForCamFocus)
                yield return null;
        }

        if (!string.IsNullOrEmpty(sfx_door))
        {
            // The instance is created once and reused by later moves and by CloseDoor.
            if (doorSound == null)
                doorSound = MusicManager.S.GetEventInstance(sfx_door);

            MusicManager.S.SetEventPosition(doorSound, transform.position);

            // Resets end to 0 for this move; OnMoveFinished sets it to 1.
            doorSound.setParameterValue(kSfxParamEnd, 0);
            doorSound.setVolume(MusicManager.S.sfxVolume);
            doorSound.start();
        }

        // Starts from the current position, so a move reversed midway covers only the remaining
        // distance and takes proportionally less time.
        Vector3 startPosition = doorTransform.localPosition;
        Vector3 endPosition = isOpenDoor ? openPosition : originalPosition;
        float speed = openSpeed;
        // Closing moves of the reset door subclass use its closeSpeed instead of openSpeed.
        if (doorStatus == DoorState.Closing && this is ActiveResetDoorControl)
            speed = (this as ActiveResetDoorControl).closeSpeed;
        // Example: 3 units at speed 1.5 gives a 2 second move; a door already at its target gives
        // duration 0 and skips the loop.
        float journeyLength = Vector2.Distance(startPosition, endPosition);
        float duration = journeyLength / speed;
        float timeElapsed = 0f;

        while (timeElapsed < duration)
        {
            yield return null;
            // Unscaled time keeps the door moving while timeScale is 0 for the camera focus.
            timeElapsed += Time.unscaledDeltaTime;
            // Clamping makes the last step land exactly on endPosition, which the equality test in
            // IsOpenOrOpening needs.
            timeElapsed = Mathf.Min(timeElapsed, duration);
            doorTransform.localPosition = Vector3.Lerp(startPosition, endPosition, (timeElapsed / duration));
        }

        // Runs before the camera returns, so state, icons and sound settle as soon as the door
        // stops.
        OnMoveFinished();

        // Unless the focus was skipped, returns the camera and waits until the active camera stops
        // panning or the player skips.
        if (focusCamera && !_isCamFocusSkipped)
        {
            cameraManager.CameraFocusReturn();
            yield return null;
            var cam = cameraManager.GetActiveCamera();
            while (cam.IsPanning() && !_isCamFocusSkipped)
                yield return null;
        }

        // restore time scale
        if (GameManager.S.currentGameStatus == GameStatuses.IN_GAME)
            Time.timeScale = 1f;

        // Clearing the handle tells OpenDoor, CloseDoor and StopMoving that no move is running.
        _movingCoroutine = null;
    }

    protected void OnCameraReachedTarget()
    {
        // The camera has arrived, so the door may start moving.
        _isWaitingForCamFocus = false;
    }

    protected void OnCameraFocusSkipped()
    {
        // The door starts moving, and the skip is recorded so no return pan follows.
        _isWaitingForCamFocus = false;
        _isCamFocusSkipped = true;
    }

    /// <summary>
    /// Ends a move. A one-time door that opened is deactivated and shown green, and a turn-based
    /// door resets its icons. The sound gets end = 1, and both this door and the collide check
    /// return to NotMoving.
    /// </summary>
    protected virtual void OnMoveFinished()
    {
        if (isOneTimeDoor && isOpenDoor)
        {
            isDeactive = true;
            SetIconColor(-1, DoorIconState.Opened);
        }
        else if (isTurnbaseDoor && activeIcons.Length > 0)
        {
            SetIconColor(-1, DoorIconState.Closed);
        }
        if (doorSound != null)
        {
            doorSound.setParameterValue(kSfxParamEnd, 1);
        }
        SetState(DoorState.NotMoving);
        if (doorScript != null)
        {
            doorScript.doorStatus = DoorState.NotMoving;
        }
    }

    /// <summary>
    /// Maps a state to a tint, then paints one icon, or all of them when iconIndex is -1.
    /// Color.clear means no tint and leaves the icons unchanged; this is what happens for a
    /// one-time turn-based door in Moving, and for an Opened door that is neither one-time nor
    /// turn-based.
    /// </summary>
    protected void SetIconColor(int iconIndex, DoorIconState state)
    {
        var color = Color.clear;
        if (state == DoorIconState.Closed)
        {
            if (isOneTimeDoor)
            {
                color = new Color(0.56f, 0.56f, 0.56f);
            }
            else
            {
                color = new Color(0, 0.3f, 0.3f);
            }
        }
        else if (state == DoorIconState.Moving)
        {
            if (!isOneTimeDoor)
            {
                color = new Color(0, 1, 1);
            }
            else if (!isTurnbaseDoor)
            {
                color = Color.yellow;
            }
        }
        else if (state == DoorIconState.Opened)
        {
            if (isOneTimeDoor)
            {
                color = Color.green;
            }
            else if (isTurnbaseDoor)
            {
                color = new Color(0, 1, 1);
            }
        }
        else if (state == DoorIconState.Locked)
        {
            color = Color.red;
        }

        if (color != Color.clear)
        {
            if (iconIndex == -1)
            {
                for (int i = 0; i < activeIcons.Length; i++)
                    activeIcons[i].color = color;
            }
            else
            {
                // Callers check activeIcons.Length before passing an index.
                activeIcons[iconIndex].color = color;
            }
        }
    }

    /// <summary>
    /// True while the door opens or stands fully open; a door stopped short of open is not, so it
    /// can resume.
    /// </summary>
    protected bool IsOpenOrOpening()
    {
        return (isOpenDoor && transform.localPosition == openPosition) || doorStatus == DoorState.Opening;
    }

    /// <summary>
    /// Returns early if the door is already opening or fully open. The collide check is set to
    /// Opening first, so IsPathBlocked tests the open-side list; when blocked it drops back to
    /// NotMoving and the door stays put.
    /// </summary>
    protected virtual void OpenDoor()
    {
        if (IsOpenOrOpening())
            return;

        if (doorScript != null)
        {
            doorScript.doorStatus = DoorState.Opening;
            if (doorScript.IsPathBlocked())
                return;
        }

        // A fading door only disables its collider and tweens to transparent over one second;
        // isOpenDoor and doorStatus stay unchanged.
        if (fadeDoor)
        {
            gameObject.GetComponent<Collider2D>().enabled = false;
            LeanTween.color(gameObject, Color.clear, 1);
        }
        else
        {
            SetState(DoorState.Opening);
            isOpenDoor = true;
            // Stopping the previous move lets a close reverse into an open from wherever the door
            // is.
            if (_movingCoroutine != null) StopCoroutine(_movingCoroutine);
            _movingCoroutine = StartCoroutine(MoveDoor());
        }
    }

    /// <summary>
    /// Unlike OpenDoor, there is no early return for a door that is already closed or closing; the
    /// path check uses the close-side list.
    /// </summary>
    protected void CloseDoor()
    {
        if (doorScript != null)
        {
            doorScript.doorStatus = DoorState.Closing;
            if (doorScript.IsPathBlocked())
                return;
        }
        
        if (fadeDoor)
        {
            gameObject.GetComponent<Collider2D>().enabled = true;
            LeanTween.color(gameObject, Color.white, 1);
        }
        else
        {
            // Restarts only an instance that an earlier move has already created.
            if (doorSound != null)
            {
                doorSound.setParameterValue(kSfxParamEnd, 0);
                doorSound.setVolume(MusicManager.S.sfxVolume);
                doorSound.start();
            }

            SetState(DoorState.Closing);
            isOpenDoor = false;
            if (_movingCoroutine != null) StopCoroutine(_movingCoroutine);
            _movingCoroutine = StartCoroutine(MoveDoor());
        }
    }

    /// <summary>
    /// Called by the collide check when an obstacle enters the current path. Stopping the coroutine
    /// can leave timeScale at 0 from the camera focus, so it is restored during normal play.
    /// </summary>
    public void StopMoving()
    {
        SetState(DoorState.NotMoving);
        if (_movingCoroutine != null)
        {
            StopCoroutine(_movingCoroutine);
            _movingCoroutine = null;
            if (GameManager.S.currentGameStatus == GameStatuses.IN_GAME)
                Time.timeScale = 1f;
        }
    }

    /// <summary>
    /// Called after each tracked collision: one-time and turn-based doors reverse direction, and
    /// other doors are left to StopMoving.
    /// </summary>
    public void DoorPathBlock()
    {
        if (isOneTimeDoor || isTurnbaseDoor)
        {
            if (isOpenDoor)
                CloseDoor();
            else
                OpenDoor();
        }
    }

    /// <summary>
    /// Called when an obstacle leaves. A one-time door that is not yet spent tries to open again. A
    /// counting door compares the inherited currentTriggerSwitch with switchNumber and closes or
    /// opens. A turn-based door waits for its next trigger.
    /// </summary>
    public void DoorPathClear()
    {
        if (isOneTimeDoor)
        {
            if (isDeactive == false)
                OpenDoor();
        }
        else if (isTurnbaseDoor == false)
        {
            if (currentTriggerSwitch < switchNumber && doorStatus != DoorState.Closing)
                CloseDoor();
            else if (currentTriggerSwitch == switchNumber && doorStatus != DoorState.Opening)
                OpenDoor();
        }
    }

    /// <summary>
    /// A turn-based door toggles on every press. Otherwise each press lights the next icon and
    /// raises the count, and reaching switchNumber opens the door. Example: with switchNumber 2,
    /// the first press lights icon 0, and the second lights icon 1 and opens.
    /// </summary>
    public override void ActiveTrigger()
    {
        if (isDeactive)
            return;

        if (isTurnbaseDoor)
        {
            if (isOpenDoor)
                CloseDoor();
            else
                OpenDoor();

            if (activeIcons.Length > 0)
                SetIconColor(0, DoorIconState.Opened);
        }
        else
        {
            if (activeIcons.Length > currentTriggerSwitch)
                SetIconColor(currentTriggerSwitch, DoorIconState.Moving);
            
            currentTriggerSwitch++;
            if (currentTriggerSwitch >= switchNumber && doorStatus != DoorState.Opening)
            {
                // Cancels a close still pending from DeactiveTrigger, so a quick re-press keeps
                // the door open.
                if (delayCloseTime > 0)
                    CancelInvoke("CloseDoor");
                OpenDoor();
            }
        }
    }

    /// <summary>
    /// Undoes one press. After the decrement, the count indexes the icon the matching ActiveTrigger
    /// lit, so that icon goes back to the closed tint.
    /// </summary>
    public override void DeactiveTrigger()
    {
        if (isDeactive)
            return;

        currentTriggerSwitch--;
        if (isTurnbaseDoor)
        {
            if (activeIcons.Length > 0)
                SetIconColor(0, DoorIconState.Closed);
        }
        else
        {
            if (activeIcons.Length > currentTriggerSwitch)
                SetIconColor(currentTriggerSwitch, DoorIconState.Closed);
            
            if (currentTriggerSwitch < switchNumber && doorStatus != DoorState.Closing)
            {
                // Only a door at rest waits delayCloseTime; a moving one closes at once. One-time
                // doors never close from here.
                if (delayCloseTime > 0f && doorStatus == DoorState.NotMoving && isOneTimeDoor == false)
                    Invoke("CloseDoor", delayCloseTime);
                else if (isOneTimeDoor == false)
                    CloseDoor();
            }
        }
    }

    /// <summary>
    /// True once a one-time door has received all of its switch presses.
    /// </summary>
    public bool CanDeactivateSwitches()
    {
        return isOneTimeDoor && (currentTriggerSwitch >= switchNumber);
    }

    /// <summary>
    /// Tints every icon red and changes nothing else.
    /// </summary>
    public void LockDoor()
    {
        SetIconColor(-1, DoorIconState.Locked);
    }
}
