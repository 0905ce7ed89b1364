/*
 * Moves a kobo on a Rigidbody2D. Each Update sets horizontal velocity from speedH and direction
 * unless movement is overridden or stopped, then applies wind fields, casts a ray down to track
 * grounding and moving-platform parenting, and turns at ledges while patrolling. Flip keeps
 * direction and the sign of localScale.x paired, and justChangedDirection blocks further flips
 * until ResetVars runs. Knockbacks, stuns, bubbles, eating and being picked up set
 * isMovementOverride and isStopMovement, and ResetVars, ResumeMovement or Land clear them again.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class KoboNormal : MonoBehaviour, IWindEffect, IBubbleEffect
{
    /// <summary>
    /// This code only clears the list, on each Flip.
    /// </summary>
    protected List<GameObject> targets = new List<GameObject>();

    public float speedH = 2f;
    public Vector2 attackKnockBackForce = new Vector2(5f, 5f);
    public Directions direction = Directions.LEFT;
    /// <summary>
    /// Delay before ResetVars after a flip or a knockback.
    /// </summary>
    private float responseTime = 0.25f;

    [HideInInspector]
    public bool isAbleToAttack = true;
    public float currentSpeedRate = 1f;

    public float autoFireRate = 1f;         // fire rate when auto fire
    public float autoChargeTime = 0.5f;

    protected bool isAttacking;

    protected TriggeredPickableKobo koboTrigger;

    protected Animator anim;

    public Collider2D actionTrigger;
    protected Rigidbody2D _rigidbody;
    public SpriteRenderer koboShadow;

    protected Transform foot;
    protected GameObject footObject;

    public bool justChangedDirection;

    /// <summary>
    /// Copy of speedH taken in Awake; ResetSpeed restores it.
    /// </summary>
    protected float originSpeed;
    /// <summary>
    /// Length of the ground ray; Awake recomputes it from the foot colliders.
    /// </summary>
    protected float groundRadius = 0.2f;
    public bool isMovementOverride;
    public bool isStopMovement;
    protected bool isStuck;
    protected bool isSlidable;

    protected GameObject messageTarget;

    protected bool isStunned;
    protected bool isDead;

    public bool isPatrol;

    protected Transform groundRightCheck;
    protected LayerMask unattackableLayer;          // things the kobo cannot attack, so when hit this, kobo flips

    protected bool isFired;
    protected float fireCounter;

    protected List<WindField> windFields = new List<WindField>();
    #region jump support
    public bool grounded;               //Whether or not the player is grounded.
    public Transform groundCheck;       //A position marking where to check if the player is grounded.
    public LayerMask whatIsGround;

    protected RaycastHit2D hit;
    protected Transform groundParent;

    public bool isJump;
    #endregion

    #region pickup
    /// <summary>
    /// Horizontal velocity captured before this frame's movement is set; the wind code uses it to
    /// detect wind blowing against the walk.
    /// </summary>
    protected float preVelocityX;
    public bool isPicked;
    #endregion

    #region Events
    public System.Action PickedUpEvent;
    #endregion

    protected virtual void Awake ()
    {
        // Bit mask of the Ground and Platform layers, tested in CheckHitObject.
        unattackableLayer = (1 << LayerMask.NameToLayer ("Ground")) | (1 << LayerMask.NameToLayer ("Platform"));

        anim = GetComponent<Animator> ();
        _rigidbody = GetComponent<Rigidbody2D> ();

        originSpeed = speedH;

        koboTrigger = gameObject.GetComponentInChildren<TriggeredPickableKobo> ();

        // A negative scale.x means facing left, so a left-facing kobo must start with negative x
        // scale.
        if (direction == Directions.LEFT)
        {
            if (transform.localScale.x >= 0) {
                Vector3 myScale = transform.localScale;
                myScale.x *= -1;
                transform.localScale = myScale;
            }
        }

        groundCheck = gameObject.transform.Find ("GroundCheck");

        // Requires a GroundCheck child; otherwise groundCheck.Find throws.
        groundRightCheck = groundCheck.Find ("GroundRightCheck");

        foot = transform.Find ("Foot");
        if (foot != null)
        {
            footObject = foot.gameObject;
            CircleCollider2D[] circles = footObject.GetComponentsInChildren<CircleCollider2D> ();

            // With fewer than two foot circles, groundRadius and the ledge probe keep their
            // defaults.
            if (circles.Length < 2) return;
            Vector3 pos = foot.position;
            CircleCollider2D footL = circles [0];
            CircleCollider2D footR = circles [1];
            Vector2 pointL = new Vector2 (footL.radius, 0);
            Vector2 pointR = new Vector2 (footR.radius, 0);

            // For example, radius 0.15 gives 0.35, which is raised to 0.4; radius 0.3 gives 0.5.
            groundRadius = footL.radius + 0.2f;
            groundRadius = Mathf.Max (groundRadius, 0.4f);

            // Places the ledge probe at the leading edge of the feet: when facing right, the
            // circle with the larger x offset plus its radius; otherwise the smaller offset minus
            // its radius.
            if (direction == Directions.RIGHT)
            {
                if (footL.offset.x > footR.offset.x)
                    groundRightCheck.transform.position = pos + (Vector3)(footL.offset + pointL);
                else
                    groundRightCheck.transform.position = pos + (Vector3)(footR.offset + pointR);
            } else
            {
                if (footL.offset.x < footR.offset.x)
                    groundRightCheck.transform.position = pos + (Vector3)(footL.offset - pointL);
                else
                    groundRightCheck.transform.position = pos + (Vector3)(footR.offset - pointR);
            }
        }

    }

    protected virtual void Update ()
    {
        // Velocity is set before the ground check, and the cliff check reads the grounded value
        // just updated.
        UpdateKoboMovement ();

        if (groundCheck != null) {
            GroundCheck ();
        }

        if (isPatrol) {
            CheckCliff ();
        }
    }

    protected virtual void UpdateKoboMovement ()
    {
        if (windFields.Count > 0)
        {
            // Uses the same moving-platform condition as CheckMovementInWindfield.
            if(transform.parent == null || transform.parent.tag != "MovingPlatform")
                preVelocityX = _rigidbody.velocity.x;
        }

        if (!isMovementOverride)
        {
            Vector2 velocity = _rigidbody.velocity;

            if (!isStopMovement)
            {
                // For example, speedH 2 with a direction value of -1 gives -2.
                velocity.x = speedH * (int)direction;
            } else
            {
                // A slidable kobo keeps its x velocity while stopped.
                if(!isSlidable)
                    velocity.x = 0;
            }

            _rigidbody.velocity = velocity;

        }

        CheckMovementInWindfield ();
    }

    protected virtual void GroundCheck ()
    {
        RaycastHit2D[] hitBuffer = Singleton<DamageManager>.Instance.raycastHits;
        // Shares DamageManager's hit buffer; only the first hit is used.
        int numHits = Physics2D.RaycastNonAlloc ((Vector2)groundCheck.position, Vector2.down, hitBuffer, groundRadius, whatIsGround);
        if (numHits > 0)
        {
            hit = hitBuffer [0];
            // Land runs once, on the change from airborne to grounded.
            if (!grounded)
            {
                Land ();
                grounded = true;
            }

            CheckPlatform ();
        } else
        {
            if (groundParent != null) {
                groundParent = null;
                transform.parent = null;
            }
            grounded = false;
        }

        // isJump is cleared only once the kobo is grounded and falling.
        if (isJump && grounded) {
            if (_rigidbody.velocity.y < 0) {
                isJump = false;
            }
        }
    }

    protected void CheckPlatform()
    {
        // Parenting to a moving platform makes the platform carry the kobo.
        if (hit.collider != null && hit.collider.CompareTag("MovingPlatform"))
        {
            groundParent = hit.collider.transform;
            transform.parent = groundParent;
        } else if (groundParent != null)
        {
            groundParent = null;
            transform.parent = null;
        }
    }

    protected virtual void CheckCliff ()
    {
        RaycastHit2D[] hitBuffer = Singleton<DamageManager>.Instance.raycastHits;
        int numHits = Physics2D.RaycastNonAlloc ((Vector2)groundRightCheck.position, Vector2.down, hitBuffer, 0.4f, whatIsGround);

        // Turns only when grounded with no ground ahead, so airborne kobos never turn here.
        if (numHits == 0 && grounded) {
            Flip ();
        }
    }

    public virtual void Land ()
    {
        // Completes only a drop started by DropDown while the kobo is picked.
        if (isPicked && isDropping)
        {
            isPicked = false;
            isDropping = false;
            isMovementOverride = false;
            ResumeMovement ();
            actionTrigger.enabled = true;
        } 
    }

    protected virtual void Flip ()
    {
        // A picked kobo does not set the debounce, so flips while held are not throttled.
        if (!justChangedDirection)
        {
            targets.Clear ();

            if (isAttacking)
                FinishAttack ();

            direction = DirectionUtil.Flip (direction);
            Vector3 theScale = transform.localScale;
            theScale.x *= -1;
            transform.localScale = theScale;

            if (!isPicked) {
                justChangedDirection = true;
                Invoke ("ResetVars", responseTime);
            }
        }
    }

    public virtual void HitObject (Collision2D collision)
    {
        CheckHitObject(collision);
    }

    protected virtual void CheckHitObject(Collision2D collision)
    {
        GameObject go = collision.gameObject;
        ContactPoint2D p = collision.contacts[0];

        // A positive product means the contact lies ahead: direction 1, contact x 3, kobo x 2
        // gives 1.
        if ((p.point.x - transform.position.x) * (int)direction > 0)
        {
            // Contacts below the foot, such as the floor, are ignored.
            if (p.point.y >= footObject.transform.position.y)
            {
                if ((1 << go.layer & unattackableLayer) != 0)
                {
                    HitUnAttackableObject();
                }
            }
        }
    }

    protected virtual void HitAttackableObject ()
    {
        OffensiveKnockBack();
    }

    protected virtual void HitUnAttackableObject ()
    {
        // Clears the debounce so a wall hit flips the kobo even right after another flip.
        justChangedDirection = false;

        _rigidbody.velocity = Vector2.zero;
        Flip();
    }

    public virtual void OffensiveKnockBack ()
    {
        isMovementOverride = true;

        Vector2 myForce = attackKnockBackForce;
        // Pushes the kobo opposite to its facing: force (5,5) with direction 1 gives (-5,5).
        myForce.x *= -(int)direction;

        if (_rigidbody != null)
        {
            _rigidbody.velocity = myForce;
            Invoke ("ResetVars", responseTime);
        }
    }

    public virtual void DefensiveKnockBack (Vector2 force, int toward)
    {

        isMovementOverride = true;

        Vector2 myForce = new Vector2 (force.x * toward, force.y);

        if (_rigidbody != null)
        {
            _rigidbody.velocity = myForce;
            Invoke ("ResetVars", responseTime);
        }
    }

    public virtual void GetStun (float stunTime)
    {
        isStunned = true;

        // Cancelling the pending resume restarts the timer: a 2-second stun followed by a 1-second
        // stun at 0.5 seconds resumes at 1.5 seconds.
        CancelInvoke("ResumeMovement");
        StopMovement ();
        Invoke ("ResumeMovement", stunTime);
    }

    public void StartPatrol ()
    {
        isPatrol = true;
    }

    protected virtual void Attack ()
    {
        if (anim != null)
        {
            anim.SetBool ("Attack", true);
        }
    }

    protected virtual void FinishAttack ()
    {
        if (anim != null)
        {
            anim.SetBool ("Attack", false);
        }

        isAttacking = false;
    }

    public virtual void GetHit ()
    {

    }

    public virtual void Die ()
    {
        isDead = true;

        if (koboTrigger != null) {
            koboTrigger.KoboDie ();
        }

        // Coroutines can only start on an active object.
        if (gameObject.activeInHierarchy )
            StartCoroutine( Destructible.DoDestroy(transform) );
    }

    private void OnDestroy()
    {
        //check obj really destroyed
        if (!isDead)
        {
            Die();
        }

    }


    public void SetAnimatorSpeed (float newAnimSpeed)
    {
        anim.speed = newAnimSpeed;
    }
    
    protected virtual void ResetVars()
    {
        isMovementOverride = false;
        justChangedDirection = false;
    }

    public void SetDirection(Directions newDirection)
    {
        if (direction != newDirection)
            Flip ();
    }

    public void SetSpeed (float speed)
    {
        speedH = speed;
    }

    public virtual void SetSpeedByRate (float rate)
    {
        currentSpeedRate = rate;
        // Compounds on the current speedH rather than originSpeed, so two calls with 0.5 give a
        // quarter of the speed until ResetSpeed.
        speedH *= rate;
    }

    public virtual void ResetSpeed ()
    {
        currentSpeedRate = 1f;
        speedH = originSpeed;
    }

    public void ResumeAction ()
    {
        ResumeAttack ();
        ResumeMovement ();
    }

    public void SetSlidable (bool setting)
    {
        isSlidable = setting;
    }

    public virtual void StopAttack ()
    {
        isAbleToAttack = false;
    }

    public virtual void ResumeAttack ()
    {
        isAbleToAttack = true;
    }

    public virtual void StopMovement ()
    {
        if (!isSlidable)
        {
            _rigidbody.velocity = new Vector2 (0f, _rigidbody.velocity.y);
        }

        isStopMovement = true;
    }

    /// <summary>
    /// Unlike the other overload, this one zeroes x velocity even when isSlidable is set.
    /// </summary>
    public virtual void StopMovement (bool freezeX, bool freezeY)
    {
        _rigidbody.velocity = new Vector2(0f, _rigidbody.velocity.y);
        isStopMovement = true;

        //ref: http://answers.unity3d.com/questions/43046/how-to-fully-lock-rigidbody-position.html

        if (freezeX)
        {
            _rigidbody.constraints = _rigidbody.constraints | RigidbodyConstraints2D.FreezePositionX;
        }

        if (freezeY)
        {
            // The XOR below clears the Y freeze only after the check confirms it is set, since XOR
            // on a clear bit would set it.
            _rigidbody.constraints |= RigidbodyConstraints2D.FreezePositionY;
        }
        else if ((_rigidbody.constraints & RigidbodyConstraints2D.FreezePositionY) != 0)
        {
            _rigidbody.constraints ^= RigidbodyConstraints2D.FreezePositionY;
        }
    }

    public virtual void ResumeMovement()
    {
        // Only the X freeze is released here; a Y freeze stays.
        if ((_rigidbody.constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
        {
            _rigidbody.constraints ^= RigidbodyConstraints2D.FreezePositionX;
        }

        isStopMovement = false;
        isStunned = false;
        isSlidable = false;
    }

    public virtual void StartEating ()
    {
        StopMovement ();
    }

    public virtual void StopEating ()
    {
        // Leaves rigidbody constraints and isStunned unchanged.
        isStopMovement = false;
        ResetSpeed ();
    }

    #region Wind-field
    protected virtual void CheckMovementInWindfield () {

        if (windFields.Count > 0) {

            if(transform.parent == null || transform.parent.tag != "MovingPlatform")
            {
                Vector3 position = transform.position;
                Vector2 forceInWindField = Vector2.zero;

                foreach(WindField windField in windFields)
                {
                    forceInWindField += windField.GetWindForceAtCurrPos (position);
                }

                // Horizontal wind is skipped while movement is overridden.
                if (forceInWindField.x != 0 && !isMovementOverride)
                {
                    // For example, preVelocityX 2 and wind -1 give 1.
                    if(preVelocityX * forceInWindField.x < 0)
                    {
                        //amplified if blowing kobo in reverse direction to keep original velocity
                        _rigidbody.velocity = new Vector2(preVelocityX + forceInWindField.x, _rigidbody.velocity.y);
                    }else
                    {
                        // maxSpeed is the signed walking velocity. With maxSpeed -2, wind -3 stays
                        // -3 and wind -1 becomes -2; with maxSpeed 2, wind 1 becomes 2.
                        float maxSpeed = speedH * (int)direction;
                        //clamp the wind force
                        if (forceInWindField.x < 0)
                            forceInWindField.x =  forceInWindField.x < maxSpeed ? forceInWindField.x : maxSpeed;
                        else
                            forceInWindField.x = forceInWindField.x > maxSpeed ? forceInWindField.x : maxSpeed;
                        _rigidbody.velocity = new Vector2(forceInWindField.x, _rigidbody.velocity.y);
                    }
                }

                if (forceInWindField.y != 0)
                {
                    // The vertical part follows the same rule, measured against the current y
                    // velocity.
                    float preVelocity = _rigidbody.velocity.y;
                    if (preVelocity * forceInWindField.y < 0)
                    {
                        //amplified if blowing kobo in opposite direction
                        _rigidbody.velocity = _rigidbody.velocity + new Vector2(0, forceInWindField.y);
                    }
                    else
                    {
                        //clamp the wind force
                        if (forceInWindField.y < 0)
                            forceInWindField.y = forceInWindField.y < preVelocity ? forceInWindField.y : preVelocity;
                        else
                            forceInWindField.y = forceInWindField.y > preVelocity ? forceInWindField.y : preVelocity;

                        _rigidbody.velocity = new Vector2(_rigidbody.velocity.x, forceInWindField.y);
                    }
                }
            }
        }
    }

    public virtual void EnterWindField (WindField enterWindField)
    {
        if (windFields.Contains(enterWindField))
            return;

        windFields.Add (enterWindField);

        // The slider joint stays disabled while the kobo is in any wind field and is enabled again
        // when the last one is left.
        SliderJoint2D sj = GetComponent<SliderJoint2D>();
        if (sj != null)
        {
            sj.enabled = false;
        }
    }

    public virtual void ExitWindField (WindField exitWindField)
    {
        if (windFields.Count == 0 || !windFields.Contains(exitWindField))
            return;

        windFields.Remove (exitWindField);

        if (windFields.Count == 0)
        {
            SliderJoint2D sj = GetComponent<SliderJoint2D>();
            if (sj != null)
            {
                sj.enabled = true;
            }
        }       
    }

    #endregion

    #region Bubble
    public void EnterBubble(SnowflyBubble targetBubble)
    {
        if (koboShadow)
        {
            koboShadow.enabled = false;
        }
        // Clearing the list makes later ExitWindField calls return early, so the joint is
        // re-enabled here first.
        if (windFields.Count > 0)
        {
            SliderJoint2D sj = GetComponent<SliderJoint2D>();
            if (sj != null)
            {
                sj.enabled = true;
            }
        }
        windFields.Clear();// avoid conflict among multi bubbles&windfields
        StopMovement();
    }

    public void ExitBubble()
    {
        if (koboShadow)
        {
            koboShadow.enabled = true;
        }
        ResumeMovement();
    }
    #endregion

    #region Kobo Picking
    protected bool isDropping;

    public virtual void PickedUp ()
    {
        isMovementOverride = true;
        StopMovement ();

        isPicked = true;

        // Turns the kobo to face the same way as the BART hero.
        Hero hero = HeroManager.S.GetHero (HeroTypes.BART);
        if (direction != hero.direction)
            Flip ();

        if(PickedUpEvent != null)
        {
            PickedUpEvent.Invoke();
        }
    }

    public void DropDown()
    {
        isDropping = true;

        // Sets scale to (d,1,1) and calls Flip; when Flip runs, direction and scale.x both become
        // -d, and y scale is reset to 1.
        if (transform.localScale.x != (int)direction)
        {
            transform.localScale = new Vector3 ((int)direction, 1, 1);
            Flip ();
        }
    }
    #endregion
}

/// <summary>
/// Only stores a kobo reference and an amount; it has no behaviour of its own.
/// </summary>
public class KoboReganHealthTrigger :MonoBehaviour
{
    public KoboNormal kobo;
    public int regainHealth = 1;
}

[System.Obsolete]
public class KoboShepherd : KoboNormal
{
}
