/*
 * Runs the boss's laser attacks as coroutines. The aimed attack tracks a target, freezes its
 * position, then sweeps the beam horizontally away from that point. The pattern attack turns three
 * beams one way and then back. A sight laser shows while aiming and the damaging laser while
 * firing, and the boss is not damageable from the start of firing until the beam stops. All aiming
 * is done by setting laserRootTransform's z rotation. During the sweep, UpdateFireTrail reads the
 * beam's hit each frame and records in the _fireTrail fields the flat stretch it has crossed.
 */
using System.Collections;
using UnityEngine;

public class AegisBossLaserControl : MonoBehaviour
{
    [System.Serializable]
    public struct LaserParams
    {
        public float aimDuration;
        public float fireMoveDelay;
        public float fireDuration;
        public float laserSpeed;
        public bool followHeroWhileFiring;
    }

    [System.Serializable]
    public struct LaserPatternParams
    {
        public float chargeDuration;
        public float rotationDuration;
        public float rotationSpeed;
    }

    public GameObject fireTrailPrefab;
    public BoxCollider2D fireTrailCollider;
    public Transform laserRootTransform;

    public HazardSentryLaser laserControl;
    public HazardSentryLaser laserControlSight;

    public LaserParams fireLaser1Params;
    public LaserParams fireLaser2Params;
    public LaserPatternParams laserPattern2Params;

    public float fireTrailDuration = 3.0f;
    private Transform _fireTrailTransform;
    /// <summary>
    /// Ends of the current flat stretch: _fireTrailPos0 is where it began and _fireTrailPos1 its
    /// farthest point so far.
    /// </summary>
    private Vector2 _fireTrailPos0;
    private Vector2 _fireTrailPos1;
    /// <summary>
    /// Horizontal distance from _fireTrailPos0 to _fireTrailPos1. It only grows until the stretch
    /// restarts.
    /// </summary>
    private float _currFireTrailWidth;
    /// <summary>
    /// Both flags are cleared at the start of each sweep. Once ended is set, the stretch stays
    /// frozen until the next sweep.
    /// </summary>
    private bool _isFireTrailStarted;
    private bool _isFireTrailEnded;

    /// <summary>
    /// Stretches narrower than this are dropped and restarted when they are interrupted.
    /// </summary>
    private const float kMinFireTrailWidth = 0.01f;
    private const float kMaxFireTrailHeight = 0.01f;

    public AegisBossController bossControl;

    /// <summary>
    /// Two extra copies of laserControl for the three-beam pattern, created on first use and reused
    /// afterwards.
    /// </summary>
    private HazardSentryLaser _laserControl2;
    private HazardSentryLaser _laserControl3;

    void Start()
    {
        fireTrailCollider.gameObject.SetActive(false);
    }

    public IEnumerator FireLaser1(Transform target)
    {
        yield return LaserAim(target, fireLaser1Params);
    }

    public IEnumerator FireLaser2(Transform target)
    {
        yield return LaserAim(target, fireLaser2Params);
    }

    /// <summary>
    /// Aims at the live target for aimDuration, freezes its position, waits 0.5 s, then fires at
    /// the frozen point. After fireMoveDelay the aim point slides horizontally at laserSpeed units
    /// per second. It slides right if the target is now right of the frozen x, otherwise left,
    /// including when level. With followHeroWhileFiring the slide flips each time the target
    /// crosses the frozen x. Only x changes; the aim height stays frozen.
    /// </summary>
    IEnumerator LaserAim(Transform target, LaserParams laserParams)
    {
        var timeCounter = 0.0f;

        if (laserControl.particleStart != null)
            laserControl.particleStart.SetActive(true);

        laserControlSight.ActiveTrigger();

        // Frame times are added up, so the phase ends on the first frame at or past aimDuration.
        while (timeCounter < laserParams.aimDuration)
        {
            timeCounter += Time.deltaTime;

            RotateLaserGun(target.position);

            yield return null;
        }

        var targetPosition = target.position;
        var initialTargetX = targetPosition.x;

        yield return new WaitForSeconds(0.5f);

        laserControlSight.DeactiveTrigger();

        bossControl.SetIsDamageable(false);

        RotateLaserGun(targetPosition);

        laserControl.ActiveTrigger();

        yield return new WaitForSeconds(laserParams.fireMoveDelay);

        _isFireTrailStarted = false;
        _isFireTrailEnded = false;

        timeCounter = 0.0f;

        var direction = target.position.x > initialTargetX ? 1.0f : -1.0f;

        while (timeCounter < laserParams.fireDuration)
        {
            timeCounter += Time.deltaTime;

            if (laserParams.followHeroWhileFiring)
            {
                var newDirection = target.position.x > initialTargetX ? 1.0f : -1.0f;

                if (direction != newDirection)
                {
                    direction = newDirection;

                    // When the slide reverses, the far end becomes the reference point and widths
                    // are measured from it. The width reached so far is kept.
                    var temp = _fireTrailPos0;
                    _fireTrailPos0 = _fireTrailPos1;
                    _fireTrailPos1 = temp;
                }
            }

            targetPosition.x += Time.deltaTime * laserParams.laserSpeed * direction;

            RotateLaserGun(targetPosition);

            yield return null;

            // Runs after the yield, so it reads the beam's hit one frame after the rotation was
            // applied.
            UpdateFireTrail();
        }

        laserControl.DeactiveTrigger();

        bossControl.SetIsDamageable(true);
    }

    /// <summary>
    /// Turns the direction from the root to the target into a signed z angle. Vector3.Angle gives
    /// 0–180°, and a negative cross-product z marks targets below the horizontal. Example: a target
    /// straight below gives 90°, then -90°.
    /// </summary>
    void RotateLaserGun(Vector3 targetPosition)
    {
        var targetVector = targetPosition - laserRootTransform.position;
        var angle = Vector3.Angle(Vector3.right, targetVector);

        if (Vector3.Cross(Vector3.right, targetVector).z < 0)
        {
            angle *= -1.0f;
        }

        laserRootTransform.localEulerAngles = new Vector3(0, 0, angle);
    }

    /// <summary>
    /// Records a flat stretch hit by the beam: a jump in height larger than kMaxFireTrailHeight, or
    /// losing the hit, ends the stretch, or restarts it if it is still narrower than kMinFireTrailWidth.
    /// </summary>
    void UpdateFireTrail()
    {
        var hitResult = laserControl.GetRaycastHit();

        // The first hit after a sweep starts or a stretch restarts opens a zero-width stretch at
        // the hit point.
        if (_isFireTrailStarted == false && hitResult.collider != null)
        {
            // set the position where the laser first hits a trigger volume
            // as position0 for the fire also
            _isFireTrailStarted = true;
            _fireTrailPos0 = hitResult.point;
            _fireTrailPos1 = _fireTrailPos0;
            _currFireTrailWidth = 0.0f;
            return;
        }

        if (_isFireTrailStarted && !_isFireTrailEnded)
        {
            if (hitResult.collider != null)
            {
                var verticalDiff = Mathf.Abs(hitResult.point.y - _fireTrailPos0.y);

                // Example: stepping from a floor at y 0 to a ledge at y 0.5 is a jump. A stretch
                // at least kMinFireTrailWidth wide ends there; a narrower one restarts from the
                // new point.
                if (verticalDiff > kMaxFireTrailHeight)
                {
                    if (_currFireTrailWidth < kMinFireTrailWidth)
                    {
                        _isFireTrailStarted = false;

                        _fireTrailPos0 = hitResult.point;
                    }
                    else
                        _isFireTrailEnded = true;
                }
                else
                {
                    var horizontalDiff = Mathf.Abs(hitResult.point.x - _fireTrailPos0.x);

                    // Width only grows, so the beam passing back over covered ground leaves the
                    // stretch unchanged.
                    if (horizontalDiff > _currFireTrailWidth)
                    {
                        _fireTrailPos1 = hitResult.point;
                        _currFireTrailWidth = horizontalDiff;
                    }
                }
            }
            else
            {
                if (_currFireTrailWidth < kMinFireTrailWidth)
                    _isFireTrailStarted = false;
                else
                    _isFireTrailEnded = true;
            }
        }
    }

    void DisableFireTrailCollider()
    {
        fireTrailCollider.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits chargeDuration, resets the root to 0° and turns on three beams; the two copies are
    /// created at 120° and 240°. After 1 s the root angle decreases at rotationSpeed degrees per
    /// second for rotationDuration. After another second it increases for the same time. Then all
    /// beams stop. Example: speed 30 and duration 4 turn the root to -120° and back.
    /// </summary>
    public IEnumerator LaserPattern2(Transform ignore)
    {
        if (laserControl.particleStart != null)
            laserControl.particleStart.SetActive(true);

        if (_laserControl2 == null)
        {
            var newInstance = Instantiate(laserControl.gameObject, Vector3.zero, Quaternion.Euler(0, 0, 120));
            // Passing false keeps the zero position and the 120° rotation as local values under
            // laserControl's parent.
            newInstance.transform.SetParent(laserControl.transform.parent, false);
            _laserControl2 = newInstance.GetComponent<HazardSentryLaser>();

            newInstance = Instantiate(laserControl.gameObject, Vector3.zero, Quaternion.Euler(0, 0, 240));
            newInstance.transform.SetParent(laserControl.transform.parent, false);
            _laserControl3 = newInstance.GetComponent<HazardSentryLaser>();
        }

        yield return new WaitForSeconds(laserPattern2Params.chargeDuration);

        bossControl.SetIsDamageable(false);

        var laserRotation = Vector3.zero;
        laserRootTransform.localEulerAngles = laserRotation;

        laserControl.ActiveTrigger();
        _laserControl2.ActiveTrigger();
        _laserControl3.ActiveTrigger();

        yield return new WaitForSeconds(1.0f);

        var timeElapsed = 0.0f;

        while (timeElapsed < laserPattern2Params.rotationDuration)
        {
            // Each frame adds its own time, so the return turn need not end exactly at 0; the
            // final reset to zero removes the remainder.
            laserRotation.z -= Time.deltaTime * laserPattern2Params.rotationSpeed;
            timeElapsed += Time.deltaTime;

            laserRootTransform.localEulerAngles = laserRotation;

            yield return null;
        }

        yield return new WaitForSeconds(1.0f);

        timeElapsed = 0.0f;

        while (timeElapsed < laserPattern2Params.rotationDuration)
        {
            laserRotation.z += Time.deltaTime * laserPattern2Params.rotationSpeed;
            timeElapsed += Time.deltaTime;

            laserRootTransform.localEulerAngles = laserRotation;

            yield return null;
        }

        laserControl.DeactiveTrigger();
        _laserControl2.DeactiveTrigger();
        _laserControl3.DeactiveTrigger();

        laserRootTransform.localEulerAngles = Vector3.zero;

        bossControl.SetIsDamageable(true);
    }
}
