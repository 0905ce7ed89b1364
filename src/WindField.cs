/*
 * A rectangular wind zone that runs from fieldStart to fieldEnd. Its trigger registers objects
 * that implement IWindEffect, and those objects ask GetWindForceAtCurrPos for a force that falls
 * linearly from maxWindForce at the start to zero at the end. An object with a blocking tag
 * shortens the zone to its near edge, and a polling coroutine keeps the end following it until it
 * stops touching the trigger. SetActive toggles the trigger; switching it on starts a coroutine
 * that spawns pooled cyclone visuals and manages a pooled particle effect sized to the field's
 * length. Upward fields also bob their end point with a moving coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class WindField : MonoBehaviour
{

    //Public Vars
    //Inscope Vars
    public Directions windDirection;
    /// <summary>
    /// The number of seconds between cyclone spawns and range checks in GenerateCyclone.
    /// </summary>
    public float repeatRate = 1f;

    /// <summary>
    /// Only the magnitude is kept, because Start and ResetWindField rebuild the vector along
    /// windDirection.
    /// </summary>
    public Vector2 maxWindForce;
    /// <summary>
    /// The speed given to cyclone visuals through windVector. It does not scale the force applied
    /// to objects.
    /// </summary>
    public float windSpeed = 8f;

    public Transform fieldStart, fieldEnd;
    public BoxCollider2D fieldTrigger;

    public GameObject windFxPrefab;
    public GameObject cyclone;

    // If an object with one of these tags enters the WindField, it will get pushed back down for until the blockage is cleared
    [Tooltip("If object enters fieldTrigger with one of these tags, they will temporarily stop the wind")]
    public List<string> blockingTags;

    Vector2 windVector;
    Vector3 boulderOffset;
    bool isBlockedByBoulder = false;

    // Hashmap to track the WindAffected objects
    // KEY = Collider in Wind Field
    // VALUE = WindAffected script
    Dictionary<Collider2D, IWindEffect> inFieldObjectMap = new Dictionary<Collider2D, IWindEffect>();
    /// <summary>
    /// The loop condition of GenerateCyclone. Clearing it lets the running loop fade out and end on
    /// its next pass.
    /// </summary>
    private bool _isWindActive = true;

    //Coroutines and their references
    private Coroutine _movingCoroutine = null;
    private Coroutine _checkBoulderCoroutine = null;
    /// <summary>
    /// Null means the cyclone loop is not running, which lets SetActive(true) avoid starting a
    /// second one.
    /// </summary>
    private Coroutine _cycloneCoroutine = null;

    //Private Vars
    private Collider2D _boulderCollider = null;
    private GameObject _windFxGO = null; // Wind blowing particle effect object. Spawn at runtime from the prefab
    /// <summary>
    /// The trigger bounds in world space, captured in Awake and used to restore the unblocked
    /// length. Moving the object later does not update them.
    /// </summary>
    private Bounds _originalBounds;
    private float _maxWindSpeed;

    void Awake()
    {
        // Awake runs before any Start, so the bounds are ready when another component's Start
        // calls ResetWindField.
        if (fieldTrigger == null)
        {
            fieldTrigger = this.GetComponent<BoxCollider2D>();
        }
        _originalBounds = fieldTrigger.bounds;
    }

    // Use this for initialization
    void Start()
    {
        _maxWindSpeed = maxWindForce.magnitude;
        maxWindForce = _maxWindSpeed * DirectionUtil.GetUnitVector(windDirection);
        UpdateStartEndPoint();
    }

    private void OnDestroy()
    {
        // During shutdown the registered objects are left alone.
        if (GameManager.isShuttingDown)
        {
            return;
        }
        RemoveAllInFieldObjects();
    }

    private void RemoveAllInFieldObjects()
    {
        foreach (IWindEffect windAffected in inFieldObjectMap.Values)
        {
            // The cast to MonoBehaviour uses Unity's overloaded null check, which skips components
            // that have already been destroyed.
            if (windAffected as MonoBehaviour != null)
            {
                windAffected.ExitWindField(this);
            }
        }
        inFieldObjectMap.Clear();
    }

    // if a WindAffected object enters the WindField, add them to our collection
    // if either the trigger or object is disabled before trigger exit, then manually remove them
    // otherwise they will just stop being affected and lost their references to this WindField
    private void OnTriggerEnter2D(Collider2D other)
    {
        // An enemy whose collider sits on a child body is found through its Destructible and then
        // mapped to its enemy script.
        IWindEffect windAffected = other.GetComponent<IWindEffect>();
        if (windAffected == null)
        {
            DestructibleEnemy de = Destructible.TryGetDestructible(other.gameObject) as DestructibleEnemy;
            if (de != null)
            {
                windAffected = de.GetEnemyScript(); // in case its a "child" RB of a larger enemy GameObject
            }
        }
        // The map is keyed by collider, so an object with two colliders in the field is entered
        // once per collider.
        if (windAffected != null && !inFieldObjectMap.ContainsKey(other))
        {
            windAffected.EnterWindField(this);
            inFieldObjectMap.Add(other, windAffected);
        }
        else if (!isBlockedByBoulder && blockingTags.Contains(other.gameObject.tag)) // handle blocking objects, like boulders
        {
            // Only one blocker is tracked at a time, so a second blocking object that enters while
            // one is tracked is ignored.
            _boulderCollider = other;
            isBlockedByBoulder = true;

            // Stopping the bobbing keeps it from dragging the end point off the blocker.
            if (_movingCoroutine != null)
            {
                StopCoroutine(_movingCoroutine); // Stop WindfieldMoving, we'll resume it if/when the blockage is cleared
                _movingCoroutine = null;
            }
            UpdateStartEndPoint(); // Collapse WindField end to the blocking object
            if (_checkBoulderCoroutine == null)
            {
                _checkBoulderCoroutine = StartCoroutine(CheckWindBoulder());
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (inFieldObjectMap.ContainsKey(other))
        {
            IWindEffect windAffected = inFieldObjectMap[other];
            windAffected.ExitWindField(this);
            inFieldObjectMap.Remove(other);
        }
        else if (other == _boulderCollider) // re-extend WindField if a blocking object leaves our range
        {
            _boulderCollider = null;
            isBlockedByBoulder = false;

            if (_checkBoulderCoroutine != null)
            {
                StopCoroutine(_checkBoulderCoroutine);
                _checkBoulderCoroutine = null;
            }

            // Restores the original extent and, for UP fields, restarts the bobbing.
            UpdateStartEndPoint();
        }
    }

    public void SetActive(bool isActive)
    {
        // Turning off clears every registered object and lifts the blocked state. _boulderCollider
        // is kept, however.
        _isWindActive = isActive;
        fieldTrigger.enabled = isActive;
        if (!isActive)
        {
            RemoveAllInFieldObjects();
            if (isBlockedByBoulder)
            {
                isBlockedByBoulder = false;
                UpdateStartEndPoint();
            }
        }
        else if (_cycloneCoroutine == null)
        {
            // If the cyclone loop is still running from a quick off-and-on, it simply continues
            // because _isWindActive is true again, and the nudge below is skipped.
            _cycloneCoroutine = StartCoroutine(GenerateCyclone());
            transform.Translate(new Vector3(0, 0.1f));
            transform.Translate(new Vector3(0, -0.1f)); // reactivating trigger
        }
    }

    /// <summary>
    /// Only newForce's magnitude is used, and it is applied along newDirection.
    /// </summary>
    public void ResetWindField(Directions newDirection, Vector2 newForce)
    {
        windDirection = newDirection;
        _maxWindSpeed = newForce.magnitude;
        maxWindForce = _maxWindSpeed * DirectionUtil.GetUnitVector(windDirection);
        UpdateStartEndPoint();
    }

    /// <summary>
    /// Particle lifetime is set to field length divided by the particles' y velocity, so they die
    /// near the far end. For example, a length of 6 and a speed of 3 gives a lifetime of 2.
    /// </summary>
    protected void SetWindFxEnabled(bool isWindFxEnabled, bool useFade)
    {
        var poolManager = PoolManager.S;
        if (isWindFxEnabled)
        {
            if (windFxPrefab != null && _windFxGO == null)
            {
                _windFxGO = poolManager.GetObject(windFxPrefab, Vector3.zero);
                _windFxGO.transform.SetParent(this.transform, false);
                float dist = (fieldEnd.position - fieldStart.position).magnitude;
                var particleList = _windFxGO.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem p in particleList)
                {
                    float windSpeedParam = p.velocityOverLifetime.y.constant;
                    var particleMain = p.main;
                    particleMain.startLifetime = new ParticleSystem.MinMaxCurve(dist / windSpeedParam);
                    p.Play();
                }
            }
        }
        else
        {
            if (_windFxGO != null)
            {
                if (useFade)
                {
                    // A fade stops emission and returns the object to the pool only after the
                    // longest duration or lifetime, so particles already alive finish their
                    // flight.
                    float maxDelay = 0;
                    var particleList = _windFxGO.GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem p in particleList)
                    {
                        maxDelay = Mathf.Max(maxDelay, Mathf.Max(p.main.duration, poolManager.GetMaxLifetime(p)));
                        p.Stop();
                    }
                    poolManager.ReturnToPoolAfterDelay(windFxPrefab, _windFxGO, maxDelay);
                    _windFxGO = null;
                }
                else
                {
                    poolManager.PutObject(windFxPrefab, _windFxGO);
                    _windFxGO = null;
                }
            }
        }
    }

    private void UpdateWindFxLength()
    {
        float dist = (fieldEnd.position - fieldStart.position).magnitude;
        var particleList = _windFxGO.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in particleList)
        {
            float windSpeedParam = p.velocityOverLifetime.y.constant;
            var particleMain = p.main;
            particleMain.startLifetime = new ParticleSystem.MinMaxCurve(dist / windSpeedParam);
        }
    }

    private void UpdateStartEndPoint()
    {
        // Starting from the current end keeps the axis that is not along the wind unchanged.
        Vector3 endPos = fieldEnd.position;

        // if we have a blocker object, shorten the wind field to the distance to the boulder
        if (isBlockedByBoulder && _boulderCollider != null)
        {
            if (windDirection == Directions.LEFT)
            {
                endPos.x = _boulderCollider.bounds.max.x;
            }
            else if (windDirection == Directions.RIGHT)
            {
                endPos.x = _boulderCollider.bounds.min.x;
            }
            else if (windDirection == Directions.UP)
            {
                endPos.y = _boulderCollider.bounds.min.y;
            }
            else if (windDirection == Directions.DOWN)
            {
                endPos.y = _boulderCollider.bounds.max.y;
            }
        }
        else
        {
            // restore the original length of the box trigger on all sides except the origin
            if (windDirection == Directions.LEFT)
            {
                endPos.x = _originalBounds.min.x;
            }
            else if (windDirection == Directions.RIGHT)
            {
                endPos.x = _originalBounds.max.x;
            }
            else if (windDirection == Directions.UP)
            {
                endPos.y = _originalBounds.max.y;
                // The moving coroutine is (re)started here unless it is already running.
                if (_movingCoroutine == null)
                {
                    _movingCoroutine = StartCoroutine(WindFieldMoving());
                }
            }
            else if (windDirection == Directions.DOWN)
            {
                endPos.y = _originalBounds.min.y;
            }
        }

        // The start point is placed at the object's own position every time.
        fieldStart.position = transform.position; // need to ensure that Start is in the right place in case an NPC drops a boulder nearby
        fieldEnd.position = endPos;
        windVector = windSpeed * DirectionUtil.GetUnitVector(windDirection);

        if (_windFxGO != null)
        {
            UpdateWindFxLength();
        }
    }


    //Wind Machine Fan Field: Moving Logic
    private IEnumerator WindFieldMoving()
    {
        // The end bobs between its current local position and one unit lower, taking 1 second for
        // each leg. StartCoroutine runs this body up to its first yield immediately, so when it is
        // launched from UpdateStartEndPoint it captures the end point as it was before that call
        // assigns the new one.
        Vector3 startPos = fieldEnd.localPosition;
        Vector3 endPos = fieldEnd.localPosition - new Vector3(0, 1f, 0);
        while (enabled)
        {
            yield return MoveFieldEnd(startPos, endPos, 1f);
            yield return MoveFieldEnd(endPos, startPos, 1f);
        }
        // Reached only after the component is disabled.
        _movingCoroutine = null;
    }

    private IEnumerator MoveFieldEnd(Vector3 startPos, Vector3 endPos, float time)
    {
        float i = 0.0f;
        float rate = 1.0f / time;
        // A rate of 1/time means t reaches 1 after about time seconds of frames. Becoming blocked
        // cuts the leg short.
        while (i < 1 && !isBlockedByBoulder)
        {
            i += Time.deltaTime * rate;
            fieldEnd.localPosition = Vector3.Lerp(startPos, endPos, i);
            yield return null;
        }
    }


    //Computer the boulderMove Logic and the changed Width.
    private IEnumerator CheckWindBoulder()
    {
        // Polls every frame. It follows the blocker's collider being enabled or disabled, and
        // refreshes the end while the blocker moves faster than 0.1. It stops once the blocker no
        // longer touches the trigger and then restores the unblocked length.
        var boulderRB = _boulderCollider.attachedRigidbody;
        while (_boulderCollider != null)
        {
            if (isBlockedByBoulder && !_boulderCollider.enabled)
            {
                isBlockedByBoulder = false;
                UpdateStartEndPoint();
            }
            else if (!isBlockedByBoulder && _boulderCollider.enabled)
            {
                isBlockedByBoulder = true;
                UpdateStartEndPoint();
            }
            else if (boulderRB != null)
            {
                if (boulderRB.velocity.magnitude > 0.1f)
                {
                    UpdateStartEndPoint();
                }
            }
            if(!_boulderCollider.IsTouching(fieldTrigger))
            {
                break;
            }
            yield return null;
        }
        isBlockedByBoulder = false;
        UpdateStartEndPoint();
    }

    protected IEnumerator GenerateCyclone()
    {
        var poolManager = PoolManager.S;
        Vector3 startPos = this.transform.position;

        // Every repeatRate seconds, the loop spawns a cyclone while it is in the enemy manager's
        // range and not blocked. It shows the wind effect in range and fades it when out of range.
        while (_isWindActive)
        {
            bool isInRange = true;
            var elm = EnemyLevelManager.S;
            if (elm != null)
            {
                isInRange = elm.IsInRange(startPos);
            }
            if (isInRange && cyclone != null && !isBlockedByBoulder)
            {
                GameObject objGO = poolManager.GetObject(cyclone, startPos);

                //Adjust the rotation
                Rigidbody2D objRB = objGO.GetComponent<Rigidbody2D>();
                // Horizontal cyclones are turned 90 degrees about y and vertical ones 90 degrees
                // about x. Both move at windVector.
                if (windDirection == Directions.LEFT || windDirection == Directions.RIGHT)
                {
                    objGO.transform.eulerAngles = new Vector3(0, 90, 0);
                    objRB.velocity = windVector;
                }
                else
                {
                    objGO.transform.eulerAngles = new Vector3(90, 0, 0);
                    objRB.velocity = windVector;
                }
                // Each cyclone returns to the pool after 1.5 seconds, however far it has
                // travelled.
                poolManager.ReturnToPoolAfterDelay(cyclone, objGO, 1.5f);
            }
            SetWindFxEnabled(isInRange, isInRange);
            yield return new WaitForSeconds(repeatRate);
        }
        // Once the loop ends, the effect fades out and the handle is cleared, so a later
        // SetActive(true) can start a new loop.
        SetWindFxEnabled(false, true);
        _cycloneCoroutine = null;
    }

    //Detect the closeness to the wind Machine and return the value of the wind force. Will determine by the length of the Wind Field
    public Vector2 GetWindForceAtCurrPos(Vector3 currPos)
    {
        // t is the fraction of the way from start to end, and Vector2.Lerp clamps it. For a RIGHT
        // field from x 0 to 10 with a maximum of (10,0), a position at x 2.5 gives (7.5,0).
        // Positions past the end get zero and positions behind the start get the maximum. If the
        // end is collapsed onto or behind the start, no branch matches and the result is zero.
        Vector2 newWindForce = Vector2.zero;
        Vector2 start = fieldStart.position;
        Vector2 end = fieldEnd.position;
        if (windDirection == Directions.LEFT && end.x < start.x)
        {
            newWindForce = Vector2.Lerp(maxWindForce, Vector2.zero, (currPos.x - start.x) / (end.x - start.x));
        }
        else if (windDirection == Directions.RIGHT && end.x > start.x)
        {
            newWindForce = Vector2.Lerp(maxWindForce, Vector2.zero, (currPos.x - start.x) / (end.x - start.x));
        }
        else if (windDirection == Directions.UP && end.y > start.y)
        {
            newWindForce = Vector2.Lerp(maxWindForce, Vector2.zero, (currPos.y - start.y) / (end.y - start.y));
        }
        else if (windDirection == Directions.DOWN && end.y < start.y)
        {
            newWindForce = Vector2.Lerp(maxWindForce, Vector2.zero, (currPos.y - start.y) / (end.y - start.y));
        }
        return newWindForce;
    }
}
