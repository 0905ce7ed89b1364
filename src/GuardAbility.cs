/*
 * Lets the Bart hero block. Pressing the sub-ability input stops ground movement, pushes the hero
 * forward and enters the block when the hero's state allows it. Releasing the input, or a faint,
 * reset, switch, stamina exhaustion or spider web, ends the block. SetBlock is the single switch
 * that toggles the block collider, animation, stamina recharge settings and follower
 * invincibility. TryBlockDamage decides per hit whether the block absorbs it. CanResumeMovement
 * keeps a grounded, blocking hero in place.
 */
using UnityEngine;

public class GuardAbility : BaseHeroAbility {
    public float blockStaminaCost = 0.25f;

    public bool useStaminaRechargeTimeOverride = true;
    public float staminaRechargeTimeOverride = 1;

    public Vector2 blockForce = new Vector2(4, 4);
    public Vector2 pushBackForce = new Vector2(-3, 1);

    public bool isStunEnabled = true;
    public float stunEnabledDuration = 0.25f;

    [FMODUnity.EventRef]
    public string sfxBlock = "event:/char/bart/block";
    [FMODUnity.EventRef]
    public string sfxDeflect = "event:/char/bart/deflect";

    public bool useControllerRumble = true;
    public float rumbleStrength = 1;
    public float rumbleDuration = 0.5f;

    bool isBlocking;

    // Cached
    HeroBart bart;

    public override bool IsActivated {
        get { return isBlocking; }
    }

    public override void Activate(Hero hero) {
        // A hero that is not HeroBart logs an error and returns before base.Activate, so no hero
        // is bound and no events are hooked.
        bart = hero as HeroBart;
        if (bart == null) {
            Debug.LogError("Only Bart can use GuardAbility");
            return;
        }

        base.Activate(bart);

        // The collider components are enabled here; SetBlock and the stun coroutine toggle their
        // GameObjects instead.
        bart.blockCollider.enabled = true;
        bart.blockStunCollider.enabled = isStunEnabled;

        _hero.subAbilityInputDownEvent += OnSubAbilityInputDown;
        _hero.subAbilityInputUpEvent += OnSubAbilityInputUp;
        _hero.faintEvent += TryUnblock;
        _hero.toggleResetEvent += TryUnblock;
        _hero.switchEvent += TryUnblock;
        _hero.outOfStaminaEvent += TryUnblock;
        _hero.enterSpiderWebEvent += TryUnblock;
        _hero.checkJumpEvent += CheckJump;
        _hero.landEvent += Land;
    }

    public override void Deactivate() {
        bart.blockCollider.gameObject.SetActive(false);
        bart.blockStunCollider.gameObject.SetActive(false);

        _hero.subAbilityInputDownEvent -= OnSubAbilityInputDown;
        _hero.subAbilityInputUpEvent -= OnSubAbilityInputUp;
        _hero.faintEvent -= TryUnblock;
        _hero.toggleResetEvent -= TryUnblock;
        _hero.switchEvent -= TryUnblock;
        _hero.outOfStaminaEvent -= TryUnblock;
        _hero.enterSpiderWebEvent -= TryUnblock;
        _hero.checkJumpEvent -= CheckJump;
        _hero.landEvent -= Land;

        base.Deactivate();
    }

    #region InputDown

    void OnSubAbilityInputDown() {
        // Cancel all hero actions except dash
        if (_hero.isAttack) _hero.CancelAttack();
        if (_hero.isAim) _hero.FinishAim();
        if (_hero.grounded) {
            _hero.SetVelocityX(0);
            _hero.StopMovement(false, false, true);
        }

        // Apply block force
        var modifiedBlockForce = blockForce;
        // Example: the default blockForce (4, 4) times facing multiplier d becomes (4·d, 4). The
        // force is applied even when no block follows.
        modifiedBlockForce.x *= (int)_hero.direction;
        _hero.AddVelForce(modifiedBlockForce);

        // Block if resumed moving or cancelled an active attack
        if (_hero.heroStatus == PlayerStatus.MOVING) {
            SetBlock(true);
        } else if (_hero.heroStatus == PlayerStatus.ACTION) {
            var stamina = _hero.stamina;
            if (!stamina.charging && !stamina.chargeComplete) {
                _hero.FinishAttack();
                SetBlock(true);
            }
        }
    }

    #endregion

    #region InputUp

    void OnSubAbilityInputUp() {
        TryUnblock();
    }

    #endregion

    void TryUnblock() {
        if (isBlocking) SetBlock(false);
    }

    public void PlayBlockEffect() {
        // The default (-3, 1) times facing multiplier d becomes (-3·d, 1), which pushes opposite
        // the block force. The particle spawns one unit along the facing.
        var modifiedPushBackForce = pushBackForce;
        modifiedPushBackForce.x *= (int)hero.direction;
        hero.AddVelForce(modifiedPushBackForce);

        if (bart.hitParticle != null) {
            var dir = (int)_hero.direction * Vector3.right;
            PoolManager.S.TryPlayPooledEffect(bart.hitParticle, _hero.transform.position + dir);
        }

        MusicManager.S.PlayShot(sfxDeflect, _hero.transform.position);
    }

    public void SetBlock(bool setting) {
        // Repeated calls with the same setting do nothing, so the stun coroutine and the sound
        // fire once per block.
        if (isBlocking == setting) return;

        if (setting) {
            // Start Block
            if (useStaminaRechargeTimeOverride) {
                _hero.stamina.SetStaminaRechargeTime(staminaRechargeTimeOverride);
            } else {
                // Deduct stamina for block state
                if (!_hero.stamina.CheckStamina(blockStaminaCost)) {
                    Debug.LogWarning(name + " can't block: not enough stamina");
                    return;
                }

                _hero.stamina.SetStaminaRechargeTime(0);
                _hero.stamina.ShowStaminaBar();
            }

            isBlocking = true;

            // The stun collider is live only for the first stunEnabledDuration seconds of a block.
            if (isStunEnabled && stunEnabledDuration > 0) {
                _hero.StartCoroutine(BlockStunCoroutine());
            }

            bart.blockCollider.gameObject.SetActive(true);
            _hero.anim.SetTrigger("Action");
            _hero.anim.SetBool("Block", true);
            // A hero following others is moved to the Player layer and made invincible while
            // blocking. Ending the block sets the layer to PlayerIgnore and turns invincibility
            // off.
            if (_hero.IsFollowingOthers()) {
                _hero.gameObject.layer = Layers.Player;
                _hero.destructibleHero.SetIsInvincible(true);
            }
            if (_hero.dashImage != null) {
                _hero.dashImage.StartGenerateSpriteRender();
            }
            MusicManager.S.PlayShot(sfxBlock, _hero.transform.position);
        } else {
            // End Block
            isBlocking = false;
            bart.blockCollider.gameObject.SetActive(false);
            _hero.anim.SetBool("Block", false);
            _hero.ResumeMovement();

            // Reset stamina settings
            _hero.stamina.ResetStaminaRechargeTime();

            if (_hero.IsFollowingOthers()) {
                _hero.gameObject.layer = Layers.PlayerIgnore;
                _hero.destructibleHero.SetIsInvincible(false);
            }

            if (_hero.dashImage != null) {
                _hero.dashImage.StopGenerateSpriteRender();
            }
        }
    }

    System.Collections.IEnumerator BlockStunCoroutine() {
        bart.blockStunCollider.gameObject.SetActive(true);
        yield return new WaitForSeconds(stunEnabledDuration);
        bart.blockStunCollider.gameObject.SetActive(false);
    }

    public bool TryBlockDamage(ImpactSet impactSet) {
        // A hit is blocked only if it is blockable and force.x times the facing multiplier is
        // negative. Example: with multiplier 1, force.x -5 gives -5 and is blocked, while force.x
        // 5 or 0 is not blocked and ends the block.
        if (impactSet.canbeBlocked && impactSet.force.x * (int)_hero.direction < 0f) {
            _hero.anim.SetTrigger("GetHit");
            PlayBlockEffect();
            if (useControllerRumble && _hero.IsControlledByPlayer())
                InputManager.S.StartControllerRumble(_hero.playerIndex, rumbleStrength, rumbleDuration);
            _hero.destructibleHero.SetTemporaryInvincibility(false);
            // Each blocked hit costs blockStaminaCost, and the block drops once the hero is tired
            // or could not pay for another hit.
            _hero.stamina.SpendStamina(blockStaminaCost);
            if (_hero.stamina.tired || !_hero.stamina.CheckStamina(blockStaminaCost)) {
                SetBlock(false);
            }
            // True tells the caller the hit was absorbed.
            return true;
        } else {
            SetBlock(false);
            return false;
        }
    }

    void CheckJump() {
        // Jumping while blocking lets the hero move in the air, and Land stops ground movement
        // again while the block is still held.
        if (isBlocking && !_hero.grounded) {
            _hero.ResumeMovement();
        }
    }

    void Land() {
        if (isBlocking) {
            _hero.SetVelocityX(0);
            _hero.StopMovement(false, false, true);
        }
    }

    public override bool CanResumeMovement() {
        // False only while blocking on the ground.
        return !isBlocking || !_hero.grounded;
    }
}
