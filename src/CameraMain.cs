/*
 * Moves a Unity camera toward a point of interest on each fixed step, keeps it inside the current
 * room, zooms along z from the distance between two focus heroes, and adds shake and kickback
 * offsets on top. FixedUpdate follows the poi unless a DoCameraPan coroutine is running; in that
 * case it follows _cameraPanPosition, and the pan calls cameraManager.FinishFocus when it ends.
 * Every path reads and writes the shared camPos, poiPos, _tempOffset, shakeOffset and the
 * minX/maxX/minY/maxY limits. The limits only mean something after SetCurrentRoom or
 * UpdateScreenLimit has run with a room set, and Awake needs the camera field to be assigned.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class CameraShakeParams {
    public float duration = 0.25f;
    public float magnitude = 0.15f;
    public float speed = 12f;
}

public class CameraMain : MonoBehaviour {
    /// <summary>
    /// Taken from CameraManager.S in Awake and used for split-screen state, focus heroes, shake
    /// defaults and kickback speeds.
    /// </summary>
    protected CameraManager cameraManager;

    public PixelPerfectPerspectiveCamera pixelCamera;
    public SpriteRenderer blackBG;

    // point of interest and it's transform
    public GameObject poi = null;
    /// <summary>
    /// Cached transform of poi; SetPoi keeps the two in step.
    /// </summary>
    protected Transform poiTransform = null;
    /// <summary>
    /// Last target position computed. GetTargetPosition returns it unchanged when the split-screen
    /// hero is missing, and DoCameraPan compares it with camPos to detect arrival.
    /// </summary>
    protected Vector3 poiPos;
    /// <summary>
    /// Working camera position; on the follow path it excludes _splitScreenOffset.
    /// </summary>
    protected Vector3 camPos;
    public Vector3 camOffset;

    // how fast the camera approaches the poi
    public float camEasing = 0.1f;
    /// <summary>
    /// If the camera is closer than this to its target, UpdateFollowPlayer skips the whole step.
    /// </summary>
    public float easingDistanceThreshold = 0.01f;
    /// <summary>
    /// World units per second for pans and the temp-offset lerp; it is also the maximum speed for
    /// the paused-time SmoothDamp.
    /// </summary>
    public float speed = 15.0f;
    /// <summary>
    /// Scales hero distance into zoomLevel, where 0 maps to maxZ and 10 maps to minZ.
    /// </summary>
    public float zoomFactor = 10f;

    public float camZEasing = 0.1f;
    /// <summary>
    /// LerpOffsetX divides by this to get its duration; only a positive value makes CameraFavor
    /// animate.
    /// </summary>
    public float cameraFavorSpeed = 0;
    public bool constrainToRoomSize = false;

    /// <summary>
    /// Bounds for the camera centre, recomputed by UpdateScreenLimit from room edges and the
    /// visible extent.
    /// </summary>
    public float maxY;
    public float minY;
    public float maxX;
    public float minX;

	/// <summary>
	/// While true, SetPoi ignores new focus objects.
	/// </summary>
	public bool isPoiLocked = false;
	/// <summary>
	/// While true, FixedUpdate does nothing. CancelFocus, MoveToNextFocusPoint and the end of a pan
	/// set it back to false.
	/// </summary>
	public bool isCameraStop = false;

    // temp camera offset
    private Vector2 _tempOffset = Vector2.zero;
    /// <summary>
    /// Target of the temporary offset; LerpTempOffset eases _tempOffset toward it.
    /// </summary>
    private Vector2 _targetTempOffset = Vector2.zero;

    /// <summary>
    /// A value of -1 means unset. Any larger value overrides the computed zoom as a Lerp factor
    /// from maxZ to minZ.
    /// </summary>
    private float _temporaryZoomLevel = -1.0f;

    // camera shake
    protected bool isShaking = false;
    /// <summary>
    /// Added to the position after each fixed step while isShaking is true; shake and kickback both
    /// write it.
    /// </summary>
    protected Vector2 shakeOffset = Vector2.zero;

    protected Vector3 _splitScreenOffset = Vector3.zero;

    // unchanging variable of half-x distance
    private float horzExtent = 0.0f;

    /// <summary>
    /// World-space corners of the viewport, refreshed whenever the screen limits or room zoom are
    /// recomputed.
    /// </summary>
    public Vector2 bottomCorner;
    public Vector2 topCorner;

    public bool isCameraPanPaused { get { return _isCameraPanPaused; } }

    protected Room currentRoom;

    /// <summary>
    /// Each coroutine handle is non-null while its coroutine runs and is stopped before a new one
    /// of the same kind starts.
    /// </summary>
    protected Coroutine shakeCoroutine = null;
    protected Coroutine _kickbackCoroutine = null;
    private Coroutine _cameraPanCoroutine = null;
    private Coroutine _tempOffsetCoroutine = null;
    private Coroutine _offsetXCoroutine = null;
    private bool _isCameraPanPaused = false;

    /// <summary>
    /// Point the camera chases during a pan, before offsets are added.
    /// </summary>
    private Vector3 _cameraPanPosition;
    /// <summary>
    /// Velocity state carried between calls to Vector2.SmoothDamp.
    /// </summary>
    private Vector2 _velocity = Vector2.zero;
    public GameObject cameraMask;

    private Transform _transform;

    /// <summary>
    /// Zoom amount on a 0–10 scale; Mathf.Lerp clamps the factor, so values above 10 behave like
    /// 10.
    /// </summary>
    private float zoomLevel = 0.0f;
    public bool zoomEnabled;

    public float maxZ;
    public float minZ;
    /// <summary>
    /// The closer-to-zero of minZ and the distance at which the room fills the view.
    /// </summary>
    public float roomMinZ;

    public Camera camera;
    /// <summary>
    /// Inspector values saved in Awake so that InitializeCamera can restore them after a room or a
    /// fixed zoom has overwritten minZ/maxZ.
    /// </summary>
    private float _defaultMinZ;
    private float _defaultMaxZ;

    protected void Awake() {
        // initialize the values
        isShaking = false;
        cameraManager = CameraManager.S;

        _transform = transform;
        if (poi != null) {
            poiTransform = poi.transform;
        }

        // Measures the initial corners at the camera's current distance so that horzExtent is
        // non-zero before any room is set.
        float camDistance = Mathf.Abs(_transform.position.z);
        bottomCorner = camera.ViewportToWorldPoint(new Vector3(0, 0, camDistance));
        topCorner = camera.ViewportToWorldPoint(new Vector3(1, 1, camDistance));

        horzExtent = (topCorner.x - bottomCorner.x) * 0.5f;

        // Saved before any room or initialization call changes minZ/maxZ.
        _defaultMinZ = minZ;
        _defaultMaxZ = maxZ;
        roomMinZ = minZ;
        camPos = _transform.position;
    }

    public Vector3 GetSplitScreenOffset() {
        return _splitScreenOffset;
    }

    public void SetCurrentRoom(Room room) {
        // Setting the same room again is ignored, so the camera is not snapped a second time.
        if (currentRoom == room) {
            Debug.LogWarning(gameObject.name + " SetCurrentRoom: Already set room: " + room);
            return;
        }
        currentRoom = room;

        if (poi != null) {
            // Jumps straight to the poi plus offsets instead of easing, so a room change lands
            // immediately.
            camPos = poi.transform.position + GetActualOffset();
        } else {
            camPos = _transform.position;
        }
        if(zoomEnabled || constrainToRoomSize)
        {
            // z is taken from zoomLevel here, before UpdateRoomMinZ may raise minZ/maxZ below.
            camPos.z = Mathf.Lerp(maxZ, minZ, zoomLevel / 10.0f);
        }

        if (constrainToRoomSize && currentRoom != null) {
            Vector2 roomSize = currentRoom.GetRoomSize();
            UpdateRoomMinZ(roomSize);
            // Limits come from the new room at the chosen z, then x and y are clamped into them.
            UpdateScreenLimit(camPos.z);
            camPos.x = Mathf.Clamp(camPos.x, minX, maxX);
            camPos.y = Mathf.Clamp(camPos.y, minY, maxY);
        } else {
            UpdateScreenLimit(camPos.z);
        }

        transform.position = camPos;
    }


    public void InitializeCamera(
            bool zoomableSetting,
            float defaultZoomSize,
            bool constrainToRoomSize) {
        zoomEnabled = zoomableSetting;
        // A non-zero size pins minZ and maxZ to one value, so zoom has no range; zero restores the
        // values saved in Awake.
        if (defaultZoomSize != 0) {
            minZ = defaultZoomSize;
            maxZ = defaultZoomSize;
        } else {
            minZ = _defaultMinZ;
            maxZ = _defaultMaxZ;
        }
        // Limits are computed at maxZ because the camera is placed there, which is zoomLevel 0.
        UpdateScreenLimit(maxZ);

        camPos = _transform.position;
        // Max(min, Min(v, max)) is a clamp; if minX is greater than maxX, minX wins.
        camPos.x = Mathf.Max(minX, Mathf.Min(camPos.x, maxX));
        camPos.y = Mathf.Max(minY, Mathf.Min(camPos.y, maxY));
        camPos.z = maxZ;
        transform.position = camPos;

        this.constrainToRoomSize = constrainToRoomSize;
    }


    /// <summary>
    /// For each axis the distance at which the room's half-size fills the view is half-size /
    /// tan(fov/2), using fieldOfView for both axes. With fov 60 (tan 30° ≈ 0.577) and a 20×10 room,
    /// this gives 17.32 and 8.66, and the method returns -8.66.
    /// </summary>
    public float GetMinZForRoom(Vector2 roomSize) {
        Camera camera = this.camera;
        float fieldOfView = camera.fieldOfView;
        float halfTheta = Mathf.Tan((fieldOfView*Mathf.Deg2Rad)*0.5f);
        float minZHorizontal = roomSize.x * 0.5f / halfTheta;
        float minZVertical = roomSize.y * 0.5f / halfTheta;
        return -Mathf.Min(minZHorizontal, minZVertical);
    }


    protected void UpdateRoomMinZ(Vector2 roomSize) {
        float minZ = GetMinZForRoom(roomSize);
        // roomMinZ becomes the closer-to-zero of the current minZ and the room fit. For example,
        // minZ -20 and a fit of -8.66 give -8.66.
        roomMinZ = Mathf.Max(this.minZ, minZ);
        bottomCorner = camera.ViewportToWorldPoint(new Vector3(0, 0, -roomMinZ));
        topCorner = camera.ViewportToWorldPoint(new Vector3(1, 1, -roomMinZ));

        // Raises both zoom limits so the camera never pulls back further than roomMinZ.
        this.minZ = Mathf.Max(this.minZ, roomMinZ);
        this.maxZ = Mathf.Max(this.maxZ, roomMinZ);
    }


    /// <summary>
    /// Does nothing without a room or a camera, so the previous limits stay in force.
    /// </summary>
    protected void UpdateScreenLimit(float posZ) {
        Camera camera = this.camera;
        if (currentRoom != null && camera != null) {
            float camDistance = Mathf.Abs(posZ);
            bottomCorner = camera.ViewportToWorldPoint(new Vector3(0, 0, camDistance));
            topCorner = camera.ViewportToWorldPoint(new Vector3(1, 1, camDistance));
            // Visible world size at distance |posZ|.
            Vector2 screenSize = (topCorner - bottomCorner);
            float vertExtent = screenSize.y * 0.5f;
            horzExtent = screenSize.x * 0.5f;

            Vector2 roomLBPos = currentRoom.GetLeftBottomPosition();
            Vector2 roomRTPos = currentRoom.GetRightTopPosition();
            Vector2 roomSize = roomRTPos - roomLBPos;
            // A view wider than the room locks x to the room centre. Otherwise the centre keeps
            // horzExtent away from each edge: room x 0–20 with a view width of 10 gives minX 5 and
            // maxX 15; a view width of 30 gives minX = maxX = 10.
            if (screenSize.x > roomSize.x) {
                minX = maxX = roomLBPos.x + roomSize.x * 0.5f;
            }
            else {
                minX = roomLBPos.x + horzExtent;
                maxX = roomRTPos.x - horzExtent;
            }

            if (screenSize.y > roomSize.y) {
                minY = maxY = roomLBPos.y + roomSize.y * 0.5f;
            }
            else {
                minY = roomLBPos.y + vertExtent;
                maxY = roomRTPos.y - vertExtent;
            }
        }
    }


    public void SnapToPoiPos() {
        if (poi != null) {
            // Places the camera on its target at once, with no easing.
            camPos = GetTargetPosition();

            if (zoomEnabled || constrainToRoomSize) {
                camPos.x = Mathf.Clamp(camPos.x, minX, maxX);
                camPos.y = Mathf.Clamp(camPos.y, minY, maxY);
                // Replaces the z from GetTargetPosition with the zoomLevel-based value.
                camPos.z = Mathf.Lerp(maxZ, minZ, zoomLevel / 10.0f);
            }
            _transform.position = camPos + _splitScreenOffset;
        }
    }


    protected virtual void FixedUpdate() {
        if (isCameraStop) {
            return;
        }
        // A running pan coroutine switches the camera from following the poi to chasing
        // _cameraPanPosition.
        if (_cameraPanCoroutine != null) {
            UpdateFocusPoint();
        } else {
            UpdateFollowPlayer();
        }

        // camera shake
        if (isShaking) {
            // Added after the position is written, so the next step's easing starts from the
            // shaken position.
            _transform.position += (Vector3) shakeOffset;
        }
    }
    public void ManualUpdate()
    {
        // Runs the same step on demand, outside Unity's fixed-step schedule.
        FixedUpdate();
    }
    public void SetSplitScreenOffset(Vector3 offset) {
        _splitScreenOffset = offset;
    }

    public Vector3 GetActualOffset() {
        // The temporary offset has no z, so only camOffset affects depth.
        return camOffset + (Vector3)_tempOffset;
    }

    public Vector3 GetTargetPosition() {
        Vector3 pos;
        var inS = cameraManager;
        if (inS.GetIsScreenSplit()) {
            // In split screen, cameraMain follows focus hero 0 and any other instance follows hero
            // 1.
            Hero hero = cameraManager.cameraFocusHero[ this == cameraManager.cameraMain ? 0 : 1];
            if (hero == null) {
                // With no hero assigned, the previous target is returned, so the camera holds its
                // course.
                return poiPos;
            }
            pos = hero.transform.position;
        } else {
            pos = poiTransform.position;
        }
        pos = pos + GetActualOffset();
        pos.z = UpdateZoomLevel();
        return pos;
    }


    /// <summary>
    /// Starts from the current z so that no branch means no zoom change. The temporary zoom wins
    /// first, then the distance between two heroes, then a reset to maxZ when zoom is disabled.
    /// </summary>
    protected float UpdateZoomLevel() {
        float targetCameraZ = _transform.position.z;
        if (_temporaryZoomLevel > -1.0f) {
            targetCameraZ = Mathf.Lerp(maxZ, minZ, _temporaryZoomLevel);
        } else if (zoomEnabled
                && cameraManager.cameraFocusHero[0] != null
                && cameraManager.cameraFocusHero[1] != null) {
            Vector3 point1Pos = cameraManager.cameraFocusHero[0].transform.position;
            Vector3 point2Pos = cameraManager.cameraFocusHero[1].transform.position;
            float Distance = Mathf.Abs(Vector2.Distance(point1Pos, point2Pos));
            // The int cast applies to Distance only. For example, a distance of 4.9 becomes 4;
            // with horzExtent 8 this gives 0.5, so zoomLevel is 5 when zoomFactor is 10, which
            // lands z midway between maxZ and minZ. The comparison uses 10 rather than zoomFactor,
            // and an unchanged result keeps the current z.
            if (((int) Distance / horzExtent) * 10f != zoomLevel) {
                zoomLevel = (int) Distance / horzExtent * zoomFactor;
                targetCameraZ = Mathf.Lerp(maxZ, minZ, zoomLevel / 10.0f);
                targetCameraZ = Mathf.Clamp(targetCameraZ, minZ, maxZ);
            }
        } else if (!zoomEnabled && Mathf.Abs(camPos.z - maxZ) > 0.01f) {
            zoomLevel = 0.0f;
            targetCameraZ = maxZ;
        }
        return targetCameraZ;
    }

    protected void UpdateFollowPlayer() {
        if (poi == null) {
            return;
        }
        poiPos = GetTargetPosition();
        camPos = _transform.position;
        // The split-screen offset is removed so easing runs in unsplit space; it is added back
        // when the position is written.
        camPos -= _splitScreenOffset;
        float poiMagnitude = Vector3.Distance(poiPos, camPos);
        if (poiMagnitude < easingDistanceThreshold) {
            return;
        }

        // Each step covers camEasing of the remaining gap. With 0.1, a camera at x 0 and a target
        // at x 10 moves to 1, then 1.9, and so on.
        camPos.x = (1.0f - camEasing) * camPos.x + camEasing * poiPos.x;
        camPos.y = (1.0f - camEasing) * camPos.y + camEasing * poiPos.y;
        camPos.z = (1.0f - camZEasing) * camPos.z + camZEasing * poiPos.z;

        // Limits are recomputed at the eased z because the visible extent changes with depth.
        UpdateScreenLimit(camPos.z);

        // Room clamping is skipped in split screen, where each half follows its own hero.
        if (constrainToRoomSize && !cameraManager.GetIsScreenSplit()) {
            camPos.x = Mathf.Clamp(camPos.x, minX, maxX);
            camPos.y = Mathf.Clamp(camPos.y, minY, maxY);
        }

        _transform.position = camPos + _splitScreenOffset;
    }

    public void SetTemporaryOffsetX(float x) {
        // Temporary offsets are ignored whenever split screen is allowed.
        if (cameraManager.IsSplitScreenAllowed()) {
            return;
        }
        // An unchanged target does not restart the lerp.
        if (x == _targetTempOffset.x) {
            return;
        }
        _targetTempOffset.x = x;
        // X and Y share one coroutine handle. Restarting begins from the current _tempOffset and
        // moves toward both targets.
        if (_tempOffsetCoroutine != null) {
            StopCoroutine(_tempOffsetCoroutine);
        }
        // sometimes during cutscenes the camera is deactivated first (panning away)
        if (this.gameObject.activeSelf) {
            _tempOffsetCoroutine = StartCoroutine(LerpTempOffset());
        }
    }

    public void SetTemporaryOffsetY(float y) {
        if (cameraManager.IsSplitScreenAllowed()) {
            return;
        }
        if (y == _targetTempOffset.y) {
            return;
        }
        _targetTempOffset.y = y;
        if (_tempOffsetCoroutine != null) {
            StopCoroutine(_tempOffsetCoroutine);
        }
        // sometimes during cutscenes the camera is deactivated first (panning away)
        if (this.gameObject.activeSelf) {
            _tempOffsetCoroutine = StartCoroutine(LerpTempOffset());
        }
    }

    public void ResetTemporaryOffsets() {
        if (_tempOffsetCoroutine != null) {
            StopCoroutine(_tempOffsetCoroutine);
        }
        _targetTempOffset = Vector2.zero;
        // Clears the offset at once, with no easing.
        _tempOffset = Vector2.zero;
    }

    public void SetTemporaryZoomLevel(float zoomLevel) {
        // Used as a 0–1 factor from maxZ to minZ until ResetTemporaryZoomLevel sets it back to -1.
        _temporaryZoomLevel = zoomLevel;
    }

    public void ResetTemporaryZoomLevel() {
        _temporaryZoomLevel = -1;
    }

    /// <summary>
    /// A reference point moves linearly from start to target at speed units per second, and
    /// _tempOffset eases toward that point by camEasing each frame. With speed 15 and a 3-unit
    /// change, the reference point arrives after 0.2 s and the easing then closes the remaining
    /// gap.
    /// </summary>
    IEnumerator LerpTempOffset() {
        Vector2 startOffset = _tempOffset;

        Vector2 diff = startOffset - _targetTempOffset;
        float totalDistance = diff.magnitude;
        float currDistance = 0f;
        // The loop ends once the offset is within 0.01 of the target, and the offset then snaps
        // onto it.
        while((_targetTempOffset - _tempOffset).magnitude > 0.01f) {
            Vector2 currOffset = Vector2.Lerp(startOffset, _targetTempOffset, currDistance / totalDistance);
            _tempOffset = (1f - camEasing) * _tempOffset + camEasing * currOffset;
            yield return null;
            currDistance += this.speed * Time.deltaTime;
        }
        _tempOffset = _targetTempOffset;
        _tempOffsetCoroutine = null;
    }

    public void CameraFavor(Directions direction) {
        if (direction == Directions.NONE) {
            cameraFavorSpeed = 0;
        } else {
            cameraFavorSpeed = 0;
        }
        if (_offsetXCoroutine != null) {
            StopCoroutine(_offsetXCoroutine);
        }
        // Scales the direction enum's integer value by an eighth of the screen width; a value of
        // -1 with screenWidthQuarter 4 gives -2.
        float offsetX = (int) direction * CameraManager.S.screenWidthQuarter / 2f;

        // Animates only when cameraFavorSpeed is positive; otherwise the x offset jumps straight
        // to the value.
        if (cameraFavorSpeed > 0) {
            _offsetXCoroutine = StartCoroutine(LerpOffsetX(offsetX));
        } else {
            _tempOffset.x = offsetX;
        }
    }
    IEnumerator LerpOffsetX(float targetX) {
        float startTime = Time.time;
        float startX = _tempOffset.x;
        // Duration is distance divided by speed, and progress is measured from Time.time, so it
        // follows scaled time.
        float lerpDuration = Mathf.Abs(targetX - startX) / cameraFavorSpeed;
        float t = 0f;
        while (t < 1) {
            yield return null;
            t = (Time.time - startTime) / lerpDuration;
            _tempOffset.x = Mathf.Lerp(startX, targetX, t);
        }
        _tempOffset.x = targetX;
        _offsetXCoroutine = null;
    }
    protected void UpdateFocusPoint() {
        // Uses the same offsets as follow mode, so a pan centred on a point frames it the way the
        // poi would be framed.
        poiPos = _cameraPanPosition + GetActualOffset();
        camPos = _transform.position;

        // if the game is not paused, then use default easing, else
        // use Vector2.SmoothDamp
        if (Time.timeScale > 0f) {
            camPos.x = (1.0f - camEasing) * camPos.x + camEasing * poiPos.x;
            camPos.y = (1.0f - camEasing) * camPos.y + camEasing * poiPos.y;
        } else {
            Vector2 newCamPos = Vector2.SmoothDamp(camPos, poiPos, ref _velocity, camEasing, speed, Time.unscaledDeltaTime);
            camPos.x = newCamPos.x;
            camPos.y = newCamPos.y;
        }

        poiPos.z = UpdateZoomLevel();
        if (poiPos.z != camPos.z) {
            camPos.z = (1.0f - camZEasing) * camPos.z + camZEasing * poiPos.z;
        }

        // Writes the position without the split-screen offset or room clamping.
        _transform.position = camPos;
    }

    public void CancelFocus() {
        isCameraStop = false;
        // Stopping the pan here means the end of DoCameraPan, including its return move and
        // cameraManager.FinishFocus, does not run.
        if (_cameraPanCoroutine != null) {
            StopCoroutine(_cameraPanCoroutine);
            _cameraPanCoroutine = null;
        }
    }

    public void MoveToNextFocusPoint() {
        // Releases a pan that is waiting on a negative focusTime.
        _isCameraPanPaused = false;
        isCameraStop = false;
    }
    
    #region Camera Shake

    public void DoShake() {
        DoShake(cameraManager.defaultShakeParams);
    }

    public void DoShake(CameraShakeParams shakeParams, int playerID = -1) {
        DoShake(shakeParams.duration, shakeParams.magnitude, shakeParams.speed, playerID);
    }

    public void DoShake(float duration, float magnitude, float speed, int playerID = -1) {
        // Unity cannot start a coroutine on an inactive object, so the call is dropped.
        if (!this.gameObject.activeSelf) {
            Debug.Log("Can't DoShake when camera is inactive (ie. panning during cutscene)");
            return;
        }
        // A new shake replaces the one in progress rather than stacking on it.
        if (shakeCoroutine != null) {
            StopCoroutine(shakeCoroutine);
        }
        shakeCoroutine = StartCoroutine(DoShakeCoroutine(duration, magnitude, speed, playerID));
    }

    private IEnumerator DoShakeCoroutine(float duration, float magnitude, float speed, int playerID) {
        isShaking = true;
        InputManager inputManager = InputManager.S;
        float startTime = Time.time;
        float timeElapsed = 0f;

        while (timeElapsed < duration) {
            // The damper stays at 1 for the first half of the duration, then falls linearly to 0.
            // With a duration of 0.25, at 0.1875 s it is 1 - (1.5 - 1) = 0.5.
            float damper = 1f - Mathf.Clamp(2f * timeElapsed / duration - 1f, 0f, 1f);
            float multiplier = damper * magnitude;
            float time = startTime + speed * timeElapsed;
            // Separate noise lines for x and y, remapped from 0–1 to -1–1, give each axis an
            // independent wobble within ±multiplier.
            shakeOffset.x = multiplier * (Mathf.PerlinNoise(time, 0f) * 2f - 1f);
            shakeOffset.y = multiplier * (Mathf.PerlinNoise(0f, time) * 2f - 1f);

            if (inputManager.isRumbleEnabled) {
                // Each rumble lasts two frames and is renewed every frame, so it stays continuous
                // and fades with the damper.
                float duration2 = Time.deltaTime * 2f;
                if (playerID > -1) {
                    // player specific rumble
                    inputManager.StartControllerRumble(playerID, multiplier, duration2);
                } else {
                    // rumble all players
                    int controllerCount = inputManager.playerCount;
                    for (int i = 0; i < controllerCount; i++) {
                        inputManager.StartControllerRumble(i, multiplier, duration2);
                    }
                }
            }
            yield return null;
            timeElapsed += Time.deltaTime;
        }

        // Once isShaking is false, FixedUpdate stops applying the offset; the stored value no
        // longer matters.
        isShaking = false;
        shakeCoroutine = null;
    }

    #endregion


    #region Camera Kickback

    public void Kickback(Directions playerDirection, Vector2 kickbackMin, Vector2 kickbackMax) {
        Vector2 kickback = Vector2.zero;
        // The horizontal kick opposes the player's facing direction through the sign of the enum
        // value; the vertical kick is not flipped.
        kickback.x = -(int) playerDirection * Random.Range(kickbackMin.x, kickbackMax.x);
        kickback.y = Random.Range(kickbackMin.y, kickbackMax.y);
        if (_kickbackCoroutine != null) {
            StopCoroutine(_kickbackCoroutine);
        }
        _kickbackCoroutine = StartCoroutine(KickbackCoroutine(kickback));
    }

    protected IEnumerator KickbackCoroutine(Vector2 _kickback) {
        isShaking = true;
        Vector2 startPos = shakeOffset;
        // The out phase moves from the current offset to the kick at kickbackSpeedOut units per
        // second. A kick of (0.3, 0.4) from zero at speed 5 takes 0.1 s.
        float outDuration = (_kickback - shakeOffset).magnitude / cameraManager.kickbackSpeedOut;
        float timeElapsed = 0f;
        while (timeElapsed < outDuration) {
            shakeOffset = Vector2.Lerp(startPos, _kickback, (timeElapsed) / outDuration);
            yield return null;
            timeElapsed += Time.deltaTime;
        }

        float returnDuration = (_kickback).magnitude / cameraManager.kickbackSpeedReturn;
        timeElapsed = 0;
        while (timeElapsed < returnDuration) {
            shakeOffset = Vector2.Lerp(_kickback, Vector2.zero, (timeElapsed) / returnDuration);
            yield return null;
            timeElapsed += Time.deltaTime;
        }

        isShaking = false;
        // Ends exactly at zero so that no leftover offset remains.
        shakeOffset = Vector2.zero;
        _kickbackCoroutine = null;
    }

    #endregion

    public void StartCameraPan(List<CameraFocusData> focusDataList, bool ignoreTimeScale) {
        // A new pan cancels the running one without returning the camera.
        if (_cameraPanCoroutine != null) {
            Debug.LogWarning("Previous camera pan is still in progress, _isCameraPanPaused " + _isCameraPanPaused + ". Cancelling...");
            StopCoroutine(_cameraPanCoroutine);
        }
        _cameraPanCoroutine = StartCoroutine(DoCameraPan(focusDataList, ignoreTimeScale));
    }


    public bool IsPanning() {
        return _cameraPanCoroutine != null;
    }


    private IEnumerator DoCameraPan(List<CameraFocusData> focusDataList, bool ignoreTimeScale) {
        _isCameraPanPaused = false;

        // Remembered so that, if the poi has not moved by the end, the camera returns to exactly
        // where the pan began.
        Vector3 originalPos = _transform.position;
        Vector3 originaPoiPos = poiTransform != null ? poiTransform.position : originalPos;
        // Consumes the caller's list in place, removing each entry once it has been handled.
        while (focusDataList.Count > 0) {
            CameraFocusData currFocusData = focusDataList[0];

            Vector3 currOffset = camOffset + (Vector3)_tempOffset;
            // Offsets are subtracted because UpdateFocusPoint adds them back to
            // _cameraPanPosition.
            Vector3 startPos = _transform.position - currOffset;
            Vector3 targetPos = currFocusData.focusPoint.position;
            Vector3 diff = startPos - targetPos;
            float distanceTotal = diff.magnitude;
            float currDistance = 0f;
            while (currDistance < distanceTotal) {
                _cameraPanPosition = Vector3.Lerp(startPos, targetPos, currDistance / distanceTotal);
                yield return null;
                // FixedUpdate does not run at timeScale 0, so an unscaled pan moves the camera
                // itself; otherwise FixedUpdate does the moving.
                if (ignoreTimeScale) {
                    currDistance += this.speed * Time.unscaledDeltaTime;
                    UpdateFocusPoint();
                } else {
                    currDistance += this.speed * Time.deltaTime;
                }
            }
            _cameraPanPosition = targetPos;
            // Waits until the eased camera is within 0.5 units of the target in x and y before the
            // callback and dwell.
            while (((Vector2)poiPos - (Vector2)camPos).magnitude > 0.5f) {
                yield return null;
                if (ignoreTimeScale) {
                    UpdateFocusPoint();
                }
            }

            if (currFocusData.focusPointCallback != null) {
                currFocusData.focusPointCallback();
            }
            if (currFocusData.focusTime > 0f) {
                if (ignoreTimeScale) {
                    // not yield return WaitForSecondsRealtime - this is to support ignoreTimeScale
                    // with the extra step of also updating _cameraPanPosition, per UpdateFocusPoint()
                    float timeElapsed = 0f;
                    while (timeElapsed < currFocusData.focusTime) {
                        yield return null;
                        timeElapsed += Time.unscaledDeltaTime;
                        UpdateFocusPoint();
                    }
                } else {
                    yield return new WaitForSeconds(currFocusData.focusTime);
                }
            }
            // negative time means wait for user input
            else if (currFocusData.focusTime < 0f) {
                Debug.LogWarning("Camera pan is paused (focusTime < 0); waiting for CameraManager.S.CameraFocusReturn() to be called");
                _isCameraPanPaused = true;
                while (_isCameraPanPaused) {
                    yield return null;
                    if (ignoreTimeScale) {
                        UpdateFocusPoint();
                    }
                }
            }
            // Guarded so that an already empty list is not indexed.
            if (focusDataList.Count > 0) {
                focusDataList.RemoveAt(0);
            }
        }

        // return to hero position
        if (poiTransform != null) {
            Vector3 startPos = _transform.position;
            // If the poi has not moved during the pan, the camera returns to its original
            // position; otherwise it returns to the live follow target.
            Vector3 targetPos = poiTransform.position == originaPoiPos ? originalPos : GetTargetPosition();
            // Distance is measured in x and y only, so a difference in z alone takes no frames
            // here.
            Vector2 diff = startPos - targetPos;
            float totalDistance = diff.magnitude;
            float currDistance = 0f;
            while (currDistance < totalDistance) {
                _cameraPanPosition = Vector3.Lerp(startPos, targetPos, currDistance / totalDistance);
                yield return null;
                if (ignoreTimeScale) {
                    currDistance += this.speed * Time.unscaledDeltaTime;
                    UpdateFocusPoint();
                } else {
                    currDistance += this.speed * Time.deltaTime;
                }
            }
        }

        // we're done with camera pan
        isCameraStop = false;
        _cameraPanCoroutine = null;
        cameraManager.FinishFocus();
    }

    public virtual void SplitScreen(bool isStartSplit) {
        cameraMask.SetActive(isStartSplit);
    }

    public virtual void SetPoi(GameObject focusPoint) {
        if (!isPoiLocked) {
            this.poi = focusPoint;
            // A locked poi keeps both the object and its cached transform.
            this.poiTransform = poi.transform;
        }
    }

    public GameObject GetPoi() {
        return poi;
    }

    public void SetPixelZoom(int zoomSize) {
        this.pixelCamera.pixelZoom = zoomSize;
        this.pixelCamera.pixelZoomChanged = true;
    }

    public bool IsMinZ() {
        // Tolerance of 0.2 units on z.
        return Approximate(_transform.position.z, this.minZ);
    }
    public bool Approximate(float v1, float v2)
    {
        if( Mathf.Abs(v1 - v2) < 0.2f)
        {
                return true;
        }
        return false;
    }

    public bool IsPointVisible(Vector3 pos) {
        if (!camera.isActiveAndEnabled) {
            return false;
        }
        Vector3 screenPos = camera.WorldToViewportPoint(pos);
        // Viewport coordinates run from 0 to 1 with the edges included; an inactive camera reports
        // nothing as visible.
        if (screenPos.x < 0f || screenPos.x > 1f || screenPos.y < 0f || screenPos.y > 1f) {
            return false;
        }
        return true;
    }

    public bool IsAreaVisible(Vector3 posMin, Vector3 posMax) {
        if (!camera.isActiveAndEnabled) {
            return false;
        }

        Vector3 screenPosMin = camera.WorldToViewportPoint(posMin);
        Vector3 screenPosMax = camera.WorldToViewportPoint(posMax);
        // An overlap test: the area counts as hidden only when it lies wholly left of, right of,
        // below or above the view. For example, x spanning -0.2 to 0.3 still counts as visible.
        if (screenPosMax.x < 0f || screenPosMin.x > 1f || screenPosMax.y < 0f || screenPosMin.y > 1f) {
            return false;
        }
        return true;
    }
}
