/*
 * Drives a ground enemy that moves only by hopping. Its ordinary walking stays halted. While idle
 * and grounded for hoppingTime, it launches a jump that holds a fixed velocity for
 * hopForceDuration. It then keeps its horizontal speed until it lands and returns to idle. The hop
 * phase is tracked either by SetState calls or, when setJumpLandTriggers is set, by firing
 * Animator triggers and reading the current animator state each frame. Knockbacks and walls zero
 * or reverse the stored jump velocity, and the foot passes through platforms while rising.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;

public class EnemyHopping : EnemyGround
{
    // animation
    protected const string kAnimParam_Ground = "Ground";
    protected const string kAnimTrigger_Jump = "Jump";
    protected const string kAnimTrigger_Land = "Land";

    // tools
    public GameObject landingDust;

    [Tooltip("Delay between each hop")]
    public float hoppingTime = 1.5f;
    [Tooltip("Use constant velocity for initial duration while hopping")]
    public float hopForceDuration = 0.5f;

    public float speedJump = 16.0f;
    public bool setAnimGround = true;
    public bool setJumpLandTriggers = false;


    /// <summary>
    /// These names must match the animator state short names, because GetCurrentAnimatorStateID
    /// hashes each ToString().
    /// </summary>
    protected enum AnimatorStateID { Unknown = -1, Idle = 0, HopStart, HopBlendTree, HopLand, END }
    protected AnimatorStateID _currAnimState = AnimatorStateID.Unknown;
    protected float _timeInState = -1f;
    protected float _currJumpForceDuration = -1.0f;

    protected bool isCheckingFall = false;
    protected Vector2 _jumpVelocity;
    /// <summary>
    /// Set by walls and knockbacks to end the held-velocity phase early.
    /// </summary>
    protected bool _hitWhileJumping = false;
    protected Dictionary<int, AnimatorStateID> _animatorStateHashToIDMap;
    protected bool _isHopping = false;
    protected bool _isJumping = false;

    // sound
    [FMODUnity.EventRef]
    public string sfx_jump = "event:/enemy/onisci_marsh/cicada_jump";

    // functions
    protected override void Start()
    {
        base.Start();

        // Stop movement before hopping:
        StopMovement();
        // Movement is halted so hopping alone sets velocity, and the idle timer starts at zero.
        SetHopping(true);
    }

    protected override void Update()
    {
        base.Update();

        if (setAnimGround)
        {
            anim.SetBool(kAnimParam_Ground, grounded);
        }

        if (isCheckingFall)
        {
            // Foot collision returns once the upward speed drops below 2, so the enemy can land on
            // platforms it rose through.
            if (rigidBody2D.velocity.y < 2f)
            {
                SetPenetrate(false);
                isCheckingFall = false;
            }
        }

        if (_isHopping)
        {
            UpdateHoppingState();
        }
    }

    protected override void CheckHitObject(Collision2D collision)
    {
        base.CheckHitObject(collision);

        // If Habu hits a wall while jumping, stop the movement.
        if (_isJumping && Layers.IsMatch(collision.gameObject.layer, unattackableLayer))
        {
            _hitWhileJumping = true;
        }
    }

    protected override void HitUnAttackableObject()
    {
        base.HitUnAttackableObject();
        if(_isJumping)
        {
            // 左撞牆右跳，會穿進去
            if (_jumpVelocity.x * (int)direction < 0)
            {
                _jumpVelocity.x *= -1;
            }
        }
    }

    public override void OffensiveKnockBack()
    {
        base.OffensiveKnockBack();

        if (_isJumping)
        {
            // Knockback cancels the horizontal part of a hop in progress.
            _jumpVelocity.x = 0;
            _hitWhileJumping = true;
        }
    }

    public override void DefensiveKnockBack(Vector2 force, Directions toward)
    {
        StopMovement();
        // A stunned enemy stops hopping; otherwise hopping restarts from idle. The knockback also
        // adds attackKnockBackForce.
        SetHopping(!isStunned);
        if (_isJumping)
        {
            _jumpVelocity.x = 0;
            _hitWhileJumping = true;
        }
        base.DefensiveKnockBack(force + attackKnockBackForce, toward);
    }

    public override void GetStun( float stunTime )
    {
        base.GetStun(stunTime);
        SetHopping(false);
    }

    public override void ResumeMovement()
    {
        base.ResumeMovement();
        // Any resume, including EnemyGround's rest and move cycle, restarts hopping with a fresh
        // idle timer.
        SetHopping(true);
    }

    protected void SetHopping(bool isHopping)
    {
        _isHopping = isHopping;
        _timeInState = 0;

        // Without animator triggers the state is forced to Idle at once. With triggers,
        // UpdateHoppingState takes the state from the animator.
        if (!setJumpLandTriggers)
        {
            SetState(AnimatorStateID.Idle);
        }
    }

    protected void UpdateHoppingState()
    {
        // Sync animation state:
        if (setJumpLandTriggers)
        {
            AnimatorStateID newState = GetCurrentAnimatorStateID();
            if (_currAnimState != newState)
            {
                SetState(newState);
            }
        }

        _timeInState += Time.deltaTime;
        if(_currAnimState == AnimatorStateID.Idle)
        {
            // Example: with hoppingTime 1.5, the first grounded frame after 1.5 seconds in Idle
            // starts a hop at speedJump up and originSpeed along the facing.
            if (grounded && _timeInState > hoppingTime)
            {
                Jump(speedJump, originSpeed, hopForceDuration);
            }
        }
        else if(_currAnimState == AnimatorStateID.HopBlendTree)
        {
            if (_timeInState < _currJumpForceDuration && !_hitWhileJumping)
            {
                // During the first forceDuration seconds, the full jump velocity is reapplied
                // every frame unless a hit occurred.
                rigidBody2D.velocity = _jumpVelocity;
            }
            else if (!grounded)
            {
                // Once airborne after that phase, only the horizontal speed is held and gravity
                // shapes the fall.
                if (_jumpVelocity.x != 0)
                {
                    Vector2 newVelocity = rigidBody2D.velocity;
                    newVelocity.x = _jumpVelocity.x;
                    rigidBody2D.velocity = newVelocity;
                }
            }
            else
            {
                // LandEvent
                if (setJumpLandTriggers)
                {
                    anim.SetTrigger(kAnimTrigger_Land);
                }
                else
                {
                    SetState(AnimatorStateID.Idle);
                }
                // Landing ends the movement override so normal ground movement logic applies
                // again.
                isMovementOverride = false;
            } 
        }
    }

    protected void SetState(AnimatorStateID newState)
    {
        _currAnimState = newState;
        _timeInState = 0;

        // Update state flags:
        _isJumping = newState != AnimatorStateID.Idle;

        if (_currAnimState == AnimatorStateID.HopBlendTree)
        {
            rigidBody2D.isKinematic = false;
            isMovementOverride = true;
            // Entering the hop state makes the body dynamic, takes over movement and plays the
            // jump sound.
            musicManager.PlayShot(sfx_jump, transform.position);
        }
    }

    protected AnimatorStateID GetCurrentAnimatorStateID()
    {
        // The hash map is built once, from the enum values below END.
        if (_animatorStateHashToIDMap == null)
        {
            _animatorStateHashToIDMap = new Dictionary<int, AnimatorStateID>();
            for (int i = 0; i < (int)AnimatorStateID.END; i++)
            {
                AnimatorStateID stateID = (AnimatorStateID)i;
                int hash = Animator.StringToHash(stateID.ToString());
                _animatorStateHashToIDMap.Add(hash, stateID);
            }
        }

        int stateCode = anim.GetCurrentAnimatorStateInfo(0).shortNameHash;
        if (_animatorStateHashToIDMap.ContainsKey(stateCode))
        {
            return _animatorStateHashToIDMap[stateCode];
        }
        return AnimatorStateID.Unknown ;
    }

    /// <summary>
    /// Does nothing unless the enemy is grounded and not already jumping.
    /// </summary>
    protected void Jump(float jumpSpeed, float horizontalSpeed, float forceDuration)
    {
        if (!grounded)
        {
            return;
        }
        if (_isJumping)
        {
            return;
        }
        _isJumping = true;
        _hitWhileJumping = false;

        _jumpVelocity.x = horizontalSpeed * (int)direction;
        _jumpVelocity.y = jumpSpeed; 

        // The foot passes through while rising. Update restores it when the upward speed falls
        // below 2.
        SetPenetrate(true);
        isCheckingFall = true;

        _currJumpForceDuration = forceDuration;
        // The velocity is applied at once, so the fall check sees the enemy rise; the timed loop
        // then holds it for the force duration.
        rigidBody2D.velocity = _jumpVelocity;

        if (setJumpLandTriggers)
        {
            anim.SetTrigger(kAnimTrigger_Jump);
            // Clearing Land keeps a leftover trigger from ending the new hop at once.
            anim.ResetTrigger(kAnimTrigger_Land);
        }
        else
        {
            SetState(AnimatorStateID.HopBlendTree);
        }
    }

    public virtual void RiseEvent()
    {

    }

    public override void Land()
    {
        if (landingDust != null)
        {
            // Dust plays at the back foot's collider centre.
            Vector3 landingDustPosition = groundCheck.GetBackFootInfo().collider.bounds.center;
            PoolManager.S.TryPlayPooledEffect(landingDust, landingDustPosition);
        }

        StopMovement();
        rigidBody2D.velocity = Vector2.zero;
        // The enemy halts and stops dead on landing. It is pinned only when on a diagonal
        // platform.
        rigidBody2D.isKinematic = isOnDiagonalPlatform && grounded;
    }

}
