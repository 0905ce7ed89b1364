using UnityEngine;
using System.Collections;

/// <summary>
/// This class handle how to position the indicator and how to render it
/// </summary>
public class OffscreenIndicator : MonoBehaviour
{
    /// <summary>
    /// Numeric values add to the squared distance, so a High arrow always ranks above a Low one at
    /// screen-scale distances.
    /// </summary>
    public enum Priority
    {
        Low = 0,
        High = 1000,
    };

    public MeshRenderer meshRenderer;
    public Camera renderCamera;

    public SpriteRenderer glow;
    public MeshRenderer border;
    public Transform arrowTransform;

    // position offset to offscreen edge, when this value is set to 0, it will act like original
    public float offsetFromScreenEdge = 1;

    protected Transform _transform;//indicator transform object
    protected Transform _target;//target to locate
    protected RenderTexture _renderTexture;//render texture the indicator will be rendered on
    protected float _renderCamOffsetZ;//cache z offset from the head of object
    protected Vector3 _initialArrowPosition;//initial position of arrow
    protected Coroutine _glowCoroutine;//cache coroutine

    protected float _cameraOffset;//offset between x and y attributes
    protected float _originalBorderSize;//size of border
    protected float _originalMeshSize;//size of arrow plane

    private int _renderTextureSize;// Size of render texture
    private bool _isVisible;//flag to show whether indicator is visible or not
    private Directions _side;//direction of arrow pointing to

    [System.NonSerialized]
    public Priority priority;//priority of each arrow, should be one of the Low and High
    private float _distancePriority;//distance from target to the edge of the screen, compare priority if two target are both low
    #region Property
    public Directions side
    {
        get
        {
            return _side;
        }
    }

    public float distancePriority
    {
        get
        {
            return _distancePriority;
        }
    }
    #endregion

    protected void Awake()
    {
        _transform = transform;

        _initialArrowPosition = arrowTransform.localPosition;

        _originalMeshSize = meshRenderer.transform.localScale.x;
        // Moves the render camera back just far enough for the mesh width to fill its vertical
        // field of view: half size divided by tan of half the FOV.
        _renderCamOffsetZ = -(_originalMeshSize * 0.5f) / Mathf.Tan(renderCamera.fieldOfView * Mathf.Deg2Rad * 0.5f);

        _cameraOffset = 0.2f * _originalMeshSize;

        _originalBorderSize = border.transform.localScale.x;

        // The texture size is fixed here, and the same size has to be passed when returning the
        // texture to the pool.
        _renderTextureSize = PoolManager.S.GetRenderTextureSize(_originalMeshSize);
    }

    protected void OnEnable()
    {
        // Forces the flag to true first, so SetVisible(false) is not skipped by its early return
        // and does its cleanup.
        _isVisible = true;
        SetVisible(false);
        glow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Set border color if alpha is greater than 0
    /// </summary>
    /// <param name="color">color to apply</param>
    public void SetBorderColor(Color color)
    {
        // Zero alpha hides the border rather than drawing it transparent.
        bool visible = color.a > 0;
        border.enabled = visible;

        if (visible)
            border.material.color = color;
    }

    /// <summary>
    /// Sets target destination of indicator to point towards.
    /// Also updates the desination in Room manager to follow
    /// </summary>
    /// <param name="target"></param>
    public void SetTarget(Transform target)
    {
        _target = target;

        // Keep track of all the OffscreenIndicators in a game room
        RoomManager.S.RegisterOffscreenIndicator(this);
    }

    /// <summary>
    /// Disables arrow and removes entry in Room Manager
    /// </summary>
    protected void OnDisable()
    {
        SetVisible(false);

        // Inform game room that this indicator is no longer needed
        RoomManager.S.UnregisterOffscreenIndicator(this);
    }

    private bool IsPositionInBounds(Vector2 position, Vector2 minPos, Vector2 maxPos)
    {
        // Edges count as inside.
        return !(position.x < minPos.x || position.x > maxPos.x || position.y < minPos.y || position.y > maxPos.y);
    }

    /// <summary>
    /// Refresh position and priority of this indicator based on the room priority
    /// </summary>
    /// <param name="currentRoom">Current room to compare the position</param>
    /// <param name="roomMinPt">Minimum point of the rectangle room</param>
    /// <param name="roomMaxPt">Maximum point of the rectangle room</param>
    public void UpdatePositionAndPriority(Room currentRoom, Vector2 roomMinPt, Vector2 roomMaxPt)
    {
        bool isOffscreen = false;
        _side = Directions.NONE;

        // Starts from the priority bias, and the squared edge distance is added if the target is
        // offscreen.
        _distancePriority = (float)priority;

        var cManager = CameraManager.S;

        // No arrows are shown while the screen is split, or when the target is outside the current
        // room's bounds.
        if (_target != null
            && (currentRoom == null || IsPositionInBounds(_target.transform.position, roomMinPt, roomMaxPt))
            && !cManager.GetIsScreenSplit())
        {
            // if points are in the room, check if they are in the closest active camera

            // vector position of this target
            Vector3 pointPosition = _target.position;

            // get the closest active camera, and get the position diff between camera and target
            var closestCamera = cManager.GetClosestActiveCamera(pointPosition);
            Vector3 camPos = closestCamera.transform.position;
            Vector3 camPointDiff = pointPosition - camPos;

            // update cached offset from camera to render point
            if (camPointDiff.z != lastDiffZ)
            {
                lastDiffZ = camPointDiff.z;

                var camMinPoint = closestCamera.camera.ViewportToWorldPoint(new Vector3(0, 0, camPointDiff.z));
                var camMaxMinPoint = closestCamera.camera.ViewportToWorldPoint(new Vector3(1, 1, camPointDiff.z));
                camMinPtOffset = camMinPoint - camPos;
                camMaxPtOffset = camMaxMinPoint - camPos;
            }

            // check if the point is offscreen
            bool isOffScreenInThisCamera = camPointDiff.x < camMinPtOffset.x || camPointDiff.x > camMaxPtOffset.x ||
                            camPointDiff.y < camMinPtOffset.y || camPointDiff.y > camMaxPtOffset.y;

            if (isOffScreenInThisCamera)
            {
                isOffscreen = true;

                Vector2 camClosestPoint = Vector2.zero;

                // get the closest point if it is offscreen

                if (camPointDiff.x < camMinPtOffset.x)
                {
                    camClosestPoint.x = camMinPtOffset.x;
                    // Scales along the camera-to-target ray so the clamped point keeps the
                    // target's direction.
                    camClosestPoint.y = camPointDiff.y / camPointDiff.x * camClosestPoint.x;
                    camPointDiff = camClosestPoint;
                    _side = Directions.LEFT;
                }
                else if (camPointDiff.x > camMaxPtOffset.x)
                {
                    camClosestPoint.x = camMaxPtOffset.x;
                    camClosestPoint.y = camPointDiff.y / camPointDiff.x * camClosestPoint.x;
                    camPointDiff = camClosestPoint;
                    _side = Directions.RIGHT;
                }

                // This uses the possibly already x-clamped point, so a corner target ends up
                // clamped on both axes, and the vertical side takes precedence.
                if (camPointDiff.y < camMinPtOffset.y)
                {
                    camClosestPoint.y = camMinPtOffset.y;
                    camClosestPoint.x = camClosestPoint.y * camPointDiff.x / camPointDiff.y;
                    camPointDiff = camClosestPoint;
                    _side = Directions.DOWN;
                }
                else if (camPointDiff.y > camMaxPtOffset.y)
                {
                    camClosestPoint.y = camMaxPtOffset.y;
                    camClosestPoint.x = camClosestPoint.y * camPointDiff.x / camPointDiff.y;
                    camPointDiff = camClosestPoint;
                    _side = Directions.UP;
                }

                // show indicator
                Vector3 closestPoint = camPos + (Vector3)camClosestPoint;
                // Keeps the target's depth so the indicator sits on the target's plane.
                closestPoint.z = pointPosition.z;

                Vector3 renderCamPosition = pointPosition;
                renderCamPosition.z = _renderCamOffsetZ;

                // Squared distance from the camera to the clamped edge point, used only for
                // ordering.
                _distancePriority += ((Vector2)camPointDiff).sqrMagnitude;

                if (_side == Directions.UP || _side == Directions.DOWN)
                {
                    border.transform.localScale = new Vector3(_originalMeshSize, _originalBorderSize, 1);
                }
                else 
                {
                    // The border is stretched along the edge the arrow sits on.
                    border.transform.localScale = new Vector3(_originalBorderSize, _originalMeshSize, 1);
                }

                // calculate offset of the screen edge to overrender the black edge
                if (offsetFromScreenEdge == 0)
                {
                    _transform.position = closestPoint;

                    // Shifts the render camera outward so the black edge of the render falls
                    // outside the visible mesh.
                    Vector2 offset = camClosestPoint.normalized * _cameraOffset;
                    renderCamPosition += (Vector3)offset;
                }
                else
                {
                    Vector2 offset = -camClosestPoint.normalized;

                    // Scales by the larger component so the dominant axis moves exactly
                    // offsetFromScreenEdge inward; for (0.6, 0.8) with offset 1 this gives (0.75,
                    // 1).
                    if (Mathf.Abs(offset.x) < Mathf.Abs(offset.y))
                    {
                        offset *= offsetFromScreenEdge / Mathf.Abs(offset.y);
                    }
                    else
                    {
                        offset *= offsetFromScreenEdge / Mathf.Abs(offset.x);
                    }

                    _transform.position = closestPoint + (Vector3)offset;
                }
                

                float angle = DirectionUtil.GetSignedAngle(Vector2.up, ((Vector2)camPointDiff).normalized);
                arrowTransform.rotation = Quaternion.Euler(0, 0, angle);
                // The arrow is rotated around the indicator centre, keeping its authored distance
                // from it.
                arrowTransform.localPosition = arrowTransform.rotation * _initialArrowPosition;

                renderCamera.transform.position = renderCamPosition;
            }
        }

        if (!isOffscreen)
        {
            // -1 marks this arrow as not offscreen for callers that rank by priority.
            _distancePriority = -1;
        }

    }

    public void SetVisible(bool isVisible)
    {
        // This guard keeps the texture fetch and release paired and stops the event being
        // subscribed twice.
        if (_isVisible == isVisible)
            return;

        _isVisible = isVisible;

        if (isVisible)
        {
            _renderTexture = PoolManager.S.GetPortalRenderTexture(_renderTextureSize);
            // The name is for identification only; it falls back to this object's name when there
            // is no target.
            _renderTexture.name = (_target != null ? _target.name : name);

            renderCamera.targetTexture = _renderTexture;

            meshRenderer.material.SetTexture("_MainTex", _renderTexture);

            // While visible, leaving the level disables this component, which runs OnDisable
            // cleanup.
            GameManager.S.exitLevelEvent += OnExitLevel;
        }
        else
        {
            // stop glow effect
            if (_glowCoroutine != null)
            {
                StopCoroutine(_glowCoroutine);
                glow.gameObject.SetActive(false);
                _glowCoroutine = null;
            }

            // release load texture
            if (_renderTexture != null)
            {
                // The texture has to go back with the same size key it was fetched with.
                PoolManager.S.PutPortalRenderTexture(_renderTexture, _renderTextureSize);
                _renderTexture = null;
            }

            renderCamera.targetTexture = null;

            GameManager.S.exitLevelEvent -= OnExitLevel;
        }

        renderCamera.enabled = isVisible;
        meshRenderer.enabled = isVisible;
        border.gameObject.SetActive(isVisible);
        arrowTransform.gameObject.SetActive(isVisible);
    }

    private void OnExitLevel(string ignore)
    {
        enabled = false;
    }

    /// <summary>
    /// Show glow effect of the indicator
    /// </summary>
    /// <param name="glowColor"></param>
    public void TryShowGlowEffect(Color glowColor)
    {
        // No glow on a hidden indicator, since the coroutine would keep running while nothing is
        // shown.
        if (!_isVisible)
            return;

        // Restarts the effect so a new hit resets the fade rather than stacking two fades.
        if (_glowCoroutine != null)
        {
            StopCoroutine(_glowCoroutine);
        }

        _glowCoroutine = StartCoroutine(DoGlowEffect(glowColor));
    }

    #region Cache var for update position
    private float lastDiffZ = Mathf.Infinity;
    private Vector2 camMinPtOffset = Vector2.zero;
    private Vector2 camMaxPtOffset = Vector2.zero;
    #endregion


    #region Coroutine

    protected IEnumerator DoGlowEffect(Color glowColor)
    {
        glow.gameObject.SetActive(true);

        Color color = glowColor;
        var duration = Singleton<DamageManager>.Instance.glowEffectDuration;
        var startTime = Time.time;
        var timeElapsed = 0f;
        while (timeElapsed < duration)
        {
            glow.color = color;
            yield return null;

            timeElapsed = Time.time - startTime;
            // Alpha falls linearly from 1 to 0 over the duration; the colour is applied on the
            // next pass.
            color.a = 1 - timeElapsed / duration;
        }

        glow.gameObject.SetActive(false);

        _glowCoroutine = null;
    }
    #endregion
}
