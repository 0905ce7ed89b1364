/*
 * Runs a drop hazard. When the view field reports a target, the object lights pooled eye effects
 * and waits delayDropTime, then falls as a dynamic body with its bite collider active. The fall
 * ends when the body sleeps, when a ground collision sets _hitGround, or after five seconds. The
 * object is then pinned where it landed for resetTime, made kinematic and tweened back to
 * originPosition. isDropping keeps drops from overlapping, and when a cycle ends CheckTargets
 * starts another if targets are still in view.
 */
using UnityEngine;
using System.Collections;

public class DetectDropObject : MonoBehaviour
{
    public GameObject biteCollider;
    public ViewField viewField;
    
    /// <summary>
    /// Captured once in Start; every drop tweens back to this point.
    /// </summary>
    protected Vector3 originPosition;
    protected bool isDropping;

    public float delayDropTime = 0.5f;
    public float returnSpeed = 2;
    public float resetTime = 2;

    public GameObject eyeFxPrefab;
    public Transform leftEyeFxAnchor;
    public Transform rightEyeFxAnchor;
    protected ParticleSystem _leftEyeFx;
    protected ParticleSystem _rightEyeFx;

    [FMODUnity.EventRef]
    public string fallSFX = "event:/prop/haz_spike_fall";
    [FMODUnity.EventRef]
    public string impactSFX = "event:/prop/haz_spike_impact";

    protected bool _hitGround;
    protected Rigidbody2D _rigidbody;

    protected void Start()
    {
        _rigidbody = gameObject.GetComponent<Rigidbody2D>();
        originPosition = transform.position;
        // Subscribed once; the handler ignores sightings while a drop is running.
        viewField.SeeTargetInEvent += SeeTargetIn;
    }

    protected void TurnOnEyes()
    {
        _leftEyeFx = EnableEyeFx(leftEyeFxAnchor);
        _rightEyeFx = EnableEyeFx(rightEyeFxAnchor);
    }

    protected void TurnOffEyes()
    {
        DisableEyeFx(_leftEyeFx);
        DisableEyeFx(_rightEyeFx);
        _leftEyeFx = null;
        _rightEyeFx = null;
    }

    protected ParticleSystem EnableEyeFx(Transform anchor)
    {
        GameObject fx = PoolManager.S.GetObject(eyeFxPrefab, Vector3.zero);
        // Parented to the anchor's parent with worldPositionStays false, then given the anchor's
        // local position, so the effect sits where the anchor is and follows the same parent.
        fx.transform.SetParent(anchor.parent, false);
        fx.transform.localPosition = anchor.localPosition;

        ParticleSystem ps = fx.GetComponent<ParticleSystem>();
        ParticleSystem.EmissionModule emission = ps.emission;
        emission.enabled = true;

        return ps;
    }

    protected void DisableEyeFx(ParticleSystem eyeFx)
    {
        if (eyeFx == null) return;

        ParticleSystem.EmissionModule emission = eyeFx.emission;
        emission.enabled = false;

        // Emission is stopped first and the object goes back to the pool only after the longest
        // particle lifetime, so particles already emitted can finish.
        float lifetime = PoolManager.S.GetMaxLifetime(eyeFx);
        PoolManager.S.ReturnToPoolAfterDelay(eyeFxPrefab, eyeFx.gameObject, lifetime);
    }

    void SeeTargetIn(GameObject obj)
    {
        if (!isDropping)
        {
            StartCoroutine(Drop());
        }
    }

    IEnumerator Drop()
    {
        isDropping = true;

        TurnOnEyes();

        yield return new WaitForSeconds(delayDropTime);

        biteCollider.SetActive(true);
        _rigidbody.isKinematic = false;

        _hitGround = false;

        Transform _transform = this.transform;

        MusicManager.S.PlayShot(fallSFX, _transform.position);

        float timeElapsed = 0f;
        float hitGroundTimeout = 5.0f;
        // Counts frame time up to hitGroundTimeout; whichever comes first of sleep, ground contact
        // or timeout ends the fall.
        while (timeElapsed < hitGroundTimeout)
        {
            yield return null; // Wait for next frame
            timeElapsed += Time.deltaTime;

            if (_rigidbody.IsSleeping())
            {
                break;
            }
            if (_hitGround)
            {
                break;
            }
        }

        biteCollider.SetActive(false);

        Vector3 restPosition = _transform.position;

        MusicManager.S.PlayShot(impactSFX, restPosition);

        timeElapsed = 0;
        // While pinned, any velocity picked up from collisions is zeroed and the object is snapped
        // back to where it landed.
        while (timeElapsed < resetTime)
        {
            if (_rigidbody.velocity.sqrMagnitude > 0f)
            {
                _rigidbody.velocity = Vector2.zero;
                _transform.position = restPosition;
            }
            yield return null;

            timeElapsed += Time.deltaTime;
        }

        _rigidbody.velocity = Vector2.zero;
        _rigidbody.isKinematic = true;

        float distance = Vector3.Distance(_transform.position, originPosition);
        // Duration scales with distance so the object moves at returnSpeed; e.g. 6 units at
        // returnSpeed 2 gives a 3 second tween, and the coroutine waits the same time.
        float returnTime = distance / returnSpeed;
        LeanTween.move(gameObject, originPosition, returnTime);
        yield return new WaitForSeconds(returnTime);

        isDropping = false;
        TurnOffEyes();

        // Targets that entered while isDropping was true were ignored by SeeTargetIn, so the list
        // is checked again here.
        CheckTargets();
    }

    void CheckTargets()
    {
        if (viewField.targets.Count > 0)
        {
            StartCoroutine(Drop());
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (Layers.IsMatch(collision.gameObject.layer, Layers.GroundMask))
        {
            _hitGround = true;
        }
    }
}
