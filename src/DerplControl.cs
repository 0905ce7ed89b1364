/*
 * Drives a 2D platformer hero through a Rigidbody2D. Each physics step, unless a cutscene override
 * is set, it checks the ground via GroundCheck, attaches to or detaches from tagged platforms,
 * switches the foot's layer as the hero falls, applies horizontal input, and then holds the
 * vertical velocity for a jump or hover. Input arrives through UpdateInputAxis, OnJumpInputDown/Up
 * and Attack, and the Animator calls Fire and FootstepEvent back. A jump runs a coroutine that
 * turns on hovering after jumpDuration and ends it after hoverTime. StopControl freezes X at a
 * recorded local position until StartControl lifts the freeze, and the FMOD idle and hover loops
 * follow the hero and are released on disable.
 */
using FMOD.Studio;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DerplControl : MonoBehaviour
{
    /// <summary>
    /// Animator bool that FixedUpdate sets from the grounded state; the jump and hover code also
    /// force it to false.
    /// </summary>
    private const string kAnimBool_Ground = "Ground";

    public Rigidbody2D rigidBody2D;
    public Animator anim;

    /// <summary>
    /// Raw horizontal axis from UpdateInputAxis, not thresholded. Its sign compared with direction
    /// decides flipping, and its value times runSpeed gives the horizontal velocity.
    /// </summary>
    protected float currentX;
    protected bool isHoldingDown, isHoldingUp;
    /// <summary>
    /// Its int value is multiplied with currentX, so a negative product means the input points
    /// against the facing.
    /// </summary>
    public Directions direction = Directions.RIGHT;
    public float runSpeed = 10.0f;

    // check grounded
    protected bool grounded;
    public GroundCheck groundCheck;
    public LayerMask whatIsGround;
    /// <summary>
    /// Transform of the MovingPlatform the hero is parented to; null when not attached.
    /// </summary>
    protected Transform groundParent;
    public GameObject heroFoot;

    // weapon checking
    public Transform fireAnchor;

    /// <summary>
    /// While set, FixedUpdate holds the vertical velocity at jumpSpeed each step.
    /// </summary>
    protected bool isJumpAccel;
    /// <summary>
    /// Set once the vertical speed drops to 2 or below; cleared again by a jump, a hover step or a
    /// landing.
    /// </summary>
    protected bool isCheckFall;
    /// <summary>
    /// Marks that a jump or hover has been used since the last landing, which blocks a second
    /// midair hover; only Land clears it.
    /// </summary>
    protected bool isAccelJump;
    /// <summary>
    /// While set, FixedUpdate holds the vertical velocity at levitateAccel. Levitation runs after
    /// JumpAccel, so this value wins when both flags are set.
    /// </summary>
    private bool isLevitate;
    public float hoverTime = 1.2f;
    public float jumpSpeed = 15.0f;
    public float jumpDuration = 1.4f;
    public float levitateAccel = 5.0f;

    // land
    public GameObject landingDust;

    protected bool justFlip;

    // special properties
    // communicate with platforms
    private bool isOnSpeedPlatform;

    private bool isAttack;
    public float reloadTime = 1.5f;
    public GameObject grenadePrefab;
    public GameObject internalDeprlGround;
    public float grenadeFireAngle = 45.0f;
    public float grenadeSpeed;
    public float grenadeExistTime;

    public float holdUpCameraOffset = 2.0f;
    public float holdDownCameraOffset = -2.0f;
    public float holdHorizontalCameraOffset = 3.0f;

    // audio
    [FMODUnity.EventRef]
    public string walkSFX;
    [FMODUnity.EventRef]
    public string idleLoopSFX;
    [FMODUnity.EventRef]
    public string hoverLoopSFX;
    [FMODUnity.EventRef]
    public string jumpSFX;
    [FMODUnity.EventRef]
    public string landSFX;
    [FMODUnity.EventRef]
    public string shootSFX;

    // for level transition purposes
    [System.NonSerialized]
    public bool isStopMovement;

    // for controlling some player behaviour and physics from inside a cutscenes
    [System.NonSerialized]
    public bool isMovementOverride;

    // cache
    protected Coroutine _hoverCoroutine;
    protected float _originalGravityScale;
    /// <summary>
    /// Local X that is reapplied every step while FreezePositionX is set. A value of 0.0f is read
    /// by StopControl as "not yet recorded".
    /// </summary>
    protected float _freezePosX;
    private Transform _transform;

    // FMOD audio loops
    private EventInstance _idleLoop;
    private EventInstance _hoverLoop;

    private void Awake()
    {
        _transform = transform;
    }

    private void Start()
    {
        if (rigidBody2D == null)
        {
            rigidBody2D = gameObject.GetComponent<Rigidbody2D>();
        }
        // Kept so that gravity can be restored after a diagonal platform sets it to zero.
        _originalGravityScale = rigidBody2D.gravityScale;

        if (anim == null)
        {
            anim = gameObject.GetComponent<Animator>();
        }

        if (heroFoot == null)
        {
            heroFoot = _transform.Find("Foot").gameObject;
        }

        if (groundCheck == null)
        {
            // Added to the foot object when none is assigned.
            groundCheck = heroFoot.AddComponent<GroundCheck>();
        }
        groundCheck.InitGroundChecks(rigidBody2D, false);
        groundCheck.SetDirectionAndGroundVector(direction, Vector2.down);

        // The hero starts frozen on X until StartControl is called.
        StopControl();
    }

    private void OnEnable()
    {
        MusicManager sManager = MusicManager.S;
        // OnDisable releases the idle loop and nulls it, so re-enabling creates and starts a new
        // one.
        if (_idleLoop == null)
        {
            _idleLoop = sManager.GetEventInstance(idleLoopSFX);
            sManager.SetEventPosition(_idleLoop, _transform.position);
            _idleLoop.start();
        }
    }

    private void OnDisable()
    {
        MusicManager sManager = MusicManager.S;
        // Release is skipped entirely when MusicManager.S is null.
        if (sManager != null)
        {
            if (_idleLoop != null)
            {
                sManager.ReleaseEventInstance(_idleLoop);
                _idleLoop = null;
            }
            if (_hoverLoop != null)
            {
                sManager.ReleaseEventInstance(_hoverLoop);
                _hoverLoop = null;
            }
        }
    }

    private void Update()
    {
        MusicManager sManager = MusicManager.S;
        // Keeps the 3D position of both loops on the hero every frame.
        if (_idleLoop != null)
        {
            sManager.SetEventPosition(_idleLoop, _transform.position);
        }
        if (_hoverLoop != null)
        {
            sManager.SetEventPosition(_hoverLoop, _transform.position);
        }
    }

    protected void FixedUpdate()
    {
        // Ground checks, animation and movement all pause while the override is set, for example
        // during a grounded attack.
        if (isMovementOverride)
        {
            return;
        }
        // ground checking
        bool grounded = groundCheck.UpdateGroundCheck();

        if (grounded)
        {
            // The local grounded is this step's result and the field holds last step's, so Land
            // fires only on the air-to-ground transition.
            if (!this.grounded)
            {
                this.grounded = true;
                Land();
            }
            CheckPlatform();
        }
        else
        {
            //it's in the air!
            this.grounded = false;
            // Leaving the ground detaches the hero from a moving platform and undoes the zero
            // gravity set on a diagonal platform.
            if (groundParent != null)
            {
                groundParent = null;
                _transform.parent = null;
            }
            rigidBody2D.gravityScale = _originalGravityScale;

            if (isOnSpeedPlatform)
            {
                ResetSpeedPlatformVar();
            }
        }
        anim.SetBool(kAnimBool_Ground, this.grounded);

        // Local, not world, position is pinned, so a frozen hero still moves with its parent.
        if ((rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
        {
            Vector3 newLocalPos = _transform.localPosition;
            newLocalPos.x = _freezePosX;
            _transform.localPosition = newLocalPos;
        }

        if (isStopMovement)
        {
            return;
        }

        // normal movement
        float vY = rigidBody2D.velocity.y;
        // The switch happens once until isCheckFall is cleared, and only from the Player layer, so
        // other foot layers stay as they are.
        if (!isCheckFall && vY <= 2.0f) // hero ignore platform
        {
            // when fall
            isCheckFall = true;
            if (heroFoot.layer == Layers.Player)
            {
                heroFoot.layer = Layers.IgnoreCollider;
            }
        }

        CheckMovement();

        // jump related (after fall is checked and halt is calculated) //////////
        if (isJumpAccel)
        {
            JumpAccel();
        }

        // A hover that starts while the jump is still held overrides the jumpSpeed set just above.
        if (isLevitate)
        {
            UpdateLevitate();
        }
    }

    /// <summary>
    /// Player Movement Control
    /// </summary>
    public virtual void CheckMovement()
    {
        //if facing right and is moving left or facing left and is moving right
        if (currentX * (int)direction < 0f)
            Flip();

        // On normal ground x is replaced: currentX 0.5 × runSpeed 10 gives 5. On a speed platform
        // input is added to the existing x, so 3 becomes 8.
        if (!isOnSpeedPlatform)
        {
            rigidBody2D.velocity = new Vector2(currentX * runSpeed, rigidBody2D.velocity.y);
        }
        else
        {
            rigidBody2D.velocity = new Vector2(rigidBody2D.velocity.x + currentX * runSpeed, rigidBody2D.velocity.y);
        }
        anim.SetFloat("Speed", Mathf.Abs(currentX));
    }

    // for level transition and such
    public void StopMovement()
    {
        // Ends any jump or hover and applies zero input once. Afterwards isStopMovement makes
        // FixedUpdate return before CheckMovement.
        isStopMovement = true;
        StopJumpAccel();
        currentX = 0;
        CheckMovement();
    }

    public void ResumeMovement()
    {
        isStopMovement = false;
        rigidBody2D.isKinematic = false;
    }

    protected void CheckPlatform()
    {
        Collider2D lastCollider = groundCheck.lastGroundCollider;
        // Tags are tested in order and only the first match applies. A DiagonalPlatform with input
        // held falls through to the last branch, which restores gravity.
        if (grounded && lastCollider != null)
        {
            if (lastCollider.CompareTag("MovingPlatform"))
            {
                groundParent = lastCollider.transform;
                _transform.parent = groundParent;
            }
            else if (lastCollider.CompareTag("SpeedPlatform"))
            {
                isOnSpeedPlatform = true;
            }
            else if (lastCollider.CompareTag("DiagonalPlatform") && currentX == 0)
            {
                // set gravity to zero so hero can stand on diagonal platform
                rigidBody2D.velocity = Vector2.zero;
                rigidBody2D.gravityScale = 0.0f;
            }
            else
            {
                // touch something else
                if (groundParent != null)
                {
                    groundParent = null;
                    _transform.parent = null;
                }
                isOnSpeedPlatform = false;
                rigidBody2D.gravityScale = _originalGravityScale;
            }
        }
    }

    public virtual void OnJumpInputDown()
    {
        // Runs before the grounded check, so the speed-platform flag is also cleared for a midair
        // hover.
        ResetSpeedPlatformVar();

        if (grounded)
        {
            // Down+Jump fall down through platform
            if (isHoldingDown)
            {
                Collider2D lastCollider = groundCheck.lastGroundCollider;
                if (lastCollider != null && lastCollider.gameObject.layer == Layers.Platform)
                {
                    heroFoot.layer = Layers.Player;
                }
                return;
            }
            
            StartJumpAccel();
            
            isCheckFall = false;
            anim.SetBool(kAnimBool_Ground, false);

            if (heroFoot.layer == Layers.IgnoreCollider)
            {
                heroFoot.layer = Layers.Player;
            }

            Vector2 heroVelocity = rigidBody2D.velocity;
            heroVelocity.y = jumpSpeed;
            rigidBody2D.velocity = heroVelocity;
            isAccelJump = true;
            // With jumpDuration 1.4 and hoverTime 1.2, holding the jump gives up to 1.4 s at
            // jumpSpeed, then 1.2 s at levitateAccel. Releasing the button stops both through
            // StopJumpAccel.
            _hoverCoroutine = StartCoroutine(HoverCoroutine(this.jumpDuration)); // hero can hover after jump a while
        }
        else if (!grounded && !isAccelJump) // start levitate
        {
            isAccelJump = true;
            _hoverCoroutine = StartCoroutine(HoverCoroutine());
        }
    }

    public void OnJumpInputUp()
    {
        StopJumpAccel();
    }

    private void StartJumpAccel()
    {
        isJumpAccel = true;

        MusicManager sManager = MusicManager.S;
        sManager.PlayShot(jumpSFX, _transform.position);
        if (_hoverLoop == null)
        {
            _hoverLoop = sManager.GetEventInstance(hoverLoopSFX);
        }
        sManager.SetEventPosition(_hoverLoop, _transform.position);
        _hoverLoop.start();
    }

    protected IEnumerator HoverCoroutine(float delay = 0.0f)
    {
        // jump delay
        if (delay > 0.0f)
        {
            yield return new WaitForSeconds(delay);
        }

        isLevitate = true;

        yield return new WaitForSeconds(this.hoverTime);

        // Stops this coroutine through its own stored handle, which also clears isLevitate.
        StopJumpAccel();
    }

    public virtual void JumpAccel()
    {
        isCheckFall = false;
        Vector2 vel = rigidBody2D.velocity;
        anim.SetBool(kAnimBool_Ground, false);

        vel.y = jumpSpeed;

        if (heroFoot.layer == Layers.IgnoreCollider)
        {
            heroFoot.layer = Layers.Player;
        }

        rigidBody2D.velocity = vel;
    }

    protected void UpdateLevitate()
    {
        isCheckFall = false;
        anim.SetBool(kAnimBool_Ground, false);
        if (heroFoot.layer == Layers.IgnoreCollider)
        {
            heroFoot.layer = Layers.Player;
        }

        Vector2 vel = rigidBody2D.velocity;
        vel.y = levitateAccel;

        rigidBody2D.velocity = vel;
    }

    protected void StopJumpAccel()
    {
        // isLevitate is cleared only when a coroutine handle exists.
        if (_hoverCoroutine != null)
        {
            StopCoroutine(_hoverCoroutine);
            _hoverCoroutine = null;
            isLevitate = false;
        }
        if (_hoverLoop != null)
        {
            // Fades out rather than cutting off; the instance is kept for StartJumpAccel to
            // restart.
            _hoverLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        isJumpAccel = false;
    }

    private void Land()
    {
        // Re-enables the midair hover for the next airtime.
        isAccelJump = false;

        MusicManager.S.PlayShot(landSFX, _transform.position);

        ResetSpeedPlatformVar();

        if (isLevitate)
        {
            StopJumpAccel();
        }

        isCheckFall = false;
        LandDust();
    }

    private void LandDust()
    {
        Vector3 pos = _transform.position;
        // Dust spawns 0.65 units below the transform position.
        pos.y -= 0.65f;
        PoolManager.S.TryPlayPooledEffect(landingDust, pos);
    }

    protected virtual void ResetSpeedPlatformVar()
    {
        isOnSpeedPlatform = false;
    }

    public void UpdateInputAxis(Vector2 axis, Hero currentHero)
    {
        currentX = axis.x;

        InputManager im = InputManager.S;
        // With a threshold of 0.5, y = -0.7 counts as holding down and y = 0.3 as neither.
        isHoldingDown = axis.y <= -im.heroInputThresholdY;
        isHoldingUp = axis.y >= im.heroInputThresholdY;

        // camera control input
        if (currentHero != null)
        {
            CameraMain camera = currentHero.focusCamera;
            if (camera != null && camera.isActiveAndEnabled && GameManager.S.currentGameStatus == GameStatuses.IN_GAME)
            {
                // horizontal
                bool isHoldingHorizontal = Mathf.Abs(axis.x) > im.heroInputThresholdX;
                // With threshold 0.5, x = -0.8 gives an offset of -holdHorizontalCameraOffset,
                // which is -3 by default.
                camera.SetTemporaryOffsetX(isHoldingHorizontal ? Mathf.Sign(axis.x) * holdHorizontalCameraOffset : 0.0f);
                // vertical
                camera.SetTemporaryOffsetY(isHoldingUp ? holdUpCameraOffset : isHoldingDown ? holdDownCameraOffset : 0.0f);
            }
        }
    }

    public virtual void Flip()
    {
        direction = DirectionUtil.Flip(direction);
        Vector3 theScale = _transform.localScale;
        // Negating scale.x mirrors the whole transform hierarchy under the hero.
        theScale.x *= -1;
        _transform.localScale = theScale;
    }

    /////// attack

    public void Attack()
    {
        // isAttack blocks re-entry until FinishAttack runs reloadTime seconds later.
        if (isAttack)
        {
            return;
        }
        isAttack = true;

        if (this.grounded)
        {
            // On the ground the override stops FixedUpdate, so the zero input is applied here
            // first. A midair attack keeps full control.
            isMovementOverride = true;
            //set velocity to 0 so master won't be affected by momentum while he is attaking
            currentX = 0;
            CheckMovement();
        }

        anim.SetTrigger("Fire");
        // Invoke looks the method up by name, so renaming FinishAttack would break the reset
        // without any compile error.
        Invoke("FinishAttack", reloadTime);
    }
    //animator invoke fire method
    public void Fire()
    {
        // Creates a new grenade at fireAnchor for each call; it destroys itself after
        // grenadeExistTime.
        GameObject grenadeGo = Instantiate(grenadePrefab, fireAnchor.position, Quaternion.identity) as GameObject;
        Projectile grenadeSrc = grenadeGo.GetComponent<Projectile>();
        grenadeSrc.SetBullet(direction, grenadeFireAngle, grenadeSpeed);
        grenadeGo.GetComponent<DestructibleWeapon>().WaitAndDestroy(grenadeExistTime);
        MusicManager.S.PlayShot(shootSFX, _transform.position);
    }

    private void FinishAttack()
    {
        isMovementOverride = false;
        isAttack = false;
    }

    public void StartControl()
    {
        // Clears only the X freeze bit and leaves the other constraints as they are.
        rigidBody2D.constraints &= ~RigidbodyConstraints2D.FreezePositionX;
        
        // for collider
        internalDeprlGround.SetActive(false);
    }

    public void StopControl()
    {
        // The first call always records. Later calls are ignored during level loading, so the
        // recorded X survives the transition. A real local x of 0 also counts as first time.
        bool isFirstTime = (_freezePosX == 0.0f);
        if (!isFirstTime && GameManager.S.IsLoadingLevel())
        {
            return;
        }

        // use this to rectify position after level transition
        _freezePosX = _transform.localPosition.x;

        rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionX;

        // for collider
        internalDeprlGround.SetActive(true);
        // Clears only the jump hold; a running hover coroutine is left alone.
        isJumpAccel = false;
    }

    public void SetPosition(Vector3 newPosition)
    {
        _transform.position = newPosition;

        // fix pos after level change
        if ((rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
        {
            // Re-records X from the new position so FixedUpdate does not snap the hero back.
            // During level loading StopControl returns early and the old X is kept.
            StopControl();
        }
    }

    public void FootstepEvent()
    {
        // Called from an animation event to play a footstep at the hero.
        MusicManager.S.PlayShot(walkSFX, _transform.position);
    }
}
