/*
 * Drives this hero's ranged weapon through aiming, firing and reloading, using animator parameters
 * as the link to its animations. Input messages are drained in HandleUpdateMessage: attack-down
 * checks stamina, triggers the weapon and calls Aim, and attack-up calls FireWeapon while aimed.
 * ExecuteAction marks the attack and starts FireThenFinishAttack, which waits out the shot and
 * then calls FinishAttack. FinishAttack can start an automatic reload when stamina cannot pay for
 * the next shot. While _isReloading is set, stamina recharge time is held at zero and several
 * actions are blocked; finishing a reload refills stamina.
 */
using UnityEngine;
using System.Collections;

public class HeroClu : Hero
{
    /// <summary>
    /// These strings are animator parameter names, so they must match the parameters defined in
    /// this hero's animator controller.
    /// </summary>
    public const string kAnimParam_Fire = "Fire";
    public const string kAnimParam_Reload = "Reload";
    public const string kAnimParam_Dash = "Dash";
    public const string kAnimParam_IsWeaponDrawn = "IsWeaponDrawn";

    public GameObject weaponSpriteRoot;
    
    [Tooltip("When Reload or dash completes, transition to Aim state instead of Idle")]
    public bool keepWeaponDrawnAfterReload = true;
    [Tooltip("Reload on AttackFinish if not enough stamina for next attack")]
    public bool autoReloadOnAttackFinish = true;
    
    /// <summary>
    /// Found by the child name "RightSprite" in Awake; if that child or its SpriteRenderer is
    /// missing, Awake fails with a null reference.
    /// </summary>
    private SpriteRenderer cluRightSprite;
    
    /// <summary>
    /// Set by TryReload and cleared only by TryFinishReload; while true, attack, push, ledge grab,
    /// item menu, axis input and jumping during an action are refused.
    /// </summary>
    protected bool _isReloading;

    protected override void Awake()
    {
        base.Awake();
        cluRightSprite = transform.Find("RightSprite").GetComponent<SpriteRenderer>();
    }

    protected override void Start()
    {
        base.Start();

        // Assigned after base.Start runs, so this offset is the one left in place even if the base
        // class also sets the anchor.
        weaponAnchor.localPosition = new Vector3(0.4f, 0.45f, 0f);
    }

    public override void SetHeroSpriteOrder(int newOrder)
    {
        base.SetHeroSpriteOrder(newOrder);
        // Keeps the right sprite two sorting steps behind the rest of the hero; for example,
        // newOrder 10 gives it order 8.
        cluRightSprite.sortingOrder = newOrder - 2;
    }

    /// <summary>
    /// A second call while already in ACTION returns at once, so the draw effects play only once
    /// per aim. A reload in progress is completed first, which refills stamina.
    /// </summary>
    public override void Aim()
    {
        if (heroStatus == PlayerStatus.ACTION)
            return;

        SetState(PlayerStatus.ACTION);

        if (_isReloading)
            FinishReload();
        
        // The draw flag, the PrepAttack trigger, the weapon sprites and the unholster sound are
        // applied only on the change from lowered to aimed.
        if (!isAim)
        {
            isAim = true;
            anim.SetBool(kAnimParam_IsWeaponDrawn, isAim);
            anim.SetTrigger(kAnimTrigger_PrepAttack);
            if (weaponSpriteRoot != null)
                weaponSpriteRoot.SetActive(true);

            // Play unholster sound
            if (!string.IsNullOrEmpty(heroAudio.sfx_unholsterWeapon))
            {
                MusicManager.S.PlayShot(heroAudio.sfx_unholsterWeapon, _transform.position);
            }
        }

        // When movement is not stopped while aiming, only the Speed parameter is zeroed so the
        // hero animates as standing; otherwise a grounded hero is actually stopped.
        if (!stopMovementWhileAiming)
            anim.SetFloat(kAnimParam_Speed, 0f);
        else if (grounded)
            StopMovement();
    }

    /// <summary>
    /// Does nothing unless aimed. It ends weapon fire and the attack before lowering; FinishAttack
    /// itself refuses while the fire coroutine runs. Charge is kept while the fire button is still
    /// held.
    /// </summary>
    public override void FinishAim()
    {
        if (!isAim)
            return;

        currentWeapon.FinishFire();
        FinishAttack();

        isAim = false;
        anim.SetBool(kAnimParam_IsWeaponDrawn, isAim);
        if (!isHoldingFire)
            ResetCharge();
    }

    /// <summary>
    /// Ignored while a reload is already running, during instant death or while hanging on a ledge.
    /// </summary>
    public void TryReload()
    {
        if (_isReloading)
            return;
        if (isInstantDeath)
            return;
        if (isGrabbingLedge)
            return;
        
        // The fire particle is detached while keeping its world position, so it stays where it is
        // instead of following the weapon through the reload.
        GameObject fireParticle = currentWeapon.fireParticle;
        if (fireParticle != null)
            fireParticle.transform.SetParent(null, true);

        _isReloading = true;
        // Clears any pending Fire trigger so a queued shot cannot play after the reload animation.
        anim.ResetTrigger(kAnimParam_Fire);
        anim.SetTrigger(kAnimParam_Reload);
        // The drawn flag follows keepWeaponDrawnAfterReload; per its tooltip, this decides whether
        // the animator returns to Aim or to Idle afterward.
        anim.SetBool(kAnimParam_IsWeaponDrawn, keepWeaponDrawnAfterReload);

        // Play reload sound
        if (!string.IsNullOrEmpty(heroAudio.sfx_reloadWeapon))
        {
            MusicManager.S.PlayShot(heroAudio.sfx_reloadWeapon, _transform.position);
        }
        
        if (stopMovementWhileAiming)
            StopMovement();
        // Recharge time is set to zero for the length of the reload; TryFinishReload restores it.
        stamina.SetStaminaRechargeTime(0);
    }

    /// <summary>
    /// Resumes movement only when a reload was actually in progress and has just ended.
    /// </summary>
    public void FinishReload()
    {
        if (TryFinishReload())
            TryResumeMovement();
    }
    
    /// <summary>
    /// Returns false and changes nothing when no reload is running. Otherwise it restores the
    /// recharge time and adds maxStamina, a full refill. Faint and StopAllActions call this version
    /// so that movement is not resumed.
    /// </summary>
    protected bool TryFinishReload()
    {
        if (!_isReloading)
            return false;

        _isReloading = false;
        stamina.ResetStaminaRechargeTime();
        stamina.IncreaseStamina(stamina.maxStamina);

        return true;
    }

    /// <summary>
    /// Ignored while an attack is already running or while on a ledge. Setting isAttack first makes
    /// later attack inputs back off until FinishAttack clears it.
    /// </summary>
    public override void ExecuteAction()
    {
        if (isAttack || isGrabbingLedge)
            return;

        isAttack = true;
        
        if (_isReloading)
            FinishReload();
        
        // The handle being set means a fire sequence is still in progress; the new coroutine then
        // replaces the stored handle.
        if (_fireThenFinishAttack != null)
            Debug.LogError(name + " _fireThenFinishAttack is already running");
        _fireThenFinishAttack = StartCoroutine(FireThenFinishAttack());

        // Feedback applies only to a player-controlled hero, and only on a sweet-spot charge
        // unless shake is allowed on every shot. Kickback is preferred over shake; if there is no
        // active focus camera, controller rumble is used instead.
        if (IsControlledByPlayer())
        {
            if(stamina.sweetSpot ||
                !cameraManager.cameraShakeOnFullChargeOnly)
            {
                if (_focusCamera != null && _focusCamera.isActiveAndEnabled)
                {
                    if (cameraManager.isKickbackEnabled)
                        _focusCamera.Kickback(direction, cameraManager.kickbackMin, cameraManager.kickbackMax);
                    else if (cameraManager.isWeaponShakeEnabled)
                        _focusCamera.DoShake(currentWeapon.cameraShakeParams, _playerIndex);
                }
                else
                    InputManager.S.StartControllerRumble(_playerIndex, currentWeapon.controllerRumbleStrength, currentWeapon.cameraShakeParams.duration);
            }
        }

        // Charge is cleared after every shot, and dust is raised only on the ground.
        ResetCharge();
        if (grounded)
            TurnDust();
    }

    /// <summary>
    /// Has two timing modes. With fireRateOverridesAnimation it simply waits normalFireRate
    /// seconds. Otherwise it waits until layer 0 leaves its pre-fire state, meaning the fire state
    /// has been entered, and then waits until that state is left too. This relies on the Fire
    /// trigger actually moving layer 0 to another state; until that happens, the first loop keeps
    /// yielding.
    /// </summary>
    protected IEnumerator FireThenFinishAttack()
    {
        anim.ResetTrigger(kAnimTrigger_PrepAttack);

        int preFireStateHash = anim.GetCurrentAnimatorStateInfo(0).fullPathHash;
        anim.SetTrigger(kAnimParam_Fire);

        if (fireRateOverridesAnimation)
        {
            yield return new WaitForSeconds(currentWeapon.normalFireRate);
        }
        else
        {
            // Wait one frame for anim controller to transition to new state, if any
            yield return null;
            while (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == preFireStateHash)
            {
                yield return null;
            }

            var fireState = anim.GetCurrentAnimatorStateInfo(0);
            int fireStateHash = fireState.fullPathHash;

            while (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == fireStateHash)
            {
                yield return null;
            }
        }

        // A laser weapon keeps the attack open until its beam stops firing, even after the
        // animation has ended.
        OnFireAnimationFinished();
        
        var laserWeapon = currentWeapon as HeroWeaponCluLaser;
        if (laserWeapon != null)
        {
            while (laserWeapon.isLaserFiring)
                yield return null;
        }

        GameObject fireParticle = currentWeapon.fireParticle;
        if (fireParticle != null)
            fireParticle.transform.SetParent(null, true);

        // The handle is cleared before FinishAttack is called, because FinishAttack refuses to run
        // while the handle is set.
        _fireThenFinishAttack = null;

        FinishAttack();
    }
    
    /// <summary>
    /// Stopped movement is resumed even when no attack is active. The auto-reload fires when
    /// current stamina is below the shot cost; for example, a cost of 3 with 2 stamina left starts
    /// a reload.
    /// </summary>
    public override void FinishAttack()
    {
        if (isHeroMovementStop)
            TryResumeMovement();

        if (!isAttack)
            return;

        if (_fireThenFinishAttack != null)
        {
            Debug.LogWarning(name + " trying to FinishAttack while coroutine is running");
            return;
        }

        isAttack = false;

        if (autoReloadOnAttackFinish && stamina.curStamina < currentWeapon.staminaAttackCost)
        {
            TryReload();
        }
    }
    
    /// <summary>
    /// Lowers the weapon and ends any reload without resuming movement, then lets the base class
    /// handle the faint.
    /// </summary>
    protected override void Faint()
    {
        FinishAim();
        TryFinishReload();
        base.Faint();
    }
    
    /// <summary>
    /// The weapon is not lowered while the hero is dying.
    /// </summary>
    public override void GotToggleReset()
    {
        base.GotToggleReset();
        if(!isDying)
            FinishAim();
    }

    public override void OnCutsceneStarted(bool endTriggerObjectControl)
    {
        base.OnCutsceneStarted(endTriggerObjectControl);
        FinishAim();
    }

    /// <summary>
    /// After the base class runs, the animator's drawn flag is re-synced to isAim and any reload is
    /// ended without resuming movement.
    /// </summary>
    protected override void StopAllActions(bool endTriggerObjectControl)
    {
        base.StopAllActions(endTriggerObjectControl);
        anim.SetBool(kAnimParam_IsWeaponDrawn, isAim);
        TryFinishReload();
    }

    #region Input Overrides
    
    /// <summary>
    /// Each override below keeps the base rule and adds the extra condition that no reload is in
    /// progress.
    /// </summary>
    public override bool CanAttack()
    {
        return base.CanAttack()
            && !_isReloading;
    }
    
    protected override bool CanPush()
    {
        return base.CanPush()
            && !_isReloading;
    }
    
    protected override bool CanGrabLedge()
    {
        return base.CanGrabLedge()
            && !_isReloading;
    }
    
    protected override bool CanOpenItemMenu()
    {
        return base.CanOpenItemMenu()
            && !_isReloading;
    }
    
    #endregion Input Overrides

    /// <summary>
    /// Drains the whole queue on every call. Messages that arrive during dialog, outside IN_GAME,
    /// with the character menu open or during instant death are discarded, not kept.
    /// Character-switch messages pass these checks but have no case in the switch, so they do
    /// nothing here. In FAINT, ITEM_MOVE, or ITEM_CONTROL with a trigger object, messages are
    /// dropped, while ITEM_MENU sends them to the menu handler.
    /// </summary>
    protected override void HandleUpdateMessage()
    {
        while (m_messageQueue.Count > 0)
        {
            var msg = m_messageQueue.Dequeue();
            
            if (DialogController.S.IsConversationActive()
                || _state == PlayerStatus.IN_DIALOG
                || gameManager.currentGameStatus != GameStatuses.IN_GAME)
                continue;
            
            if (IsCharacterMenuOpen()
                || isInstantDeath)
                continue;
            
            if (msg.mType == MessageTypes.INPUT_SWITCH_CHARACTER_LEFT)
            {}
            else if (msg.mType == MessageTypes.INPUT_SWITCH_CHARACTER_RIGHT)
            {}
            else if (heroStatus == PlayerStatus.FAINT)
            {
                //Get up in HeroManager
                continue;
            }
            else if (heroStatus == PlayerStatus.ITEM_CONTROL
                     && triggerObject != null)
            {
                continue;
            }
            else if (heroStatus == PlayerStatus.ITEM_MENU)
            {
                HandleUpdateMessage_ItemMenu(msg);
                continue;
            }
            else if (heroStatus == PlayerStatus.ITEM_MOVE)
            {
                continue;
            }
            
            switch (msg.mType)
            {
            case MessageTypes.INPUT_AXIS:
                // Axis input is ignored entirely during a reload or an attack, including the
                // cancelling of an auto action.
                if (_isReloading
                    || isAttack)
                    break;
                
                // Any stick input cancels an auto action and returns control to the player.
                if (isAutoAction)
                {
                    isAutoAction = false;
                    if (heroStatus != PlayerStatus.ITEM_CONTROL)
                        SetState(PlayerStatus.MOVING);
                    else if (!isHeroMovementStop)
                        FinishAttack();
                }

                var axis = ((GameInputMessage)msg).analog;
                UpdateInputAxis(axis.x, axis.y);
                
                // In MOVING, a hero that is still aimed while moving on the ground lowers the
                // weapon.
                if (heroStatus == PlayerStatus.MOVING)
                {
                    // Resume moving (from non-action mode)
                    if(isAim
                        && grounded
                        && Mathf.Abs(_velocity.x) > 0.01f)
                    {
                        FinishAim();
                    }
                }
                else if (heroStatus == PlayerStatus.ACTION)
                {
                    // Any move input should cause controller to stop aiming and resume movement
                    if (!grounded)
                    {
                        ResumeMovement();
                    }
                    else if (Mathf.Abs(_velocity.x) >= 0.01f)
                    {
                        if (!isHoldingFire
                            && !isAttack
                            && !isHeroMovementOverride)
                        {
                            FinishAim();
                            ResumeMovement();
                        }
                        else if (!isHeroMovementStop
                                 && grounded
                                 && stopMovementWhileAiming)
                        {
                            StopMovement();
                        }
                    }
                }
                
                break;
                
            // Breaking out of a spider web takes priority over jumping. A jump from MOVING ends
            // any attack first, and a jump from ACTION is refused during a reload.
            case MessageTypes.INPUT_JUMP_DOWN:
                if (isStuckbySpiderWeb)
                    TryBreakSpiderWeb();
                else if (heroStatus == PlayerStatus.MOVING)
                {
                    if(gameManager.characterJumpControll && !isStuckbySpiderWeb)
                    {
                        FinishAttack();
                        CheckJump();
                        isAccelJump = true;
                    }
                }
                else if (heroStatus == PlayerStatus.ACTION)
                {
                    // Jump during action
                    if(gameManager.characterJumpControll && !_isReloading)
                    {
                        ResumeMovement();
                        CheckJump();
                        isAccelJump = true;
                    }
                }
                break;

            case MessageTypes.INPUT_JUMP_UP:
                isAccelJump = false;
                break;

            case MessageTypes.INPUT_RECYCLE_DOWN:
                // Allowed only on the ground while MOVING. It switches to ITEM_MOVE in destruct
                // mode and collects the objects within heroManager.recycleRange of the hero.
                if (grounded && heroStatus == PlayerStatus.MOVING)
                {
                    _itemMoveType = ItemMoveType.DESTRUCT;
                    SetState(PlayerStatus.ITEM_MOVE);
                    destructList = DestructWaitingList.S.GetObjectsInRange(_transform.position, heroManager.recycleRange);
                    CheckDestructBuilding();
                }
                break;
            case MessageTypes.INPUT_BUILD_DOWN:
                OnBuildInputDown(BuildType.BUILD_ANY);
                break;
            case MessageTypes.INPUT_ATTACK_DOWN:
                if (isGetHit)
                    break;
                
                // When carrying an object, holding down puts it down and anything else throws it.
                // isAbleThrowObject makes the matching attack-up skip firing.
                if (isStuckbySpiderWeb)
                    TryBreakSpiderWeb();
                else if (IsCarryingObject())
                {
                    if (isHoldingDown)
                    {
                        pickupThrowAbility.PutDownObject();
                    }
                    else
                    {
                        pickupThrowAbility.ThrowObject();
                    }

                    isAbleThrowObject = true;
                }
                else
                {
                    // Reviving a fainted partner takes priority over attacking. A trigger object
                    // bound to the Attack action also consumes the press.
                    if (grounded && passiveHero != null
                    && passiveHero.getStatus() == PlayerStatus.FAINT)
                    {
                        SetIsKneeling(true);
                        SetState(PlayerStatus.REVIVING);
                        StopMovement();
                        passiveHero.SetReviving(true);
                        break;
                    }
                    else if (triggerObject != null
                             && InputManager.S.triggerAction == InputActionID.Attack
                             && heroStatus == PlayerStatus.MOVING
                             && grounded)
                    {
                        break;
                    }
                    
                    if (heroActionControll
                        && !isAttack
                        && !isGrabbingLedge)
                    {
                        if (heroStatus == PlayerStatus.MOVING
                            || heroStatus == PlayerStatus.ACTION)
                        {
                            // Fire is armed only when down is not held and stamina covers the shot
                            // cost; isHoldingFire records that this press started the shot.
                            if (!isHoldingDown
                                && stamina.CheckStamina(currentWeapon.staminaAttackCost))
                            {
                                isHoldingFire = true;

                                currentWeapon.TriggerWeapon();

                                Aim();
                            }
                        }
                    }
                    
                }
                break;
                
            case MessageTypes.INPUT_ATTACK_PRESS:
                if (isGetHit)
                    break;
                
                // Sent on every held frame, so charging continues each message while aimed and not
                // attacking.
                if (isAim
                    && !isAttack)
                {
                    currentWeapon.HoldFire();
                    Charge();
                }
                
                break;
                
            case MessageTypes.INPUT_ATTACK_UP:
                if (isGetHit)
                    break;
                
                // Releasing the button ends a revive; the passive hero is forgotten once it is no
                // longer fainted.
                if (heroStatus == PlayerStatus.REVIVING)
                {
                    if (passiveHero != null)
                    {
                        passiveHero.SetReviving(false);
                        if (passiveHero.getStatus() != PlayerStatus.FAINT)
                            passiveHero = null;
                    }
                    TryResumeMovement();
                }
                
                if (IsCarryingObject() || isAbleThrowObject)
                {
                    isAbleThrowObject = false;
                }
                else 
                {
                    // OnAttackInputUp runs only for a press that armed fire. The shot is then
                    // fired only while aimed, not tired, not attacking or reloading, and not
                    // hanging on a ledge.
                    if (isHoldingFire)
                    {
                        isHoldingFire = false;
                        OnAttackInputUp();
                    }

                    if (heroActionControll
                        && isAim
                        && !stamina.tired
                        && !isAttack
                        && !_isReloading
                        && !isGrabbingLedge)
                    {
                        FireWeapon();
                    }
                    
                }
                break;
                
            case MessageTypes.INPUT_SUB_ABILITY_DOWN:
                // A sub ability cuts a reload short first, which refills stamina.
                if (_isReloading)
                    FinishReload();
                OnSubAbilityInputDown();
                break;

            case MessageTypes.INPUT_SUB_ABILITY_UP:
                OnSubAbilityInputUp();
                break;
                
            case MessageTypes.INPUT_SWITCH_WEAPON_DOWN:
                SwitchWeapon();
                break;
            }
        }
    }

    public override void OnCharacterSwitchInputDown(Directions switchDirection)
    {
        // A reload in progress is finished before switching, so stamina is refilled and the reload
        // flag is cleared on this hero.
        FinishReload();
        base.OnCharacterSwitchInputDown(switchDirection);
    }
}
