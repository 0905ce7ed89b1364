/*
 * Runs a vulture as a state machine over time-based lerps. From Stay, a Player target makes it fly
 * up to the hover point and caw. It then dives at the target along a path that sags downward. If
 * willDiveReturn is false, it overshoots and dies 2 s later. Otherwise it swoops back up, caws,
 * dives back to the strike point, climbs to the hover point, caws again and then returns to the
 * nest. Each leg is set up by ResetPath, which records the start point, start time and length that
 * UpdateEnemyMovement lerps over.
 */
using UnityEngine;
using FMODUnity;

/// <summary>
/// Defines the behavior of the vulture enemy.
/// </summary>
public class EnemyBeastVultureDive : Enemy
{

    private enum VultureState
    {
        Stay,
        FlyingUp,
        Hover,
        Dive,
        Attack,
        AfterAttack,
        Caw,
        ReturnHover,
        ReturnNest
    }

    private VultureState currentState = VultureState.Stay;
    public bool isSearcher = false;
    public float raiseSpeed = 1.0f;
    private float m_startTime;
    private float m_journeyLength;
    private Vector3 previousPoint;
    /// <summary>
    /// Offset added along a half-sine over each dive leg: zero at both ends and a full unit down at
    /// the midpoint. It is zeroed in Start when the dive does not return.
    /// </summary>
    private Vector3 bending = Vector3.down;

    public Transform hoverAnchor = null;
    public float attackSpeed = 1.0f;

    public float cawTime;
    private float cawTimeCounter;

    private Vector3 flyDirection;
    public bool willDiveReturn = false;
    private bool isDiving = false;
    private bool isDiveReturn = false;
    protected bool diveRaise = false;
    private GameObject attackTarget = null;
    private Vector3 initialPosition;
    private Vector3 hoverPosition;
    private Vector3 attackPosition;

    private FMOD.Studio.EventInstance _sfxWingLoop;

    [EventRef]
    public string sfxDive = "event:/enemy/vulture/dive";
    [EventRef]
    public string sfxWingLoop = "event:/enemy/vulture/wing_loop";

    /// <summary>
    /// Use this for initialization.
    /// </summary>
    protected override void Start()
    {
        // Run base.Start() first.
        base.Start();

        initialPosition = transform.position;
        // Without an assigned anchor, a child named "HoverAnchor" of the parent is used, so the
        // vulture must have a parent.
        if (hoverAnchor == null) hoverAnchor = transform.parent.Find("HoverAnchor");
        hoverPosition = hoverAnchor.position;

        if (isSearcher)
        {
            m_startTime = Time.time;
            // Searchers start in Hover, a state UpdateEnemyMovement has no case for, so they hold
            // still.
            currentState = VultureState.Hover;
        }
        if (!willDiveReturn)
        {
            bending = Vector3.zero;
        }
    }

    protected void OnDisable()
    {
        if (musicManager != null && _sfxWingLoop != null)
        {
            musicManager.ReleaseEventInstance(_sfxWingLoop);
            _sfxWingLoop = null;
        }
    }

    /// <summary>
    /// Updates the enemy movement.
    /// </summary>
    protected override void UpdateEnemyMovement()
    {
        float fracJourney = 0f;
        float distCovered = 0f;
        switch (currentState)
        {
            case VultureState.Stay:
            return;
            case VultureState.FlyingUp:
            // Lerp progress is distance travelled at raiseSpeed divided by the leg length.
            // Vector3.Lerp clamps, so the bird waits at the end until the fraction passes 1.
            distCovered = (Time.time - m_startTime) * raiseSpeed;
            fracJourney = distCovered / m_journeyLength;
            transform.position = Vector3.Lerp(previousPoint, hoverPosition, fracJourney);
            if (fracJourney > 1.0f)
            {
                // Play Caw
                anim.SetTrigger("Caw");
                currentState = VultureState.Caw;
            }

            break;
            case VultureState.Dive:
            // isDiving stays true until HoverBack, so only the first dive of a run aims at the
            // target's current position. Later dive legs keep the end point set for them.
            if (!isDiving)
            {
                isDiving = true;
                attackPosition = attackTarget.transform.position;
                ResetPath(transform.position, attackPosition, VultureState.Dive);
                if ((int)direction * (attackPosition.x - previousPoint.x) < 0)
                {
                    Flip();
                }
            }
            distCovered = (Time.time - m_startTime) * attackSpeed;
            fracJourney = distCovered / m_journeyLength;
            float timeJourney = m_journeyLength / attackSpeed;

            Vector3 currentPosition;
            currentPosition = Vector3.Lerp(previousPoint, attackPosition, fracJourney);
            // The sag is driven by elapsed time over the leg's expected duration, so it follows
            // the same progress as the lerp.
            currentPosition += bending * Mathf.Sin(Mathf.Clamp01((Time.time - m_startTime) / timeJourney) * Mathf.PI);

            transform.position = currentPosition;

            if (fracJourney > 1.0f)
            {
                if (!willDiveReturn)
                {
                    // Extends the dive past the target by four times the leg. For example, from
                    // (0,5) to (3,0) the new end is (15,-20,1).
                    attackPosition = new Vector3(
                        attackPosition.x + 4 * (attackPosition.x - previousPoint.x),
                        attackPosition.y + 4 * (attackPosition.y - previousPoint.y),
                        1.0f
                    );
                    previousPoint = transform.position;
                    ResetPath(transform.position, attackPosition, VultureState.Dive);
                    Invoke("Die", 2f);
                }
                else if (!isDiveReturn)
                {
                    if (!diveRaise)
                    {
                        // Mirrors the leg across the strike point back up to the start height. For
                        // example, from (0,5) striking at (3,0) it climbs to (6,5,1).
                        attackPosition = new Vector3(
                            2 * attackPosition.x - previousPoint.x,
                            previousPoint.y,
                            1.0f
                        );
                        previousPoint = transform.position;
                        ResetPath(transform.position, attackPosition, VultureState.Dive);
                        diveRaise = true;
                        anim.SetTrigger(kAnimParam_Attack);
                    }
                    else
                    {
                        // Arrived at the top of the swoop. Caw next, and the return phase begins
                        // once the caw ends.
                        isDiveReturn = true;
                        diveRaise = false;
                        anim.ResetTrigger("Dive");
                        // Play Caw
                        anim.SetTrigger("Caw");
                        currentState = VultureState.Caw;
                    }
                }
                else
                {
                    // Return phase. The first leg ends at the hover point, and arriving there
                    // clears the target so that the next caw sends the bird home.
                    if (!diveRaise)
                    {
                        attackPosition = hoverPosition;
                        previousPoint = transform.position;
                        ResetPath(transform.position, attackPosition, VultureState.Dive);
                        diveRaise = true;
                    }
                    else
                    {
                        isDiveReturn = false;
                        diveRaise = false;
                        attackTarget = null;
                        anim.ResetTrigger("Dive");
                        // Play Caw
                        anim.SetTrigger("Caw");
                        currentState = VultureState.Caw;
                    }
                }
            }
            break;
            case VultureState.Caw:
            cawTimeCounter += Time.deltaTime;
            // Once the caw time is up this keeps running while in Caw; cawTimeCounter is set to 0
            // when the caw ends.
            if (cawTimeCounter > cawTime)
            {
                // No target left, so return to the nest.
                if (attackTarget == null)
                {
                    // Go Back
                    HoverBack();
                    cawTimeCounter = 0;
                }
                else if (isDiveReturn)
                {
                    // previousPoint still holds the strike point from the swoop, so this leg dives
                    // back down to it.
                    attackPosition = previousPoint;
                    previousPoint = transform.position;
                    ResetPath(previousPoint, attackPosition, VultureState.Dive);
                    cawTimeCounter = 0;
                }
                else
                {
                    // Continue Dive
                    attackPosition = attackTarget.transform.position;
                    previousPoint = transform.position;
                    ResetPath(previousPoint, attackPosition, VultureState.Dive);
                    cawTimeCounter = 0;
                }
            }
            break;
            case VultureState.ReturnNest:
            distCovered = (Time.time - m_startTime) * raiseSpeed;
            fracJourney = distCovered / m_journeyLength;
            transform.position = Vector3.Lerp(previousPoint, initialPosition, fracJourney);
            if (fracJourney > 1.0f)
            {
                // Back in the nest. If anything is in view, a random one is checked at once, which
                // can launch a new run straight away.
                m_startTime = Time.time;
                currentState = VultureState.Stay;
                anim.SetTrigger("Return");
                attackTarget = null;
                if (_sfxWingLoop != null)
                {
                    _sfxWingLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                }

                if (frontViewField.targets.Count > 0)
                {
                    int randomIndex = Random.Range(0, frontViewField.targets.Count);
                    CheckAttack(frontViewField.targets[randomIndex].gameObject);
                }
            }
            break;
            default:
            break;
        }

        if (_sfxWingLoop != null)
        {
            musicManager.SetEventPosition(_sfxWingLoop, transform.position);
        }
    }

    public override void HitObject(Collision2D collision)
    {

    }

    /// <summary>
    /// Being shot makes the projectile's source a candidate target. CheckAttack accepts it only if
    /// it is tagged Player.
    /// </summary>
    public override void GetHit(DestructibleDamage collisionDestruct)
    {
        Projectile bullet = collisionDestruct.GetComponent<Projectile>();
        if (bullet != null && bullet.source != null)
        {
            CheckAttack(bullet.source.gameObject);
        }
    }

    /// <summary>
    /// Starts a new leg. It plays the animation and sound for take-off or a dive, turns to face the
    /// end point and resets the time and length used by the lerps. The wing loop is created on the
    /// first take-off and reused after that.
    /// </summary>
    private void ResetPath(Vector3 firstPoint, Vector3 secondPoint, VultureState nextState)
    {
        if (currentState == VultureState.Stay && nextState == VultureState.FlyingUp)
        {
            // Play take flight
            anim.SetTrigger("TakeFlight");
            if (_sfxWingLoop == null)
            {
                _sfxWingLoop = musicManager.GetEventInstance(sfxWingLoop);
                musicManager.SetEventPosition(_sfxWingLoop, transform.position);
            }
            _sfxWingLoop.start();
        }
        else if (nextState == VultureState.Dive)
        {
            // Play Dive
            anim.SetTrigger("Dive");
            musicManager.PlayShot(sfxDive, transform.position);
        }
        if ((int)direction * (secondPoint.x - firstPoint.x) < 0)
        {
            Flip();
        }
        m_startTime = Time.time;
        m_journeyLength = Vector3.Distance(firstPoint, secondPoint);
        currentState = nextState;
    }

    protected override void Flip()
    {
        if (!justChangedDirection)
        {
            direction = DirectionUtil.Flip(direction);
            Vector3 localScale = transform.localScale;
            localScale.x *= -1;
            transform.localScale = localScale;

            justChangedDirection = true;
            base.Invoke("ResetVars", responseTime);
        }
    }

    /// <summary>
    /// Keeps the first Player-tagged target it sees, and launches only from Stay, so a target seen
    /// while flying is stored but does not restart the run.
    /// </summary>
    private void CheckAttack(GameObject target)
    {
        if (attackTarget == null && target.CompareTag("Player"))
        {
            attackTarget = target;
        }
        if (attackTarget != null && currentState == VultureState.Stay)
        {
            BeforeHover();
        }
    }

    protected void BeforeHover()
    {
        previousPoint = transform.position;
        ResetPath(previousPoint, hoverPosition, VultureState.FlyingUp);
    }

    /// <summary>
    /// Sets up the ReturnNest leg directly instead of through ResetPath, so no turn or dive cue is
    /// triggered. It also re-arms the next dive to retarget.
    /// </summary>
    protected void HoverBack()
    {
        m_startTime = Time.time;
        previousPoint = transform.position;
        m_journeyLength = Vector3.Distance(previousPoint, initialPosition);
        currentState = VultureState.ReturnNest;
        anim.SetTrigger("Fly");
        isDiving = false;
    }

    protected override void SeeFrontTargetIn(GameObject target)
    {
        CheckAttack(target);
    }
}
