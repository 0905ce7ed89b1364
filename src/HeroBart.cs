/*
 * Turns this hero's queued input messages into aiming, charging, firing, blocking, jumping,
 * recycling and building. An attack goes through three inputs. Attack-down triggers the weapon and
 * calls Aim, which puts the hero in the ACTION state. Each attack-press while aiming calls Charge.
 * Attack-up calls FireWeapon. ExecuteAction starts FireThenFinishAttack, which follows the
 * animator out of the fire state and then calls FinishAttack, which ends with FinishAim. Damage is
 * offered to the guard ability before the base handler whenever it is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;

public class HeroBart : Hero {

	public const string kAnimParam_Block = "Block";

	public Collider2D blockCollider;

	public GameObject hitParticle;
	
	//weapons trigger on Bart
	public Collider2D blockStunCollider;
	public CollisionRelay weaponTrigger;
	/// <summary>
	/// Set by InitializeSkills from the sub-abilities and cleared by ClearSkills. While it is null,
	/// IsBlocking returns false, so no hit is ever blocked.
	/// </summary>
	private GuardAbility guardAbility;
	private EventInstance chargeScreamEvent;
	/// <summary>
	/// Cleared on every attack-down. It is set once the charge scream or the attack sound has
	/// played, so ExecuteAction knows whether a scream event must be stopped first.
	/// </summary>
	bool isAttackscream = false;

	public bool bartStrengthGlove = true;

	protected override void Awake()
	{
		base.Awake();
		// The weapon trigger is expected to start inactive; this only logs a warning and does not
		// change it.
		if( weaponTrigger != null && weaponTrigger.gameObject.activeSelf ) {
			GUIDebugMenuManager.LogColor( "red", name + ": weaponTrigger is active; please deactivate on the prefab so animator has the correct initial state" );
		}
	}

	protected override void Start () {
		base.Start ();
		if ( heroTrigger != null ) {
			heroTrigger.trackBuildings = true;
		}
		// Both block colliders begin disabled until something else enables them.
		blockCollider.gameObject.SetActive (false);
		blockStunCollider.gameObject.SetActive (false);
	}

	public override void InitializeSkills()
	{
		base.InitializeSkills();
		// Find returns null when no GuardAbility is present, leaving blocking off.
		guardAbility = _subAbilities.Find( (BaseHeroAbility s) => s is GuardAbility ) as GuardAbility;
	}

	protected override void ClearSkills()
	{
		base.ClearSkills();
		guardAbility = null;
	}

	bool IsBlocking() { return guardAbility == null ? false : guardAbility.IsActivated; }
	
	public void SetDummyRepairTarget( bool hasTarget )
	{
		_hasDummyRepairTarget = hasTarget;
		
		if( hasTarget ) {
			// Reads index 0, so unlockableWeapons must be non-empty whenever a target is set.
			SetTemporaryWeapon( _heroData.unlockableWeapons[0] );
		}
	}
	
	protected override float GetDistanceToClosestNonEnemyTarget( Vector2 heroPosition )
	{
		// With a dummy target the distance is reported as 0, for example so the hero counts as
		// standing at a repair target anywhere.
		return _hasDummyRepairTarget ? 0 : heroManager.GetDistanceToClosestNonEnemyTarget( heroPosition, heroTrigger.collider, _currentWeaponType, _healTrigger );
	}
	bool _hasDummyRepairTarget = false;

	public override void SetHeroSpriteOrder(int newOrder){
		heroSprite.sortingOrder = newOrder;
		// Weapons draw one layer above the body; for example, order 5 puts every weapon sprite at
		// 6.
		int newSortingOrder = newOrder + 1;
		foreach (SpriteRenderer wsr in weaponSpriteRenders) {
			wsr.sortingOrder = newSortingOrder;
		}
	}
	
	// any state function may redirect here
	public override void Aim()
	{
		// The isAim guard makes repeated calls no-ops until FinishAim clears it.
		if(!isAim){
			isAim = true;
			anim.SetTrigger(kAnimTrigger_PrepAttack);
			anim.SetFloat(kAnimParam_Charge, kAnimFloat_Charging);
			SetState(PlayerStatus.ACTION);

			// When movement is not stopped for aiming, only the animator's speed parameter is
			// zeroed; when it is, movement stops only on the ground.
			if(!stopMovementWhileAiming){
				anim.SetFloat(kAnimParam_Speed, 0f);
			}else{
				if(grounded){

					StopMovement();
				}
			}
		}
	}
	
	//if cancel attack or move
	public override void FinishAim()
	{
		// Returns early when not aiming, so it is safe to call from FinishAttack, cutscenes and
		// movement alike.
		if(!isAim){
			return;
		}
		isAim = false;
		
		// -1 takes the charge parameter out of the charging value set in Aim.
		anim.SetFloat(kAnimParam_Charge, -1f);
		ResetCharge();
		
		stamina.curFadeTime = 0;
		currentWeapon.FinishFire();
		
		ResumeMovement();

	}

	public override void Charge()
	{
		// Non-chargeable weapons skip both the base charge and the scream.
		if(!currentWeapon.isChargeable)
			return;
		
		base.Charge ();
		
		// The scream plays at most once per press, when charge reaches 0.2 while stamina remains
		// and the hero is neither tired nor fully charged.
		if(stamina.curStamina > 0 && !stamina.tired && !stamina.chargeComplete && 
		   stamina.curCharge >= 0.2f && !isAttackscream){
				heroAudio.PlaySfxEvent(heroAudio.sfx_attackCharge, _transform.position);
				isAttackscream = true;

		}
	}

	public void PlayWeaponSound()
	{
	}

	public override void ExecuteAction()
	{

		// Rejects a second fire while one is running, while on a ledge or during a down attack.
		if(isAttack || isGrabbingLedge || _isDownAttack){
			return;
		}
		
		isAttack = true;
		
		if(grounded){
			StopMovement();
		}
		// If the charge scream already played, that event is stopped so it does not overlap the
		// attack sound.
		if (!isAttackscream) {
			MusicManager.S.PlayShot (heroAudio.sfx_attackNormal, _transform.position);
			isAttackscream = true;
		} else {
			heroAudio.StopSfxEvent ();
			MusicManager.S.PlayShot (heroAudio.sfx_attackNormal, _transform.position);
		}
		// Only logs; the coroutine below still starts, and the stored handle is replaced.
		if( _fireThenFinishAttack != null ) {
			Debug.LogError( name + " _fireThenFinishAttack is already running" );
		}
		_fireThenFinishAttack = StartCoroutine( FireThenFinishAttack() );
		// StartCoroutine runs the coroutine up to its first yield, so it has already read
		// chargeComplete before this reset.
		ResetCharge();
	}

	public void Attack()
	{
	}
	
	protected IEnumerator FireThenFinishAttack()
	{
		_isChargedAttack = stamina.chargeComplete;
		// The pre-fire state hash lets the loop below detect when the Action trigger has actually
		// taken effect.
		int preFireStateHash = anim.GetCurrentAnimatorStateInfo(0).fullPathHash;
		anim.SetTrigger(kAnimTrigger_Action);
		anim.ResetTrigger(kAnimTrigger_PrepAttack);
		if( fireRateOverridesAnimation ) {
			// With the override, the attack lasts exactly the weapon's fire rate, whatever the
			// animation's length.
			yield return new WaitForSeconds( currentWeapon.normalFireRate );
		}
		else {
			// Waits one frame so the animator can consume the trigger before states are compared.
			yield return null;
			// wait until the animator switches to the attack anim state
			while( anim.GetCurrentAnimatorStateInfo(0).fullPathHash == preFireStateHash ) {
				yield return null;
			}
			// don't proceed until animator moves on to the next state
			AnimatorStateInfo fireState = anim.GetCurrentAnimatorStateInfo( 0 );
			int fireStateHash = fireState.fullPathHash;
			while( anim.GetCurrentAnimatorStateInfo(0).fullPathHash == fireStateHash ) {
				yield return null;
			}
		}
		OnFireAnimationFinished();
		// The handle is cleared before FinishAttack because FinishAttack refuses to run while it
		// is non-null.
		_fireThenFinishAttack = null;
		FinishAttack();
	}
	
	public override void FinishAttack()
	{
		if(!isAttack){
			return;
		}
		// Blocks outside callers from ending an attack before its animation has finished.
		if( _fireThenFinishAttack != null ) {
			Debug.LogWarning( name + " trying to FinishAttack while coroutine is running" );
			return;
		}
		
		currentWeapon.FinishFire();

		// Movement stays stopped in dialog.
		if(heroStatus != PlayerStatus.IN_DIALOG){

			ResumeMovement ();

		}
		anim.ResetTrigger(kAnimTrigger_Action);
		isAttack = false;
		// Also resets charge and restores movement through FinishAim.
		FinishAim();
	}


	public override void ApplyDamage( ImpactSet impactSet )
	{
		// Damage is dropped entirely while fainted, in dialog or during a conversation.
		if(heroStatus == PlayerStatus.FAINT || heroStatus == PlayerStatus.IN_DIALOG || DialogController.S.IsConversationActive())
		{
			return;
		}
        // handling block
        if ( IsBlocking() && !impactSet.instantDeath ) {
            // Instant-death impacts skip the guard. TryBlockDamage decides whether the hit is
            // absorbed, and unabsorbed hits fall through to the base handler.
            bool blocked = guardAbility.TryBlockDamage( impactSet );
            if( blocked ) {
                return;
            }
        }
		
		base.ApplyDamage( impactSet );
	}
    protected override void StopAllActions(bool endTriggerObjectControl)
    {
        base.StopAllActions(endTriggerObjectControl);
        // Drops the block so the guard does not stay active after a forced stop.
        if(IsBlocking())
        {
            guardAbility.SetBlock(false);
        }
    }

	public override void OnCutsceneStarted( bool endTriggerObjectControl )
	{
		base.OnCutsceneStarted( endTriggerObjectControl );
		if( isAim ) {
			FinishAim();
		}
	}

	protected override void HandleUpdateMessage()
	{
		// Drains the whole queue each update; messages filtered out by the checks below are
		// discarded, not deferred.
		while( m_messageQueue.Count > 0 ) {
			GameMessage gm = m_messageQueue.Dequeue();
			
			if( DialogController.S.IsConversationActive() || _state == PlayerStatus.IN_DIALOG || gameManager.currentGameStatus != GameStatuses.IN_GAME ) {
				continue;
			}
			if( IsCharacterMenuOpen() || isInstantDeath ) {
				continue;
			}
			// Character-switch messages bypass these status filters; all other input is dropped or
			// diverted to the item menu.
			if( gm.mType != MessageTypes.INPUT_SWITCH_CHARACTER_LEFT && gm.mType != MessageTypes.INPUT_SWITCH_CHARACTER_RIGHT ) {
				if( heroStatus == PlayerStatus.FAINT ) {
					continue; // don't allow move/attack inputs
				}
				if( heroStatus == PlayerStatus.ITEM_CONTROL && triggerObject != null ) {
					continue;
				}
				if( heroStatus == PlayerStatus.ITEM_MENU ) {
					HandleUpdateMessage_ItemMenu( gm );
					continue;
				}
				if( heroStatus == PlayerStatus.ITEM_MOVE ) {
					continue;
				}
			}
			
			switch( gm.mType ) {
			case MessageTypes.INPUT_AXIS:
				if( isAutoAction ) {
					isAutoAction = false;
					if( heroStatus != PlayerStatus.ITEM_CONTROL ) {
						SetState( PlayerStatus.MOVING );
					}
				}
				Vector2 analog = ((GameInputMessage)gm).analog;
				UpdateInputAxis( analog.x, analog.y );
				if( heroStatus == PlayerStatus.MOVING ) {
					// Moving faster than 0.01 on the ground cancels an aim in progress.
					if( isAim && grounded && Mathf.Abs( _velocity.x ) > 0.01f ) {
						FinishAim();
					}
				}
				else if( heroStatus == PlayerStatus.ACTION ) {
					// In the air an aiming hero keeps moving unless movement is overridden; on the
					// ground, movement stops if the weapon requires it.
					if( !grounded && !isHeroMovementOverride ) {
						ResumeMovement();
					}
					else if( !isHeroMovementStop
					        && grounded && stopMovementWhileAiming ) {
						StopMovement();
					}
				}
				break;
				
			case MessageTypes.INPUT_ATTACK_DOWN:
				// Attack-down is ignored while building, reeling from a hit or blocking.
				if( heroStatus == PlayerStatus.ITEM_BUILDING || isGetHit || IsBlocking() ) {
					break;
				}
				if( isStuckbySpiderWeb ) {
					TryBreakSpiderWeb();
					break;
				}
				if( IsCarryingObject() ) {
					if( isHoldingDown ) {

						pickupThrowAbility.PutDownObject();

					}else{
						anim.SetTrigger( "Throw" );
					}
					// Flags the matching attack-up so it does not also fire the weapon.
					isAbleThrowObject = true;
					break; // don't allow attacks
				}
				// Pressing attack on the ground next to a fainted partner starts a revive instead
				// of an attack.
				if( grounded
				   && passiveHero != null
				   && passiveHero.getStatus() == PlayerStatus.FAINT ) {
					SetIsKneeling( true );
					SetState( PlayerStatus.REVIVING );
					StopMovement();
					passiveHero.SetReviving( true );
					break; // prevent attack while reviving
				}
				if( triggerObject != null
				   && InputManager.S.triggerAction == InputActionID.Attack
				   && heroStatus == PlayerStatus.MOVING && grounded ) {
					break;
				}
				if( heroActionControll && !isGrabbingLedge ) {
					if( heroStatus == PlayerStatus.MOVING
					   || heroStatus == PlayerStatus.ACTION ) {
						// Aiming starts only if stamina covers the weapon's attack cost and no
						// attack or aim is already running.
						if( !isHoldingDown && !isAttack && !isAim && stamina.CheckStamina( currentWeapon.staminaAttackCost ) ) {
							isHoldingFire = true;
							isAttackscream = false;
							currentWeapon.TriggerWeapon();
							Aim();
						}
					}
				}
				break;
				
			case MessageTypes.INPUT_ATTACK_PRESS:
				if( isGetHit ) {
					break;
				}
				if( isAim && !isAttack ) {
					Charge();
					currentWeapon.HoldFire();
				}
				break;
				
			case MessageTypes.INPUT_ATTACK_UP:
				if( isGetHit ) {
					break;
				}
				// Releasing attack ends a revive; the partner reference is kept only if the
				// partner is still fainted.
				if(heroStatus == PlayerStatus.REVIVING)
				{
					if (passiveHero != null)
					{
						passiveHero.SetReviving(false);
						if (passiveHero.getStatus() != PlayerStatus.FAINT)
						{
							passiveHero = null;
						}
					}
					ResumeMovement();
				}
				isHoldingFire = false;
				OnAttackInputUp();
				if( IsCarryingObject() || isAbleThrowObject ) {
					isAbleThrowObject = false;
					break;
				}
				// Fires on release, only while still aiming, not tired and not already attacking.
				if( heroActionControll && isAim && !stamina.tired && !isAttack && !isGrabbingLedge ) {
					FireWeapon();
				}
				break;
				
			case MessageTypes.INPUT_JUMP_DOWN:
				if( isStuckbySpiderWeb ) {
					TryBreakSpiderWeb();
					break;
				}
				if( heroStatus == PlayerStatus.MOVING ) {
					if( gameManager.characterJumpControll && !isStuckbySpiderWeb ) {
						CheckJump();
						isAccelJump = true;
					}
				}
				else if( heroStatus == PlayerStatus.ACTION ) {
					// From ACTION, a jump is allowed only on the ground and outside an attack,
					// resuming movement first.
					if( gameManager.characterJumpControll && grounded && !isAttack ) {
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
				if( grounded && heroStatus == PlayerStatus.MOVING ) {
					_itemMoveType = ItemMoveType.DESTRUCT;
					SetState( PlayerStatus.ITEM_MOVE );
					// Gathers destructible objects within recycleRange of the hero before checking
					// what to destruct.
					destructList = DestructWaitingList.S.GetObjectsInRange( _transform.position, heroManager.recycleRange );
					
					CheckDestructBuilding();
				}
				break;
				
			case MessageTypes.INPUT_BUILD_DOWN:
				OnBuildInputDown( BuildType.BUILD_ANY );
				break;
				
			case MessageTypes.INPUT_SUB_ABILITY_DOWN:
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
}
