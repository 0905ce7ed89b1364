/*
 * Moves a platform through an ordered list of points, depending on machineType: continuously, with
 * a pause at each point, or one step per switch activation. MoveToNextPoint picks the neighbouring
 * point in the current direction and starts MovingCoroutine. When isRotate is set it wraps around
 * the list; otherwise it reverses at the ends, or stops there with stopAtLastPoint. The coroutine
 * interpolates at movingSpeed, positions the looping FMOD sound and calls OnReachedTarget on
 * arrival. That call chains the next move for the non-switch modes, or while a switch target is
 * still ahead. A non-null _moveCoroutine marks the platform as moving throughout. Dialog start and
 * end events pause and resume the movement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

public class MovingPlatform : ActiveObject {
    public MachineTypes machineType;
    public Transform platformTransform;//the tran of platform which need to move
    public Transform[] movingPoints = new Transform[2];//platform transform point container
    public float movingSpeed = 1f;//platform's moving speed
    [Tooltip("Cycle around to the beginning/end instead of reversing direction")]
    public bool isRotate = true;//rotate or switch direction
    public float pointStopTime = 3f;
    public int currentPoint = 0;//local platform Transform
    public bool stopAtLastPoint;//stop at last point(not support rotation)

    [FMODUnity.EventRef] public string sfx_moving = "event:/prop/platform_verttrack";
    public string[] sfx_movingPoints;

    protected MovingPlatformDirection direction = MovingPlatformDirection.Forward;
    protected EventInstance movingSound;
    protected Coroutine _moveCoroutine;
    protected bool _isPaused;
    protected int numMovingPoints;
    /// <summary>
    /// _currIndex is the point being moved to or last reached; _targetIndex is where switch
    /// activations want the platform to end up.
    /// </summary>
    protected int _currIndex;
    protected int _targetIndex;

	private void Awake() {
        foreach (Transform t in movingPoints) {
            if (t == null) {
                // Disabling in Awake keeps Start from running until the component is enabled.
                enabled = false;
                Debug.LogError($"{this} contains null values in movingPoints array; disabling component");
                break;
            }
        }
    }

	// Use this for initialization
	void Start () {
        if (platformTransform == null) {
            // Without a separate transform, the component's own object moves.
            platformTransform = transform;
        }

        numMovingPoints = movingPoints.Length;
        if (numMovingPoints < 2) {
            enabled = false;
            Debug.LogWarning($"{this}: not enough movingPoints; disabling component");
            return;
        }

        _currIndex = currentPoint;
        _targetIndex = _currIndex;
        platformTransform.position = movingPoints[_currIndex].position;
        // NONE and TIME_BASED start moving at once; the switch modes wait for a trigger.
        if(machineType == MachineTypes.NONE || machineType == MachineTypes.TIME_BASED) {
            MoveToNextPoint();//delay invoke active
        }

        var dialogController = DialogController.S;
        dialogController.conversationStartedEvent += OnConversationStarted;
        dialogController.conversationEndedEvent += OnConversationEnded;

        // A platform that starts during a conversation already in progress starts paused.
        if(dialogController.DialogSystemController.IsConversationActive) {
            SetPaused(true);
        }
    }

    private void OnDestroy() {
        var manager = MusicManager.S;
        // Releases the sound instance this component obtained.
        if(manager != null && movingSound != null) {
            manager.ReleaseEventInstance(movingSound);
            movingSound = null;
        }

        var dialogController = DialogController.S;
        if(dialogController != null) {
            dialogController.conversationStartedEvent -= OnConversationStarted;
            dialogController.conversationEndedEvent -= OnConversationEnded;
        }
    }

    private void OnConversationStarted() {
        SetPaused(true);
    }

    private void OnConversationEnded() {
        SetPaused(false);
    }

    private void SetPaused(bool isPaused) {
        if(_isPaused == isPaused) {
            return;
        }

        _isPaused = isPaused;
        // The sound is paused only while a move is running; the coroutine itself reads _isPaused
        // every frame.
        bool isMoving = _moveCoroutine != null;
        if(isMoving && movingSound != null) {
            movingSound.setPaused(_isPaused);
        }
    }

    public void SetDirection(MovingPlatformDirection newDirection) {
        if(direction == newDirection) {
            return;
        }

        direction = newDirection;
        
        // Reversing mid-move retargets at once: when heading forward to point 2, switching to
        // Backward sends the platform from where it stands toward point 1.
        bool isMoving = _moveCoroutine != null;
        if (isMoving) {
            StopCoroutine(_moveCoroutine);
            _moveCoroutine = null;
            MoveToNextPoint();
        }
    }

    public void TrySnapToPoint(Transform point) {
        // Points that are not in movingPoints are ignored.
        int index = Array.IndexOf(movingPoints, point);
        if(index < 0) {
            return;
        }

        // The stopped handle is cleared and its sound stopped, so callers checking isMoving see the
        // platform as idle unless OnReachedTarget starts a new move.
        if(_moveCoroutine != null) {
            StopCoroutine(_moveCoroutine);
            _moveCoroutine = null;
            if (movingSound != null) {
                movingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
        }

        _currIndex = index;
        _targetIndex = _currIndex;
        platformTransform.position = movingPoints[_currIndex].position;

        // Treats the snap as an arrival, so the automatic modes carry on from the new point.
        OnReachedTarget();
    }

    protected void MoveToNextPoint(float delay = 0f) {
        // With isRotate and four points, moving forward from 3 wraps to 0, and moving backward
        // from 0 gives 3.
        int nextIdx = _currIndex + (int)direction;
        if (isRotate) {
            if (nextIdx == numMovingPoints) {
                nextIdx = 0;
            }else if (nextIdx < 0) {
                nextIdx += numMovingPoints;
            }
        }else {
            // Without isRotate the platform bounces: moving forward past the last index turns back
            // to the one before it; stopAtLastPoint instead ends movement at either end.
            if(direction == MovingPlatformDirection.Forward && nextIdx == numMovingPoints) {
                if(stopAtLastPoint) return;
                direction = MovingPlatformDirection.Backward;
                nextIdx = _currIndex - 1;
            }else if(direction == MovingPlatformDirection.Backward && nextIdx < 0) {
                if(stopAtLastPoint) return;
                direction = MovingPlatformDirection.Forward;
                nextIdx = _currIndex + 1;
            }
        }

        if(nextIdx >= numMovingPoints) {
            Debug.LogWarning($"nextIdx {nextIdx} is invalid, numMovingPoints {numMovingPoints}");
            return;
        } else {
            // The destination is stored as the move starts, so during travel _currIndex names the
            // target point.
            _currIndex = nextIdx;
            _moveCoroutine = StartCoroutine(MovingCoroutine(delay));
        }
    }

    protected virtual void OnReachedTarget() {
        if (stopAtLastPoint && _currIndex == numMovingPoints - 1) {
            return;//any action(timer, switch)wouldn't get reaction
        }

        if (machineType == MachineTypes.NONE){
            MoveToNextPoint();
        } else if(machineType == MachineTypes.TIME_BASED){
            MoveToNextPoint(pointStopTime);
        } else if(machineType == MachineTypes.SWITCH_BASE) {
            // SWITCH_BASE keeps stepping until it reaches the index that triggers accumulated in
            // _targetIndex during travel.
            if(_currIndex != _targetIndex) {
                MoveToNextPoint();
            }
        } else if(machineType == MachineTypes.SWITCH_TURNBASED) {

        }
    }
    
    IEnumerator MovingCoroutine(float delay) {
        if (delay > 0f) {
            yield return new WaitForSeconds(delay);
        }

        Vector3 moveStartPoint = platformTransform.position;
        Vector3 moveEndPoint = movingPoints[_currIndex].position;
        float journeyLength = Vector3.Distance(moveStartPoint, moveEndPoint);
        // Duration is distance over speed: 6 units at 2 per second take 3 seconds.
        float totalTime = journeyLength / movingSpeed;
        float timeElapsed = 0f;

        var musicManager = MusicManager.S;
        if (!string.IsNullOrEmpty(sfx_moving)) {
            if (movingSound == null) {
                movingSound = musicManager.GetEventInstance(sfx_moving);
            }
            musicManager.SetEventPosition(movingSound, platformTransform.position);
            // The looping sound is created once and restarted on each move.
            movingSound.start();
        }
        if(sfx_movingPoints != null) {
            // Plays a one-shot for the destination index, skipped when the array is shorter or the
            // entry is empty.
            if(_currIndex < sfx_movingPoints.Length) {
                var sfxName = sfx_movingPoints[_currIndex];
                if (!string.IsNullOrEmpty(sfxName)) {
                    musicManager.PlayShot(sfxName, platformTransform.position);
                }
            }
        }

        while (timeElapsed < totalTime) {
            // While paused, no time accumulates, so the move resumes where it stopped.
            if (_isPaused) {
                yield return null;
                continue;
            }

            float t = timeElapsed / totalTime;
            platformTransform.position = Vector3.Lerp(moveStartPoint, moveEndPoint, t);
            if (movingSound != null) {
                musicManager.SetEventPosition(movingSound, platformTransform.position);
            }

            yield return null;
            // Time is added after the yield, so the first frame places the platform at the start
            // point.
            timeElapsed += Time.deltaTime;
        }

        // Snaps to the end, since t stays below 1 inside the loop.
        platformTransform.position = moveEndPoint;
        _moveCoroutine = null;

        // Stopped before OnReachedTarget, so a chained move that restarts the sound keeps it
        // playing.
        if (movingSound != null) {
            movingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        OnReachedTarget();
    }
     
    //主动触发
    public override void ActiveTrigger() {
        ++currentTriggerSwitch;

        if(currentTriggerSwitch >= switchNumber) {
            bool isMoving = _moveCoroutine != null;
            // SWITCH_HOLD resumes a paused move once the count is reached.
            if (isMoving && machineType == MachineTypes.SWITCH_HOLD ) {
                SetPaused(false);
            }
            else if(!isMoving) {
                MoveToNextPoint();
                // With no move running, the new destination becomes the target.
                _targetIndex = _currIndex;
            }
            else {
                // During a move, each further activation pushes the target one point further; with
                // isRotate and four points, a target of 3 moving forward gives (4 + 4) % 4 = 0.
                _targetIndex += (int)direction;
                if (isRotate) {
                    _targetIndex = (_targetIndex + numMovingPoints) % numMovingPoints;
                }
            }
        }
    }

    //方向相反的主动触发
    public override void DeactiveTrigger() {
        --currentTriggerSwitch;

        // SWITCH_HOLD pauses a running move when the count drops below the threshold.
        if(currentTriggerSwitch < switchNumber && machineType == MachineTypes.SWITCH_HOLD && _moveCoroutine != null) {
            SetPaused(true);
        }
    }

    //withSwitch condition
    public void CheckSwitch() {
        bool isMoving = _moveCoroutine != null;
        // Matches the idle case of ActiveTrigger, without changing the count.
        if (!isMoving && currentTriggerSwitch >= switchNumber) {
            MoveToNextPoint();
            _targetIndex = _currIndex;
        }
    }

    private void OnDrawGizmos() {
        if(movingPoints == null || movingPoints.Length < 2) {
            return;
        }

        var prev = movingPoints[0];
        numMovingPoints = movingPoints.Length;
        for(int i = 1; i < numMovingPoints; ++i) {
            // Segments ending before currentPoint are drawn gray, the rest cyan.
            Gizmos.color = i < currentPoint ? Color.gray : Color.cyan;

            var next = movingPoints[i];
            if (prev != null && next != null) {
                Gizmos.DrawLine(prev.position, next.position);
            }
            
            prev = next;
        }
    }
}
