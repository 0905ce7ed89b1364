using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base of every playable character. Input reaches a hero as GameMessages (GameManager hands the
/// current player's input to its current hero, GameEntity queues them); each subclass drains the
/// queue in HandleUpdateMessage and calls the movement, attack, build and ability methods here.
/// Movement writes the body's velocity in FixedUpdate: the x from the last axis input, the y from
/// jumps. A hero with playerIndex -1 is not player controlled; it follows its leader or walks to a
/// destination on its own.
/// </summary>
public class Hero : GameEntity, CutsceneCharacter, IWindEffect, IBubbleEffect {

	// Animator state names that code plays directly.
	public enum AnimatorStateID {
		Idle,
		FaintIdle
	}

	public const string kAnimTrigger_PrepAttack = "PrepAttack";
	public const string kAnimTrigger_Action = "Action";
	public const string kAnimTrigger_GetHit = "GetHit";
	public const string kAnimTrigger_Jump = "Jump";
	public const string kAnimParam_Speed = "Speed";
	public const string kAnimParam_VSpeed = "VSpeed";
	public const string kAnimParam_Ground = "Ground";
	public const string kAnimParam_Charge = "Charge";
	public const string kAnimParam_Faint = "Faint";
	public const string kAnimParam_Kneel = "Kneel";
	public const string kAnimParam_LookUp = "LookUp";
	public const string kAnimParam_Convo = "Convo";
	public const string kAnimParam_Push = "Push";
	public const string kAnimParam_GrabLedge = "GrabLedge";
	public const string kAnimParam_DownAttack = "DownAttack";
	// Charge value while aiming, before any charge time is added (HeroStamina uses 0.1 while
	// charging, 1 at full charge and -1 when reset).
	public const float kAnimFloat_Charging = 0f;

	#region Inspector

	[Header("Hero")]
	public HeroTypes thisHeroType = HeroTypes.NONE;
	public bool isNPC;

	[Header("Movement")]
	public float runSpeed = 8f;
	public float jumpSpeed = 20f;
	[Tooltip("Upward acceleration added while the jump button is held and the hero rises")]
	public float jumpAccel = 50f;
	[Tooltip("How long a held jump keeps accelerating")]
	public float jumpAccelTime = 0.2f;
	[Tooltip("Time outside forces (knockback, recoil, bounces) keep control of the velocity")]
	public float responseTime = 0.2f;
	public float inputDeadZone = 0.2f;
	public LayerMask whatIsGround;
	public float groundCheckDepth = 0.1f;
	public float destinationReachDistance = 0.05f;

	[Header("Attack")]
	public float fireAngle = 0f;
	public bool stopMovementWhileAiming = true;
	[Tooltip("The weapon's normalFireRate sets the attack length instead of the fire animation")]
	public bool fireRateOverridesAnimation = false;
	[Tooltip("Projectiles wait for an animation event instead of leaving on Fire")]
	public bool waitForFireProjectileEvent = false;
	public bool canDownAttack = false;
	public float downAttackBounceRate = 0.75f;
	public float hitRecoverTime = 0.4f;
	public bool canLiftHeavyObjects = false;

	[Header("Anchors")]
	public Transform weaponAnchor;
	public Transform fireAnchor;
	public GameObject pickupAnchor;
	public Transform itemMenuPosition;
	public Transform emoteAnchor;
	public GameObject heroFoot;

	[Header("Components")]
	public Animator anim;
	public Rigidbody2D rigidBody2D;
	public Collider2D bodyCollider;
	public SpriteRenderer heroSprite;
	public HeroStamina stamina;
	public HeroAudio heroAudio;
	public HeroTrigger heroTrigger;
	public DestructibleHero destructibleHero;
	public HeroWeapon currentWeapon;
	public AfterImage dashImage;
	public List<SpriteRenderer> weaponSpriteRenders = new List<SpriteRenderer>();

	[Header("Abilities")]
	public PickupThrowAbility pickupThrowAbility;
	public List<BaseHeroAbility> defaultAbilities = new List<BaseHeroAbility>();

	#endregion

	#region Events

	public event System.Action subAbilityInputDownEvent;
	public event System.Action subAbilityInputUpEvent;
	public event System.Action attackInputUpEvent;
	public event System.Action fireAnimationFinishedEvent;
	public event System.Action checkJumpEvent;
	public event System.Action landEvent;
	public event System.Action faintEvent;
	public event System.Action flipEvent;
	public event System.Action switchEvent;
	public event System.Action toggleResetEvent;
	public event System.Action outOfStaminaEvent;
	public event System.Action enterSpiderWebEvent;
	public event System.Action knockBackEvent;
	public event System.Action GrabLedgeEvent;
	public event System.Action UpInputPressedEvent;
	public event System.Action UpInputReleasedEvent;
	public event System.Action PlayerChangedEvent;
	public event System.Action skillsUpdatedEvent;
	public event System.Action<Hero> destroyedEvent;

	#endregion

	#region State

	[System.NonSerialized]
	public Directions direction = Directions.RIGHT;
	[System.NonSerialized]
	public bool grounded;
	[System.NonSerialized]
	public bool isAim;
	[System.NonSerialized]
	public bool isAttack;
	[System.NonSerialized]
	public bool isHoldingFire;
	[System.NonSerialized]
	public bool isHoldingDown;
	[System.NonSerialized]
	public bool isAccelJump;
	[System.NonSerialized]
	public bool isAbleThrowObject;
	[System.NonSerialized]
	public bool isAutoAction;
	[System.NonSerialized]
	public bool isGetHit;
	[System.NonSerialized]
	public bool isDying;
	[System.NonSerialized]
	public bool isInstantDeath;
	[System.NonSerialized]
	public bool isHealed;
	[System.NonSerialized]
	public bool isStuckbySpiderWeb;
	[System.NonSerialized]
	public bool isGrabbingLedge;
	[System.NonSerialized]
	public bool isHeroMovementStop;
	[System.NonSerialized]
	public bool isHeroMovementOverride;
	[System.NonSerialized]
	public bool heroActionControll = true;
	[System.NonSerialized]
	public bool heroBuildControll = true;
	[System.NonSerialized]
	public Vector2 rawInputAxis;
	[System.NonSerialized]
	public Hero passiveHero;
	[System.NonSerialized]
	public TriggeredObject triggerObject;
	[System.NonSerialized]
	public List<GameObject> destructList = new List<GameObject>();

	public PlayerStatus heroStatus {
		get { return _state; }
		set { _state = value; }
	}

	public int playerIndex {
		get { return _playerIndex; }
	}

	/// <summary>
	/// The 1-based player number, as shown to players; 0 when no player controls the hero.
	/// </summary>
	public int currentPlayer {
		get { return _playerIndex + 1; }
	}

	public bool isMoving {
		get { return grounded && Mathf.Abs(_velocity.x) > 0.01f && !isHeroMovementStop; }
	}

	public bool isDownAttack {
		get { return _isDownAttack; }
	}

	public HeroData heroData {
		get {
			if (_heroData == null) {
				LoadOwnHeroData();
			}
			return _heroData;
		}
	}

	public CameraMain focusCamera {
		get { return _focusCamera; }
	}

	public Hero followHero {
		get { return _followHero; }
	}

	public List<Hero> followers {
		get { return _followers; }
	}

	public Transform followTransform {
		get { return _destination; }
	}

	protected PlayerStatus _state = PlayerStatus.MOVING;
	protected int _playerIndex = -1;
	protected Transform _transform;
	protected Vector2 _velocity;
	protected bool _isUpdateEnabled = true;
	protected bool _isDownAttack;
	protected bool _isChargedAttack;
	protected Coroutine _fireThenFinishAttack;
	protected HeroData _heroData;
	protected CameraMain _focusCamera;
	protected WeaponTypes _currentWeaponType = WeaponTypes.NONE;
	protected HealTrigger _healTrigger;
	protected List<BaseHeroAbility> _subAbilities = new List<BaseHeroAbility>();
	protected ItemMoveType _itemMoveType;

	protected GameManager gameManager;
	protected HeroManager heroManager;
	protected CameraManager cameraManager;

	protected float _jumpSpeedRate = 1f;
	protected float _baseRunSpeed;
	protected float _externalForceEndTime;
	protected float _jumpStartTime;
	protected bool _canFlipWhileStopped;
	protected bool _isSlidable;
	protected bool _isUpHeld;
	protected bool _isInsideDnaDoor;
	protected bool _isRespawning;
	protected float _lastSubAbilityTime = -100f;

	protected Health _health;
	protected Transform _revivePoint;
	protected ISpiderWeb _spiderWeb;
	protected SnowflyBubble _currentBubble;
	protected List<WindField> _windFields = new List<WindField>();
	protected GameObject _passiveObject;
	protected GameObject _pushGameObject;
	protected RuntimeAnimatorController _originalAnimatorController;

	// Followers and destinations
	protected Hero _followHero;
	protected List<Hero> _followers = new List<Hero>();
	protected List<Buildable> _followingBuildables = new List<Buildable>();
	protected List<Vector3> _followPoints = new List<Vector3>();
	protected const int kMaxFollowPoints = 64;
	protected const float kFollowPointSpacing = 0.25f;
	protected Transform _destination;
	protected float _destinationOffset;
	protected System.Action _onReachDestination;

	// Building
	protected HeroSelectingMenu _itemMenu;
	protected HeroBuildArea _buildArea;
	protected PlaceItemSkill _buildItem;
	protected PlaceItemSkill _fusionItem;		// what the previewed item fuses into with _fusionTarget
	protected GameObject _fusionTarget;
	protected Dictionary<short, int> _placedItemCounts = new Dictionary<short, int>();
	protected int _destructIndex;
	protected GameObject _destructIcon;
	protected CharacterMenu _characterMenu;
	protected float _toggleInputDownTime = -1f;

	protected static Collider2D[] s_overlapResults = new Collider2D[16];

	#endregion

	#region Lifecycle

	protected override void Awake() {
		base.Awake();
		_transform = transform;

		if (rigidBody2D == null) rigidBody2D = GetComponent<Rigidbody2D>();
		if (anim == null) anim = GetComponent<Animator>();
		if (anim == null) anim = GetComponentInChildren<Animator>();
		if (bodyCollider == null) bodyCollider = GetComponent<Collider2D>();
		if (heroSprite == null) heroSprite = GetComponent<SpriteRenderer>();
		if (stamina == null) stamina = GetComponentInChildren<HeroStamina>();
		if (heroAudio == null) heroAudio = GetComponent<HeroAudio>();
		if (heroTrigger == null) heroTrigger = GetComponentInChildren<HeroTrigger>();
		if (destructibleHero == null) destructibleHero = GetComponent<DestructibleHero>();
		if (dashImage == null) dashImage = GetComponent<AfterImage>();
		if (currentWeapon == null) currentWeapon = GetComponentInChildren<HeroWeapon>();
		if (weaponAnchor == null) {
			// Weapons hang from their own child so placing them never moves the hero.
			GameObject anchor = new GameObject("WeaponAnchor");
			weaponAnchor = anchor.transform;
			weaponAnchor.SetParent(_transform, false);
		}
		// Also set in Start; forced message handling can run before Start.
		gameManager = GameManager.S;
		heroManager = HeroManager.S;
		cameraManager = CameraManager.S;
		if (anim != null) _originalAnimatorController = anim.runtimeAnimatorController;

		_baseRunSpeed = runSpeed;
		direction = _transform.localScale.x < 0 ? Directions.LEFT : Directions.RIGHT;

		if (stamina != null) {
			stamina.Init(this);
		}
		if (currentWeapon != null) {
			OnWeaponChanged();
		}

		// The ability asset is shared by every hero that uses it, so each hero runs its own copy.
		if (pickupThrowAbility != null) {
			pickupThrowAbility = Instantiate(pickupThrowAbility);
			pickupThrowAbility.Activate(this);
		}
	}

	protected override void Start() {
		base.Start();
		gameManager = GameManager.S;
		heroManager = HeroManager.S;
		cameraManager = CameraManager.S;

		if (whatIsGround == 0) {
			whatIsGround = Layers.GroundMask;
		}
		LoadOwnHeroData();
		if (heroManager != null && heroManager.heroes.Contains(this)) {
			InitializeSkills();
			InitializeWeapon();
		}
		UpdateGroundedAnimation();
	}

	protected virtual void OnDestroy() {
		ClearSkills();
		if (pickupThrowAbility != null && pickupThrowAbility.hero != null) {
			pickupThrowAbility.Deactivate();
		}
		StopFollowing();
		RemoveAllFollowers();
		if (destroyedEvent != null) {
			destroyedEvent(this);
		}
	}

	protected override void Update() {
		if (!_isUpdateEnabled) {
			return;
		}

		// Queued input first, so the rest of the frame sees this frame's axis and buttons.
		base.Update();

		switch (_state) {
		case PlayerStatus.FAINT:
			// The stamina bar times the revive; a hero without one gets up at once.
			if (stamina != null) {
				stamina.UpdateDying();
			} else if (isHealed) {
				Revive();
			}
			break;
		case PlayerStatus.ITEM_MOVE:
			UpdateDestructSelection();
			break;
		default:
			// Stamina spent on attacks and abilities comes back over time (HeroStamina times it).
			if (stamina != null) {
				stamina.RechargeStamina();
			}
			break;
		}

		if (_destination != null) {
			UpdateWalkToDestination();
		} else if (_followHero != null && !IsControlledByPlayer()) {
			UpdateFollowLeader();
		}

		if (_followers.Count > 0) {
			RecordFollowPoint();
		}

		if (_toggleInputDownTime >= 0f && heroManager != null
			&& Time.unscaledTime - _toggleInputDownTime >= heroManager.characterMenuOpenDelay) {
			_toggleInputDownTime = -1f;
			OpenCharacterMenu(CharacterMenu.Mode.SwitchCharacter);
		}

		if (anim != null) {
			anim.SetFloat(kAnimParam_Speed, isHeroMovementStop ? 0f : Mathf.Abs(_velocity.x));
			if (rigidBody2D != null) {
				anim.SetFloat(kAnimParam_VSpeed, rigidBody2D.velocity.y);
			}
		}

		// Keeps a player's hero inside the current room while the level asks for it.
		if (heroManager != null && IsControlledByPlayer() && RoomManager.S != null) {
			heroManager.TryConstrainHeroPosition(_transform);
		}
	}

	protected virtual void FixedUpdate() {
		if (!_isUpdateEnabled || rigidBody2D == null) {
			return;
		}

		CheckGrounded();

		if (isGrabbingLedge) {
			rigidBody2D.velocity = Vector2.zero;
			return;
		}

		Vector2 velocity = rigidBody2D.velocity;

		// Held jump: keeps accelerating upward for jumpAccelTime after the take-off.
		if (isAccelJump && !grounded && velocity.y > 0f && Time.time - _jumpStartTime < jumpAccelTime) {
			velocity.y += jumpAccel * Time.fixedDeltaTime;
		}

		// A dash or an outside force owns the x velocity until it ends.
		if (!isHeroMovementOverride && Time.time >= _externalForceEndTime && _destination == null) {
			bool canMove = !isHeroMovementStop && !isStuckbySpiderWeb && _currentBubble == null
				&& (_state == PlayerStatus.MOVING || _state == PlayerStatus.ACTION);
			// A wind field pushes on top of the hero's own run speed.
			if (canMove) {
				velocity.x = _velocity.x + GetWindForce().x;
			} else if (!_isSlidable && (grounded || isStuckbySpiderWeb)) {
				velocity.x = 0f;
			}
		}

		rigidBody2D.velocity = velocity;

		TryGrabLedge();
	}

	/// <summary>
	/// Input for heroes without their own handling: move, jump, aim and fire on release, build,
	/// sub ability and weapon switch. Heroes with their own controls override this.
	/// </summary>
	protected override void HandleUpdateMessage() {
		while (m_messageQueue.Count > 0) {
			GameMessage msg = m_messageQueue.Dequeue();

			// Blocked input is dropped, not kept for later.
			if (gameManager != null && gameManager.currentGameStatus != GameStatuses.IN_GAME) {
				continue;
			}
			if (_state == PlayerStatus.FAINT || _state == PlayerStatus.IN_DIALOG || isInstantDeath) {
				continue;
			}
			if (_state == PlayerStatus.ITEM_MENU) {
				HandleUpdateMessage_ItemMenu(msg);
				continue;
			}
			if (_state == PlayerStatus.ITEM_CONTROL || _state == PlayerStatus.ITEM_MOVE || _state == PlayerStatus.ITEM_BUILDING) {
				continue;
			}

			switch (msg.mType) {
			case MessageTypes.INPUT_AXIS:
				GameInputMessage inputMsg = msg as GameInputMessage;
				if (inputMsg != null) {
					UpdateInputAxis(inputMsg.analog.x, inputMsg.analog.y);
				}
				break;
			case MessageTypes.INPUT_JUMP_DOWN:
				if (isStuckbySpiderWeb) {
					TryBreakSpiderWeb();
				} else if (!isAttack && (gameManager == null || gameManager.characterJumpControll)) {
					if (_state == PlayerStatus.ACTION) {
						FinishAim();
						ResumeMovement();
					}
					CheckJump();
					isAccelJump = true;
				}
				break;
			case MessageTypes.INPUT_JUMP_UP:
				isAccelJump = false;
				break;
			case MessageTypes.INPUT_ATTACK_DOWN:
				if (isStuckbySpiderWeb) {
					TryBreakSpiderWeb();
				} else if (!isAttack && !isAim && !isGetHit && CanAttack()
					&& (stamina == null || stamina.CheckStamina(currentWeapon.staminaAttackCost))) {
					isHoldingFire = true;
					currentWeapon.TriggerWeapon();
					Aim();
				}
				break;
			case MessageTypes.INPUT_ATTACK_PRESS:
				if (isAim && !isAttack) {
					currentWeapon.HoldFire();
					Charge();
				}
				break;
			case MessageTypes.INPUT_ATTACK_UP:
				if (isHoldingFire) {
					isHoldingFire = false;
					OnAttackInputUp();
				}
				if (isAim && !isAttack && (stamina == null || !stamina.tired)) {
					FireWeapon();
				}
				break;
			case MessageTypes.INPUT_BUILD_DOWN:
				OnBuildInputDown(BuildType.BUILD_ANY);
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

	#endregion

	#region CutsceneCharacter

	public void SetSkin(AnimatorOverrideController skin) {
		if (anim != null && skin != null) {
			anim.runtimeAnimatorController = skin;
		}
	}

	public void ResetSkin() {
		if (anim != null && _originalAnimatorController != null) {
			anim.runtimeAnimatorController = _originalAnimatorController;
		}
	}

	public void SetAnimation(string animationName, bool animBool = true) {
		if (anim != null) {
			anim.SetBool(animationName, animBool);
		}
	}

	public void ResetAnimations() {
		StopConvoAnimations();
		if (anim != null) {
			anim.SetBool(kAnimParam_Kneel, false);
			anim.SetBool(kAnimParam_LookUp, false);
		}
	}

	public void ResetAnimationsToStart() {
		ResetAnimations();
		if (anim != null) {
			anim.SetBool(kAnimParam_Faint, false);
			anim.SetBool(kAnimParam_Ground, grounded);
			anim.Play(AnimatorStateID.Idle.ToString(), 0, 0f);
		}
	}

	public void WalkTo(Transform target, System.Action onReachTargetCallback = null) {
		SetDestination(target, 0f, onReachTargetCallback);
	}

	public void FaceTarget(Transform target) {
		if (target == null) {
			return;
		}
		FaceDirection(target.position.x < _transform.position.x ? Directions.LEFT : Directions.RIGHT);
	}

	public void FaceDirection(Directions faceDirection) {
		if ((faceDirection == Directions.LEFT || faceDirection == Directions.RIGHT) && faceDirection != direction) {
			Flip();
		}
	}

	#endregion

	#region Identity and control

	/// <summary>
	/// During play hero data comes from HeroManager, so it is only looked up once one exists.
	/// </summary>
	protected void LoadOwnHeroData() {
		if (_heroData == null && thisHeroType != HeroTypes.NONE && (HeroManager.S != null || !Application.isPlaying)) {
			_heroData = HeroData.LoadHeroData(thisHeroType);
		}
	}

	public HeroTypes GetHeroType() {
		return thisHeroType;
	}

	public PlayerStatus getStatus() {
		return _state;
	}

	public void SetState(PlayerStatus newState) {
		PlayerStatus oldState = _state;
		if (oldState == newState) {
			return;
		}
		_state = newState;

		// Leaving an item state closes what that state opened.
		if (oldState == PlayerStatus.ITEM_MENU && _itemMenu != null && _itemMenu.gameObject.activeSelf) {
			_itemMenu.CloseItemMenu();
		}
		if (oldState == PlayerStatus.ITEM_BUILDING && _buildArea != null && _buildArea.gameObject.activeSelf) {
			_buildArea.Hide();
			_buildItem = null;
		}
		if (oldState == PlayerStatus.ITEM_MOVE) {
			HideDestructIcon();
			destructList.Clear();
		}
		if (newState == PlayerStatus.MOVING && IsItemState(oldState)) {
			isHeroMovementStop = false;
		}
	}

	protected static bool IsItemState(PlayerStatus state) {
		return state == PlayerStatus.ITEM_MENU || state == PlayerStatus.ITEM_BUILDING
			|| state == PlayerStatus.ITEM_MOVE || state == PlayerStatus.ITEM_CONTROL;
	}

	public void SetIsNPC(bool npc) {
		isNPC = npc;
	}

	public bool IsNPC() {
		return isNPC;
	}

	public bool IsControlledByPlayer() {
		return _playerIndex >= 0 && !isNPC;
	}

	/// <summary>
	/// Hands the hero to a player (0-based) or, with -1, takes it from its player. A hero given to
	/// a player becomes that player's current hero and stops following others.
	/// </summary>
	public void SetPlayerIndex(int newPlayerIndex) {
		int oldPlayerIndex = _playerIndex;
		_playerIndex = newPlayerIndex;

		if (newPlayerIndex >= 0) {
			StopFollowing();
			gameObject.layer = Layers.Player;
			if (GameManager.S != null) {
				GameManager.S.GetPlayerInfo(newPlayerIndex).currHero = this;
			}
			if (stamina != null) {
				stamina.OnSwitchedActive();
			}
		} else {
			// A hero left behind stops where it is.
			_velocity = Vector2.zero;
			rawInputAxis = Vector2.zero;
			isHoldingFire = false;
			isAccelJump = false;
			if (GameManager.S != null && oldPlayerIndex >= 0) {
				var info = GameManager.S.GetPlayerInfo(oldPlayerIndex);
				if (info.currHero == this) {
					info.currHero = null;
				}
			}
		}

		if (PlayerChangedEvent != null) {
			PlayerChangedEvent();
		}
	}

	public void SetFocusCamera(CameraMain camera) {
		_focusCamera = camera;
	}

	public void ActiveHero() {
		gameObject.SetActive(true);
		enabled = true;
		_isUpdateEnabled = true;
		SetState(PlayerStatus.MOVING);
		ResumeMovement();
	}

	public void SetIsInsideDnaDoor(bool isInside) {
		_isInsideDnaDoor = isInside;
	}

	public void SetRevivePoint(Transform revivePoint) {
		_revivePoint = revivePoint;
	}

	public bool IsRespawning() {
		return _isRespawning;
	}

	public bool IsCharacterMenuOpen() {
		return _characterMenu != null && _characterMenu.gameObject.activeSelf;
	}

	#endregion

	#region Switching

	public bool CanSwitchCharacter() {
		if (!IsControlledByPlayer() || isInstantDeath || _isRespawning) {
			return false;
		}
		if (gameManager != null && !gameManager.IsSwitchingAllowed()) {
			return false;
		}
		if (_isInsideDnaDoor || isGrabbingLedge || IsCarryingObject()) {
			return false;
		}
		if (_state == PlayerStatus.ITEM_CONTROL || _state == PlayerStatus.ITEM_MENU
			|| _state == PlayerStatus.ITEM_BUILDING || _state == PlayerStatus.ITEM_MOVE
			|| _state == PlayerStatus.IN_DIALOG) {
			return false;
		}
		return GetNextSwitchHero(Directions.RIGHT) != null;
	}

	public bool CanSwitchToCharacter(Hero nextCharacter) {
		return nextCharacter != null && nextCharacter != this
			&& !nextCharacter.IsControlledByPlayer()
			&& !nextCharacter.isNPC
			&& nextCharacter.heroStatus != PlayerStatus.FAINT
			&& !nextCharacter.isInstantDeath;
	}

	/// <summary>
	/// Picks the hero a switch in switchDirection goes to: player 1's switch order holds the
	/// heroes no player controls, RIGHT takes the first of them and LEFT the last.
	/// </summary>
	protected Hero GetNextSwitchHero(Directions switchDirection) {
		if (GameManager.S == null) {
			return null;
		}
		List<Hero> order = GameManager.S.GetPlayerInfo(0).heroSwitchOrder;
		int count = order.Count;
		for (int i = 0; i < count; i++) {
			Hero candidate = switchDirection == Directions.LEFT ? order[count - 1 - i] : order[i];
			if (CanSwitchToCharacter(candidate)) {
				return candidate;
			}
		}
		return null;
	}

	public virtual void OnCharacterSwitchInputDown(Directions switchDirection) {
		if (!CanSwitchCharacter()) {
			if (heroManager != null && IsControlledByPlayer()) {
				ShowTutorialText(heroManager.cantSwitchCharactersTextID);
			}
			return;
		}
		SwitchCharacter(switchDirection);
	}

	public virtual void OnCharacterSwitchInputUp(Directions switchDirection) {
	}

	/// <summary>
	/// Hands this hero's player to nextCharacter (or the next hero of the switch order when null).
	/// The followers go with the player: the new hero leads them and this hero follows it.
	/// </summary>
	public void SwitchCharacter(Directions switchDirection, Hero nextCharacter = null, bool delayed = false) {
		if (nextCharacter == null) {
			nextCharacter = GetNextSwitchHero(switchDirection);
		}
		if (nextCharacter == null || nextCharacter == this || _playerIndex < 0) {
			return;
		}
		if (delayed) {
			StartCoroutine(DoSwitchCharacterNextFrame(switchDirection, nextCharacter));
			return;
		}
		DoSwitchCharacter(switchDirection, nextCharacter);
	}

	protected IEnumerator DoSwitchCharacterNextFrame(Directions switchDirection, Hero nextCharacter) {
		yield return null;
		if (nextCharacter != null && _playerIndex >= 0) {
			DoSwitchCharacter(switchDirection, nextCharacter);
		}
	}

	protected void DoSwitchCharacter(Directions switchDirection, Hero nextCharacter) {
		int player = _playerIndex;
		GameManager gm = GameManager.S;

		StopAllActions(false);
		if (switchEvent != null) {
			switchEvent();
		}

		bool wasLeading = IsLeadingFollowers();
		List<Hero> oldFollowers = new List<Hero>(_followers);
		RemoveAllFollowers();
		nextCharacter.StopFollowing();

		SetPlayerIndex(-1);
		nextCharacter.SetPlayerIndex(player);

		if (gm != null) {
			var info = gm.GetPlayerInfo(player);
			info.prevHero = this;
			info.currHero = nextCharacter;

			List<Hero> order = gm.GetPlayerInfo(0).heroSwitchOrder;
			order.Remove(nextCharacter);
			if (!order.Contains(this)) {
				// Switching right queues the old hero last, switching left first, so repeated
				// presses cycle through every hero.
				if (switchDirection == Directions.LEFT) {
					order.Insert(0, this);
				} else {
					order.Add(this);
				}
			}
			gm.PlayerChangeCharacter(nextCharacter);
		}

		if (wasLeading) {
			nextCharacter.AddFollower(this, -1);
			foreach (Hero follower in oldFollowers) {
				if (follower != null && follower != nextCharacter) {
					nextCharacter.AddFollower(follower, -1);
				}
			}
		}

		if (heroManager != null && MusicManager.S != null) {
			MusicManager.S.PlayShot(heroManager.sfxSwitch, nextCharacter.transform.position);
		}
		if (CameraManager.S != null) {
			CameraManager.S.SetCameras();
		}
		UpdatePortraits();
	}

	public void OnToggleInputDown() {
		if (gameManager == null || !gameManager.IsToggleAllowed()) {
			return;
		}
		_toggleInputDownTime = Time.unscaledTime;
	}

	/// <summary>
	/// A short press of the toggle button recalls the others (or gathers / drops followers); a
	/// press held for characterMenuOpenDelay opens the character menu instead (see Update).
	/// </summary>
	public void OnToggleInputUp() {
		if (_toggleInputDownTime < 0f) {
			return;
		}
		_toggleInputDownTime = -1f;

		if (heroManager != null && heroManager.replaceToggleWithRecall) {
			RecallAllCharacters();
		} else if (IsLeadingFollowers()) {
			RemoveAllFollowers(true);
		} else {
			AddAllFollowersInRange(true);
		}
		GotToggleReset();
	}

	public virtual void GotToggleReset() {
		if (toggleResetEvent != null) {
			toggleResetEvent();
		}
	}

	protected void OpenCharacterMenu(CharacterMenu.Mode mode) {
		if (heroManager == null || heroManager.characterMenuPrefab == null || !IsControlledByPlayer()) {
			return;
		}
		if (_characterMenu == null) {
			GameObject go = Instantiate(heroManager.characterMenuPrefab) as GameObject;
			_characterMenu = go.GetComponent<CharacterMenu>();
		}
		StopMovement();
		_characterMenu.OpenMenu(this, mode, InputManager.S == null || InputManager.S.playerCount == 1);
	}

	public void OnCharacterMenuClosed() {
		TryResumeMovement();
	}

	/// <summary>
	/// Brings another hero to this one's side and makes it a follower.
	/// </summary>
	public void RecallCharacter(Hero character) {
		if (character == null || character == this || character.IsControlledByPlayer()) {
			return;
		}
		Vector3 pos = _transform.position;
		pos.x -= (int)direction * (heroManager != null ? heroManager.followerSpacing : 1f);
		character.SetPosition(pos);
		character.FaceDirection(direction);
		AddFollower(character, -1);
	}

	public void RecallAllCharacters() {
		if (heroManager == null) {
			return;
		}
		float minDistance = heroManager.minRecallDistance;
		foreach (Hero hero in heroManager.heroes) {
			if (hero == null || hero == this || hero.IsControlledByPlayer() || hero.heroStatus == PlayerStatus.FAINT) {
				continue;
			}
			if ((hero.transform.position - _transform.position).magnitude >= minDistance) {
				RecallCharacter(hero);
			} else {
				AddFollower(hero, -1);
			}
		}
		UpdatePortraits();
	}

	protected void UpdatePortraits() {
		if (MenuManager.S == null) {
			return;
		}
		TopBarUI topBar = MenuManager.S.GetTopBarUI();
		if (topBar != null && topBar.playerHealth != null) {
			topBar.playerHealth.UpdatePortraits();
		}
	}

	protected void ShowTutorialText(string textID) {
		if (string.IsNullOrEmpty(textID) || DialogController.S == null || MenuManager.S == null) {
			return;
		}
		string txt = DialogController.S.GetLocalizedText(textID);
		MenuManager.S.GetSubtitleUI().FadeInOutTutorialText(txt, GameManager.S.scrapNameDisplayTime);
	}

	#endregion

	#region Followers

	public bool IsFollowingOthers() {
		return _followHero != null;
	}

	public bool IsLeadingFollowers() {
		return _followers.Count > 0;
	}

	/// <summary>
	/// Makes follower follow this hero; index is its place in the line, -1 for the end.
	/// </summary>
	public void AddFollower(Hero follower, int index) {
		if (follower == null || follower == this || follower.IsControlledByPlayer() || _followers.Contains(follower)) {
			return;
		}
		// A hero that follows this one can't lead it.
		if (_followHero == follower) {
			StopFollowing();
		}
		follower.StopFollowing();
		follower.RemoveAllFollowers();
		follower._followHero = this;
		follower.gameObject.layer = Layers.PlayerIgnore;

		if (index < 0 || index > _followers.Count) {
			_followers.Add(follower);
		} else {
			_followers.Insert(index, follower);
		}
		UpdatePortraits();
	}

	public bool TryAddFollower(Buildable buildable) {
		if (buildable == null || _followingBuildables.Contains(buildable)) {
			return false;
		}
		_followingBuildables.RemoveAll(b => b == null);
		_followingBuildables.Add(buildable);
		return true;
	}

	public void StopFollowing() {
		_destination = null;
		_onReachDestination = null;

		if (_followHero == null) {
			return;
		}
		_followHero._followers.Remove(this);
		_followHero = null;
		_velocity.x = 0f;
		gameObject.layer = Layers.Player;
	}

	public void RemoveAllFollowers(bool playSound = false) {
		if (_followers.Count == 0) {
			return;
		}
		List<Hero> oldFollowers = new List<Hero>(_followers);
		foreach (Hero follower in oldFollowers) {
			if (follower != null) {
				follower.StopFollowing();
			}
		}
		_followers.Clear();
		ReturnFollowPointNodesToPool();

		if (playSound && heroManager != null && MusicManager.S != null) {
			MusicManager.S.PlayShot(heroManager.sfxWait, _transform.position);
		}
		UpdatePortraits();
	}

	/// <summary>
	/// Every hero no player controls, that isn't fainted and stands within the toggle distance
	/// (or anywhere when the distance is not limited), starts following this hero.
	/// </summary>
	public void AddAllFollowersInRange(bool playSound = false) {
		if (heroManager == null) {
			return;
		}
		bool added = false;
		foreach (Hero hero in heroManager.heroes) {
			if (hero == null || hero == this || hero.IsControlledByPlayer() || hero.isNPC
				|| hero.heroStatus == PlayerStatus.FAINT || hero.IsFollowingOthers()) {
				continue;
			}
			// toggleDistance is kept squared by HeroManager.
			if (heroManager.limitToggleDistance
				&& (hero.transform.position - _transform.position).sqrMagnitude > heroManager.toggleDistance) {
				continue;
			}
			AddFollower(hero, -1);
			added = true;
		}
		if (added && playSound && MusicManager.S != null) {
			MusicManager.S.PlayShot(heroManager.sfxFollow, _transform.position);
		}
	}

	/// <summary>
	/// Forgets the trail of points followers walk along, e.g. after a teleport.
	/// </summary>
	public void ReturnFollowPointNodesToPool() {
		_followPoints.Clear();
	}

	protected void RecordFollowPoint() {
		Vector3 pos = _transform.position;
		int count = _followPoints.Count;
		if (count == 0 || (pos - _followPoints[count - 1]).sqrMagnitude >= kFollowPointSpacing * kFollowPointSpacing) {
			_followPoints.Add(pos);
			if (_followPoints.Count > kMaxFollowPoints) {
				_followPoints.RemoveAt(0);
			}
		}
	}

	/// <summary>
	/// Where the follower at place index should stand: the point of the leader's trail that lies
	/// (index + 1) follower spacings behind the leader, or that far behind it when there is no
	/// trail yet.
	/// </summary>
	protected Vector3 GetFollowTarget(int index) {
		float spacing = heroManager != null ? heroManager.followerSpacing : 1.5f;
		float wanted = spacing * (index + 1);
		Vector3 leaderPos = _transform.position;

		float walked = 0f;
		Vector3 last = leaderPos;
		for (int i = _followPoints.Count - 1; i >= 0; i--) {
			Vector3 p = _followPoints[i];
			walked += Vector3.Distance(last, p);
			last = p;
			if (walked >= wanted) {
				return p;
			}
		}
		Vector3 behind = leaderPos;
		behind.x -= (int)direction * wanted;
		return walked > 0f && _followPoints.Count > 0 ? last : behind;
	}

	protected void UpdateFollowLeader() {
		if (_state != PlayerStatus.MOVING || isHeroMovementStop) {
			return;
		}
		int index = _followHero._followers.IndexOf(this);
		Vector3 target = _followHero.GetFollowTarget(index < 0 ? 0 : index);
		float dx = target.x - _transform.position.x;
		float spacing = heroManager != null ? heroManager.followerSpacing : 1.5f;

		// Close enough: stand still and face the way the leader faces.
		if (Mathf.Abs(dx) < spacing * 0.25f) {
			_velocity.x = 0f;
			FaceDirection(_followHero.direction);
			return;
		}
		Directions moveDirection = dx < 0 ? Directions.LEFT : Directions.RIGHT;
		FaceDirection(moveDirection);
		_velocity.x = (int)moveDirection * runSpeed;

		// A leader high above is reached with a jump.
		if (grounded && target.y - _transform.position.y > 1f) {
			Jump(jumpSpeed * _jumpSpeedRate);
		}
	}

	#endregion

	#region Destinations and position

	public void SetPosition(Vector3 position) {
		_transform.position = position;
		_velocity = Vector2.zero;
		if (rigidBody2D != null) {
			rigidBody2D.velocity = Vector2.zero;
		}
		ReturnFollowPointNodesToPool();
	}

	/// <summary>
	/// Walks the hero to destination, stopping offset short of it on the side it comes from, and
	/// calls onReachDestination on arrival. While walking, followTransform is the destination.
	/// </summary>
	public void SetDestination(Transform destination, float offset, System.Action onReachDestination = null) {
		_destination = destination;
		_destinationOffset = offset;
		_onReachDestination = onReachDestination;
		if (destination == null) {
			return;
		}
		ResetAnimations();
		if (rigidBody2D != null) {
			rigidBody2D.velocity = new Vector2(0f, rigidBody2D.velocity.y);
		}
		float dx = destination.position.x - _transform.position.x;
		if (Mathf.Abs(dx) > destinationReachDistance) {
			FaceDirection(dx < 0 ? Directions.LEFT : Directions.RIGHT);
		}
	}

	protected void UpdateWalkToDestination() {
		Vector3 pos = _transform.position;
		float side = Mathf.Sign(pos.x - _destination.position.x);
		float targetX = _destination.position.x + side * Mathf.Abs(_destinationOffset);
		float dx = targetX - pos.x;

		if (Mathf.Abs(dx) <= destinationReachDistance) {
			pos.x = targetX;
			_transform.position = pos;
			_velocity.x = 0f;
			if (rigidBody2D != null) {
				rigidBody2D.velocity = new Vector2(0f, rigidBody2D.velocity.y);
			}
			_destination = null;
			System.Action callback = _onReachDestination;
			_onReachDestination = null;
			if (callback != null) {
				callback();
			}
			return;
		}

		// A scripted walk moves the hero itself, at the cutscene walk speed.
		float speed = heroManager != null ? heroManager.cutsceneWalkSpeed : runSpeed;
		FaceDirection(dx < 0 ? Directions.LEFT : Directions.RIGHT);
		float step = speed * Time.deltaTime;
		pos.x = Mathf.Abs(dx) <= step ? targetX : pos.x + Mathf.Sign(dx) * step;
		_transform.position = pos;
		_velocity.x = (int)direction * speed;
	}

	public void TryUnparentFromDestroyedObject(Transform objectRoot) {
		if (objectRoot != null && _transform.parent != null && _transform.IsChildOf(objectRoot)) {
			_transform.SetParent(null, true);
		}
	}

	public void AttachEmote(GameObject emote) {
		Transform t = emote.transform;
		t.SetParent(emoteAnchor != null ? emoteAnchor : _transform, false);
		t.localPosition = emoteAnchor != null ? Vector3.zero : new Vector3(0f, 2.5f, 0f);
	}

	public void DisplayResourceAboveHead(GameObject resourceRoot) {
		if (heroManager == null || heroManager.resourceAboveHeadPrefab == null || resourceRoot == null) {
			return;
		}
		Vector3 pos = itemMenuPosition != null ? itemMenuPosition.position : _transform.position + Vector3.up * 2f;
		GameObject go = PoolManager.S.GetObject(heroManager.resourceAboveHeadPrefab, pos);
		go.transform.SetParent(_transform, true);

		SpriteRenderer source = resourceRoot.GetComponentInChildren<SpriteRenderer>();
		SpriteRenderer icon = go.GetComponentInChildren<SpriteRenderer>();
		if (source != null && icon != null) {
			icon.sprite = source.sprite;
		}
		PoolManager.S.ReturnToPoolAfterDelay(heroManager.resourceAboveHeadPrefab, go,
			heroManager.resourceHeadDuration + heroManager.resourceFadeDuration);
	}

	#endregion

	#region Movement

	/// <summary>
	/// Takes the move stick: x sets the run velocity (applied in FixedUpdate unless movement is
	/// stopped) and turns the hero, y holds down and raises the up pressed / released events.
	/// </summary>
	protected void UpdateInputAxis(float x, float y) {
		rawInputAxis = new Vector2(x, y);

		float thresholdY = InputManager.S != null ? InputManager.S.heroInputThresholdY : 0.7f;
		isHoldingDown = y < -thresholdY;

		bool upHeld = y > thresholdY;
		if (upHeld != _isUpHeld) {
			_isUpHeld = upHeld;
			if (upHeld) {
				if (UpInputPressedEvent != null) UpInputPressedEvent();
			} else {
				if (UpInputReleasedEvent != null) UpInputReleasedEvent();
			}
		}

		if (isGrabbingLedge) {
			_velocity.x = 0f;
			// Pressing down or away from the wall lets go.
			if (isHoldingDown || (Mathf.Abs(x) > inputDeadZone && Mathf.Sign(x) != (int)direction)) {
				ReleaseLedge();
			}
			return;
		}

		if (Mathf.Abs(x) <= inputDeadZone) {
			_velocity.x = 0f;
			return;
		}

		Directions inputDirection = x < 0 ? Directions.LEFT : Directions.RIGHT;
		if (inputDirection != direction && CanFlip()) {
			Flip();
			if (grounded) {
				TurnDust();
			}
		}
		_velocity.x = Mathf.Clamp(x, -1f, 1f) * runSpeed;
	}

	protected bool CanFlip() {
		if (isAttack || isStuckbySpiderWeb || isGrabbingLedge || _currentBubble != null) {
			return false;
		}
		// An aiming hero turns to aim even while it stands still.
		if (isHeroMovementStop && !_canFlipWhileStopped && !isAim) {
			return false;
		}
		return _state == PlayerStatus.MOVING || _state == PlayerStatus.ACTION;
	}

	/// <summary>
	/// Turns the hero around by mirroring its x scale.
	/// </summary>
	public void Flip() {
		direction = direction == Directions.LEFT ? Directions.RIGHT : Directions.LEFT;
		Vector3 scale = _transform.localScale;
		scale.x = Mathf.Abs(scale.x) * (int)direction;
		_transform.localScale = scale;
		if (flipEvent != null) {
			flipEvent();
		}
	}

	/// <summary>
	/// A jump press: leaves the ground only when grounded (a held ledge climbs up instead); the
	/// checkJumpEvent lets abilities add air jumps.
	/// </summary>
	protected void CheckJump() {
		if (isGrabbingLedge) {
			ClimbLedge();
			return;
		}
		if (!CanJump()) {
			return;
		}
		if (grounded) {
			Jump(jumpSpeed * _jumpSpeedRate);
		}
		if (checkJumpEvent != null) {
			checkJumpEvent();
		}
	}

	protected bool CanJump() {
		return !isStuckbySpiderWeb && _currentBubble == null && !isInstantDeath
			&& _state != PlayerStatus.FAINT && _state != PlayerStatus.GET_HIT && !IsItemState(_state);
	}

	public void Jump(float speed) {
		if (rigidBody2D == null) {
			return;
		}
		Vector2 velocity = rigidBody2D.velocity;
		velocity.y = speed;
		rigidBody2D.velocity = velocity;
		grounded = false;
		_jumpStartTime = Time.time;
		UpdateGroundedAnimation();
		if (anim != null) {
			anim.SetTrigger(kAnimTrigger_Jump);
		}
		PlayShot(heroAudio != null ? heroAudio.sfx_jump : null);
		if (heroManager != null) {
			PlayDust(heroManager.jumpDustPrefab);
		}
	}

	/// <summary>
	/// The ground probe: a thin box under the body collider against whatIsGround. Landing needs a
	/// body that is not rising, so the take-off frame does not count as a landing.
	/// </summary>
	protected void CheckGrounded() {
		bool wasGrounded = grounded;
		bool touching = IsTouchingGround();

		if (touching && !wasGrounded && rigidBody2D.velocity.y <= 0.01f) {
			grounded = true;
			Land();
		} else if (!touching && wasGrounded) {
			grounded = false;
			UpdateGroundedAnimation();
		}
	}

	protected bool IsTouchingGround() {
		Bounds bounds = bodyCollider != null ? bodyCollider.bounds : new Bounds(_transform.position, Vector3.one);
		Vector2 point = new Vector2(bounds.center.x, bounds.min.y - groundCheckDepth * 0.5f);
		Vector2 size = new Vector2(Mathf.Max(0.01f, bounds.size.x * 0.9f), groundCheckDepth);
		int count = Physics2D.OverlapBoxNonAlloc(point, size, 0f, s_overlapResults, whatIsGround);
		for (int i = 0; i < count; i++) {
			Collider2D c = s_overlapResults[i];
			if (c != null && !c.isTrigger && !c.transform.IsChildOf(_transform)) {
				return true;
			}
		}
		return false;
	}

	protected void Land() {
		UpdateGroundedAnimation();
		isAccelJump = false;
		// A down attack ends on the ground, and with it the aim it started from.
		if (_isDownAttack) {
			FinishDownAttack();
			if (!isAttack) {
				FinishAim();
			}
		}
		LandDust();
		PlayShot(heroAudio != null ? heroAudio.sfx_land : null);
		if (landEvent != null) {
			landEvent();
		}
	}

	protected void UpdateGroundedAnimation() {
		if (anim != null) {
			anim.SetBool(kAnimParam_Ground, grounded);
		}
	}

	public void LandDust() {
		if (heroManager != null) {
			PlayDust(heroManager.landDustPrefab);
		}
	}

	protected void TurnDust() {
		if (heroManager != null) {
			PlayDust(heroManager.turnDustPrefab);
		}
	}

	protected void PlayDust(GameObject dustPrefab) {
		if (dustPrefab != null && PoolManager.S != null) {
			PoolManager.S.TryPlayPooledEffect(dustPrefab, _transform.position);
		}
	}

	protected void PlayShot(string eventPath) {
		if (!string.IsNullOrEmpty(eventPath) && MusicManager.S != null) {
			MusicManager.S.PlayShot(eventPath, _transform.position);
		}
	}

	/// <summary>
	/// Stops the hero where it is. lookUp shows the look-up pose, stopVerticalVelocity also stops
	/// a fall or rise, canFlip lets the stick still turn the hero.
	/// </summary>
	public void StopMovement(bool lookUp, bool stopVerticalVelocity, bool canFlip) {
		isHeroMovementStop = true;
		_canFlipWhileStopped = canFlip;
		if (rigidBody2D != null) {
			Vector2 velocity = rigidBody2D.velocity;
			if (!_isSlidable) {
				velocity.x = 0f;
			}
			if (stopVerticalVelocity) {
				velocity.y = 0f;
			}
			rigidBody2D.velocity = velocity;
		}
		if (anim != null) {
			anim.SetFloat(kAnimParam_Speed, 0f);
			anim.SetBool(kAnimParam_LookUp, lookUp);
		}
	}

	public void StopMovement() {
		StopMovement(false, false, false);
	}

	/// <summary>
	/// Lets the stick move the hero again and, from an action, hit, revive or dialog, returns it
	/// to MOVING. Fainted heroes and item states keep their state.
	/// </summary>
	public void ResumeMovement() {
		isHeroMovementStop = false;
		_canFlipWhileStopped = false;
		SetIsKneeling(false);
		if (anim != null) {
			anim.SetBool(kAnimParam_LookUp, false);
		}
		if (_state != PlayerStatus.FAINT && !IsItemState(_state)) {
			SetState(PlayerStatus.MOVING);
		}
	}

	/// <summary>
	/// Resumes movement unless something still holds the hero: an ability, a web, a bubble, a hit
	/// or an ice slide.
	/// </summary>
	public bool TryResumeMovement() {
		if (!CanResumeMovement()) {
			return false;
		}
		ResumeMovement();
		return true;
	}

	protected bool CanResumeMovement() {
		if (isStuckbySpiderWeb || _currentBubble != null || isGetHit || _isSlidable || isInstantDeath) {
			return false;
		}
		if (_state == PlayerStatus.FAINT) {
			return false;
		}
		foreach (BaseHeroAbility ability in _subAbilities) {
			if (ability != null && !ability.CanResumeMovement()) {
				return false;
			}
		}
		return true;
	}

	public void CheckResumeMovement() {
		if (isHeroMovementStop) {
			TryResumeMovement();
		}
	}

	public void SetMovementOverride() {
		isHeroMovementOverride = true;
	}

	public void ResetMovementOverride() {
		isHeroMovementOverride = false;
	}

	public void SetVelocityX(float x) {
		_velocity.x = x;
		if (rigidBody2D != null) {
			rigidBody2D.velocity = new Vector2(x, rigidBody2D.velocity.y);
		}
	}

	/// <summary>
	/// Adds an outside force (recoil, block push, knockback) to the velocity; for responseTime the
	/// stick does not overwrite it.
	/// </summary>
	public void AddVelForce(Vector2 force) {
		if (rigidBody2D == null || force == Vector2.zero) {
			return;
		}
		rigidBody2D.velocity += force;
		_externalForceEndTime = Time.time + responseTime;
		if (force.y > 0f) {
			grounded = false;
			UpdateGroundedAnimation();
		}
	}

	/// <summary>
	/// A bounce pad sets the velocity along its axis (a zero component keeps the current one).
	/// </summary>
	public void GetBounce(Vector2 bounceForce) {
		if (rigidBody2D == null) {
			return;
		}
		Vector2 velocity = rigidBody2D.velocity;
		if (bounceForce.x != 0f) {
			velocity.x = bounceForce.x;
			_externalForceEndTime = Time.time + responseTime;
		}
		if (bounceForce.y != 0f) {
			velocity.y = bounceForce.y;
			if (bounceForce.y > 0f) {
				grounded = false;
				_jumpStartTime = Time.time;
				UpdateGroundedAnimation();
			}
		}
		rigidBody2D.velocity = velocity;
	}

	/// <summary>
	/// Scales the run speed from its inspector value (carrying, slowing effects, pushing).
	/// </summary>
	public void SetRunSpeedByRate(float rate) {
		runSpeed = _baseRunSpeed * rate;
	}

	public void ResetRunSpeed() {
		runSpeed = _baseRunSpeed;
	}

	public void SetJumpSpeedByRate(float rate) {
		_jumpSpeedRate = rate;
	}

	public void ResetJumpSpeed() {
		_jumpSpeedRate = 1f;
	}

	public void SetSlidable(bool slidable) {
		_isSlidable = slidable;
	}

	public void SetAnimatorSpeed(float speed) {
		if (anim != null) {
			anim.speed = speed;
		}
	}

	/// <summary>
	/// Ends a freeze or stun: the hero stops sliding and moves again.
	/// </summary>
	public void ResumeAction() {
		_isSlidable = false;
		TryResumeMovement();
	}

	/// <summary>
	/// A hero standing on a sinking switch rides it: it is parented to the switch until it steps
	/// off.
	/// </summary>
	public void SetSinkSwitch(MonoBehaviour sinkSwitch) {
		_sinkSwitch = sinkSwitch;
		if (sinkSwitch != null) {
			_transform.SetParent(sinkSwitch.transform, true);
		}
	}

	public void ResetSinkSwitch() {
		if (_sinkSwitch != null && _transform.parent == _sinkSwitch.transform) {
			_transform.SetParent(null, true);
		}
		_sinkSwitch = null;
	}
	protected MonoBehaviour _sinkSwitch;

	protected void SetIsKneeling(bool isKneeling) {
		if (anim != null) {
			anim.SetBool(kAnimParam_Kneel, isKneeling);
		}
	}

	#endregion

	#region Ledge

	public bool IsGrabbingLedge() {
		return isGrabbingLedge;
	}

	protected virtual bool CanGrabLedge() {
		return !grounded && _state == PlayerStatus.MOVING && !isAttack && !isAim
			&& !IsCarryingObject() && !isStuckbySpiderWeb && _currentBubble == null && !isHeroMovementOverride;
	}

	/// <summary>
	/// Falling while pushing into a wall whose top is between chest and head height grabs its
	/// edge.
	/// </summary>
	protected void TryGrabLedge() {
		if (isGrabbingLedge || bodyCollider == null || rigidBody2D.velocity.y > 0f || !CanGrabLedge()) {
			return;
		}
		if (Mathf.Abs(rawInputAxis.x) <= inputDeadZone || Mathf.Sign(rawInputAxis.x) != (int)direction) {
			return;
		}
		Bounds bounds = bodyCollider.bounds;
		Vector2 forward = new Vector2((int)direction, 0f);
		// The rays start just outside the body so they never hit the hero itself.
		float reach = 0.2f;
		float frontX = bounds.center.x + (int)direction * (bounds.extents.x + 0.01f);
		Vector2 chest = new Vector2(frontX, bounds.center.y + bounds.extents.y * 0.5f);
		Vector2 head = new Vector2(frontX, bounds.max.y + 0.1f);
		bool wallAtChest = Physics2D.Raycast(chest, forward, reach, whatIsGround);
		bool wallAtHead = Physics2D.Raycast(head, forward, reach, whatIsGround);
		if (wallAtChest && !wallAtHead) {
			isGrabbingLedge = true;
			rigidBody2D.velocity = Vector2.zero;
			_velocity.x = 0f;
			if (anim != null) anim.SetBool(kAnimParam_GrabLedge, true);
			if (heroManager != null) PlayShot(heroManager.sfxLedgeGrab);
			if (GrabLedgeEvent != null) {
				GrabLedgeEvent();
			}
		}
	}

	protected void ClimbLedge() {
		Bounds bounds = bodyCollider.bounds;
		Vector3 pos = _transform.position;
		// Up onto the ledge: a body height up and a body width forward.
		pos.y += bounds.size.y;
		pos.x += (int)direction * bounds.size.x;
		ReleaseLedge();
		SetPosition(pos);
		if (heroManager != null) PlayShot(heroManager.sfxLedgeClimb);
	}

	protected void ReleaseLedge() {
		isGrabbingLedge = false;
		if (anim != null) anim.SetBool(kAnimParam_GrabLedge, false);
	}

	#endregion

	#region Attack

	public virtual void Aim() {
		if (isAim) {
			return;
		}
		isAim = true;
		SetState(PlayerStatus.ACTION);
		if (anim != null) {
			anim.SetTrigger(kAnimTrigger_PrepAttack);
		}
		if (stopMovementWhileAiming && grounded) {
			StopMovement();
		}
	}

	public virtual void FinishAim() {
		if (!isAim) {
			return;
		}
		isAim = false;
		ResetCharge();
		if (currentWeapon != null) {
			currentWeapon.FinishFire();
		}
		TryResumeMovement();
	}

	public virtual void Charge() {
		if (stamina != null && currentWeapon != null && !stamina.tired) {
			stamina.OnCharge();
		}
	}

	protected void ResetCharge() {
		if (stamina != null) {
			stamina.ResetCharge();
		}
	}

	public virtual bool CanAttack() {
		return heroActionControll && currentWeapon != null && !isGrabbingLedge && !IsCarryingObject()
			&& !isStuckbySpiderWeb && !isInstantDeath
			&& (_state == PlayerStatus.MOVING || _state == PlayerStatus.ACTION);
	}

	/// <summary>
	/// Fires the equipped weapon with the charge built up while aiming, pays its stamina cost and
	/// starts the attack. Held down in the air, a hero that can down-attack does so instead.
	/// </summary>
	public void FireWeapon() {
		if (!CanAttack()) {
			return;
		}
		float curCharge = 0f;
		bool sweetSpot = false;
		if (stamina != null) {
			curCharge = stamina.curCharge;
			sweetSpot = stamina.sweetSpot;
			stamina.SpendStamina(currentWeapon.staminaAttackCost);
		}

		if (canDownAttack && !grounded && isHoldingDown && !_isDownAttack) {
			_isDownAttack = true;
			if (anim != null) anim.SetBool(kAnimParam_DownAttack, true);
		}

		currentWeapon.Fire(curCharge, sweetSpot);
		// Some weapons start the attack themselves in Fire; ExecuteAction ignores a second start.
		ExecuteAction();
	}

	public virtual void ExecuteAction() {
		if (isAttack) {
			return;
		}
		isAttack = true;
		if (anim != null) {
			anim.SetTrigger(kAnimTrigger_Action);
		}
		_fireThenFinishAttack = StartCoroutine(WaitThenFinishAttack());
		ResetCharge();
	}

	protected IEnumerator WaitThenFinishAttack() {
		yield return new WaitForSeconds(currentWeapon != null ? currentWeapon.normalFireRate : 0f);
		OnFireAnimationFinished();
		_fireThenFinishAttack = null;
		FinishAttack();
	}

	public virtual void FinishAttack() {
		if (!isAttack || _fireThenFinishAttack != null) {
			return;
		}
		isAttack = false;
		if (currentWeapon != null) {
			currentWeapon.FinishFire();
		}
		FinishAim();
	}

	/// <summary>
	/// Ends any attack at once: the weapon's effects are removed, the aim and charge are dropped.
	/// </summary>
	public void CancelAttack() {
		if (_fireThenFinishAttack != null) {
			StopCoroutine(_fireThenFinishAttack);
			_fireThenFinishAttack = null;
		}
		if (currentWeapon != null) {
			currentWeapon.CancelAttack();
		}
		if (anim != null) {
			anim.ResetTrigger(kAnimTrigger_Action);
			anim.ResetTrigger(kAnimTrigger_PrepAttack);
		}
		isAttack = false;
		isHoldingFire = false;
		if (_isDownAttack) {
			FinishDownAttack();
		}
		if (isAim) {
			FinishAim();
		}
		ResetCharge();
	}

	protected void OnFireAnimationFinished() {
		if (fireAnimationFinishedEvent != null) {
			fireAnimationFinishedEvent();
		}
	}

	protected void OnAttackInputUp() {
		if (attackInputUpEvent != null) {
			attackInputUpEvent();
		}
	}

	/// <summary>
	/// A down attack that hits an enemy bounces the hero up instead of hurting it.
	/// </summary>
	public bool TryDownAttackBounce(DestructibleDamage collisionDestruct) {
		if (!_isDownAttack || collisionDestruct == null || collisionDestruct.isInstantDeath) {
			return false;
		}
		Jump(jumpSpeed * downAttackBounceRate);
		return true;
	}

	public bool TryDownAttackBounce(GameObject target, float jumpSpeedMultiplier) {
		if (!_isDownAttack || target == null) {
			return false;
		}
		Jump(jumpSpeed * jumpSpeedMultiplier);
		return true;
	}

	protected void FinishDownAttack() {
		_isDownAttack = false;
		if (anim != null) anim.SetBool(kAnimParam_DownAttack, false);
	}

	public void AttackInvincible(float duration, bool flashColor) {
		if (destructibleHero == null || duration <= 0f) {
			return;
		}
		StartCoroutine(DoAttackInvincible(duration, flashColor));
	}

	protected IEnumerator DoAttackInvincible(float duration, bool flashColor) {
		destructibleHero.SetIsInvincible(true);
		Color originalColor = heroSprite != null ? heroSprite.color : Color.white;
		if (flashColor && heroSprite != null && heroManager != null) {
			heroSprite.color = heroManager.invincibleColor;
		}
		yield return new WaitForSeconds(duration);
		destructibleHero.SetIsInvincible(false);
		if (flashColor && heroSprite != null) {
			heroSprite.color = originalColor;
		}
	}

	#endregion

	#region Weapons

	/// <summary>
	/// Equips the weapon the save data says this hero has equipped.
	/// </summary>
	public void InitializeWeapon() {
		DataManager dataManager = DataManager.Instance;
		if (dataManager == null || dataManager.currentGameData == null
			|| dataManager.currentGameData.TryGetHeroSaveData(thisHeroType) == null) {
			// Without save data the hero keeps the weapon it was made with.
			return;
		}
		short weaponID = InventoryManager.GetEquippedWeaponID(thisHeroType);
		SetWeapon(weaponID);
	}

	/// <summary>
	/// Equips a weapon for now without changing the saved choice.
	/// </summary>
	protected void SetTemporaryWeapon(short weaponID) {
		SetWeapon(weaponID);
	}

	protected void SetWeapon(short weaponID) {
		Dictionary<short, InventoryItem> items = InventoryManager.GetItemIDToDataMap();
		InventoryItem item;
		if (!items.TryGetValue(weaponID, out item)) {
			Debug.LogWarning(name + ": no weapon with id " + weaponID);
			return;
		}
		WeaponData weaponData = item as WeaponData;
		if (weaponData == null || weaponData.prefab == null) {
			Debug.LogWarning(name + ": item " + weaponID + " is not a weapon with a prefab");
			return;
		}
		if (currentWeapon != null && currentWeapon.weaponData == weaponData) {
			return;
		}

		CancelAttack();
		if (currentWeapon != null) {
			Destroy(currentWeapon.gameObject);
		}

		GameObject weaponGO = Instantiate(weaponData.prefab) as GameObject;
		weaponGO.transform.SetParent(weaponAnchor != null ? weaponAnchor : _transform, false);
		currentWeapon = weaponGO.GetComponent<HeroWeapon>();
		if (currentWeapon == null) {
			Debug.LogWarning(name + ": weapon prefab " + weaponData.prefab.name + " has no HeroWeapon");
			return;
		}
		currentWeapon.weaponData = weaponData;
		OnWeaponChanged();
		SetHeroSpriteOrder(heroSprite != null ? heroSprite.sortingOrder : 0);
		UpdatePortraits();
	}

	protected void OnWeaponChanged() {
		currentWeapon.SetControlHero(this);

		weaponSpriteRenders = new List<SpriteRenderer>(currentWeapon.GetComponentsInChildren<SpriteRenderer>(true));
		_healTrigger = currentWeapon.GetComponentInChildren<HealTrigger>();

		_currentWeaponType = WeaponTypes.NONE;
		if (currentWeapon.ammoPrefab != null) {
			DestructibleDamage damage = currentWeapon.ammoPrefab.GetComponentInChildren<DestructibleDamage>();
			if (damage != null) {
				_currentWeaponType = damage.weaponType;
			}
		}
		if (_healTrigger == null && currentWeapon.ammoPrefab != null) {
			_healTrigger = currentWeapon.ammoPrefab.GetComponentInChildren<HealTrigger>();
		}
	}

	/// <summary>
	/// Equips the next unlocked weapon of this hero and saves the choice.
	/// </summary>
	protected void SwitchWeapon() {
		if (isAttack || isAim || _state != PlayerStatus.MOVING) {
			return;
		}
		List<short> weaponIDs = InventoryManager.GetUnlockedWeaponIDs(thisHeroType);
		if (weaponIDs.Count < 2) {
			if (heroManager != null) {
				ShowTutorialText(heroManager.cantSwitchWeaponTextID);
			}
			return;
		}
		short currentID = InventoryManager.GetEquippedWeaponID(thisHeroType);
		int index = weaponIDs.IndexOf(currentID);
		short nextID = weaponIDs[(index + 1) % weaponIDs.Count];
		InventoryManager.SetEquippedWeapon(thisHeroType, nextID);
		SetWeapon(nextID);
		if (heroManager != null) {
			PlayShot(heroManager.sfxSwitchWeapon);
		}
	}

	public SpriteRenderer GetActiveWeaponSpriteRenderer() {
		foreach (SpriteRenderer sr in weaponSpriteRenders) {
			if (sr != null && sr.enabled && sr.gameObject.activeInHierarchy) {
				return sr;
			}
		}
		return null;
	}

	public virtual void SetHeroSpriteOrder(int newOrder) {
		if (heroSprite != null) {
			heroSprite.sortingOrder = newOrder;
		}
		foreach (SpriteRenderer sr in weaponSpriteRenders) {
			if (sr != null) {
				sr.sortingOrder = newOrder + 1;
			}
		}
	}

	protected virtual float GetDistanceToClosestNonEnemyTarget(Vector2 heroPosition) {
		if (heroManager == null || heroTrigger == null || heroTrigger.collider == null) {
			return float.MaxValue;
		}
		return heroManager.GetDistanceToClosestNonEnemyTarget(heroPosition, heroTrigger.collider, _currentWeaponType, _healTrigger);
	}

	#endregion

	#region Skills

	/// <summary>
	/// Activates this hero's default abilities and the sub-abilities of its unlocked skills, each
	/// as its own copy of the ability asset.
	/// </summary>
	public virtual void InitializeSkills() {
		ClearSkills();

		foreach (BaseHeroAbility ability in defaultAbilities) {
			if (ability != null) {
				ActivateAbility(ability);
			}
		}

		if (DataManager.Instance != null && DataManager.Instance.currentGameData != null && heroData != null) {
			Dictionary<short, SkillData> skillMap = InventoryManager.GetSkillIDToDataMap();
			foreach (short skillID in InventoryManager.GetUnlockedSkillIDs(thisHeroType)) {
				SkillData skill;
				if (!skillMap.TryGetValue(skillID, out skill)) {
					continue;
				}
				SubAbilitySkill subAbilitySkill = skill as SubAbilitySkill;
				if (subAbilitySkill != null && subAbilitySkill.heroAbility != null) {
					ActivateAbility(subAbilitySkill.heroAbility);
				}
			}
		}

		if (skillsUpdatedEvent != null) {
			skillsUpdatedEvent();
		}
	}

	protected void ActivateAbility(BaseHeroAbility abilityAsset) {
		BaseHeroAbility ability = Instantiate(abilityAsset);
		ability.Activate(this);
		// An ability that refuses this hero (e.g. Bart-only) holds no hero and is dropped.
		if (ability.hero == this) {
			_subAbilities.Add(ability);
		}
	}

	protected virtual void ClearSkills() {
		foreach (BaseHeroAbility ability in _subAbilities) {
			if (ability != null && ability.hero != null) {
				ability.Deactivate();
			}
		}
		_subAbilities.Clear();
	}

	protected void OnSubAbilityInputDown() {
		if (heroManager != null && Time.time - _lastSubAbilityTime < heroManager.subAbilityCooldown) {
			return;
		}
		if (isStuckbySpiderWeb || IsCarryingObject() || isGrabbingLedge) {
			return;
		}
		_lastSubAbilityTime = Time.time;
		if (subAbilityInputDownEvent != null) {
			subAbilityInputDownEvent();
		}
	}

	protected void OnSubAbilityInputUp() {
		if (subAbilityInputUpEvent != null) {
			subAbilityInputUpEvent();
		}
	}

	public void RunoutStamina() {
		if (outOfStaminaEvent != null) {
			outOfStaminaEvent();
		}
	}

	#endregion

	#region Damage, faint and revive

	/// <summary>
	/// A hit: knocks the hero back, takes the damage from the shared or own health and makes it
	/// invincible for a moment; health at zero faints it. An instant death respawns it at its
	/// revive point.
	/// </summary>
	public virtual void ApplyDamage(ImpactSet impactSet) {
		if (_state == PlayerStatus.FAINT || isInstantDeath || _isRespawning || impactSet == null) {
			return;
		}

		if (impactSet.instantDeath) {
			StartCoroutine(DoInstantDeath(impactSet));
			return;
		}

		StopAllActions(false);
		if (isAim) {
			FinishAim();
		}
		isGetHit = true;
		SetState(PlayerStatus.GET_HIT);
		if (anim != null) {
			anim.SetTrigger(kAnimTrigger_GetHit);
		}
		PlayShot(heroAudio != null ? heroAudio.sfx_getHit : null);
		if (knockBackEvent != null) {
			knockBackEvent();
		}
		if (rigidBody2D != null) {
			rigidBody2D.velocity = Vector2.zero;
		}
		AddVelForce(impactSet.force);

		TakeHealth(impactSet.damage);
		if (_state == PlayerStatus.FAINT) {
			isGetHit = false;
			return;
		}

		if (destructibleHero != null) {
			destructibleHero.SetTemporaryInvincibility();
		}
		StartCoroutine(RecoverFromHit());
	}

	protected IEnumerator RecoverFromHit() {
		yield return new WaitForSeconds(hitRecoverTime);
		isGetHit = false;
		if (_state == PlayerStatus.GET_HIT) {
			SetState(PlayerStatus.MOVING);
			TryResumeMovement();
		}
	}

	protected IEnumerator DoInstantDeath(ImpactSet impactSet) {
		// The impact set may be reused by its sender, so its damage is read now.
		int damage = impactSet.damage;
		isInstantDeath = true;
		_isRespawning = true;
		StopAllActions(true);
		StopMovement();
		if (anim != null) {
			anim.SetTrigger(kAnimTrigger_GetHit);
		}
		yield return new WaitForSeconds(heroManager != null ? heroManager.instantDeathDuration : 1f);

		if (_revivePoint != null) {
			SetPosition(_revivePoint.position);
		}
		isInstantDeath = false;
		_isRespawning = false;
		ResumeMovement();
		// The damage comes after the respawn, so a hero that faints from it faints at the revive
		// point.
		TakeHealth(damage);
		if (_state != PlayerStatus.FAINT && destructibleHero != null) {
			destructibleHero.SetTemporaryInvincibility();
		}
	}

	/// <summary>
	/// Damage from an element effect (burning and so on): health only, no knockback.
	/// </summary>
	public void GetEffectDamage(int damage) {
		if (_state == PlayerStatus.FAINT || isInstantDeath) {
			return;
		}
		TakeHealth(damage);
	}

	protected void TakeHealth(int damage) {
		if (damage <= 0) {
			return;
		}
		if (heroManager != null && heroManager.isHeroHealthShared && heroManager.sharedHealth != null) {
			// Shared health at zero faints every hero through OnSharedHealthDepleted.
			heroManager.AddSharedHealth(this, -damage);
		} else {
			Health health = GetOwnHealth();
			health.AddHP(-damage);
			if (health.currHP <= 0) {
				Faint();
			}
		}
	}

	protected Health GetOwnHealth() {
		if (_health == null) {
			_health = GetComponent<Health>();
			if (_health == null) {
				_health = gameObject.AddComponent<Health>();
				_health.SetHP(_health.maxHP);
			}
		}
		return _health;
	}

	public void SetHeroHp(int hpToAdd) {
		if (heroManager != null && heroManager.isHeroHealthShared && heroManager.sharedHealth != null) {
			heroManager.AddSharedHealth(this, hpToAdd);
		} else {
			GetOwnHealth().AddHP(hpToAdd);
		}
	}

	public bool CheckHeroFullHealth() {
		if (heroManager != null && heroManager.isHeroHealthShared && heroManager.sharedHealth != null) {
			return heroManager.sharedHealth.IsMaxHealth();
		}
		return GetOwnHealth().IsMaxHealth();
	}

	public void OnSharedHealthDepleted() {
		Faint();
	}

	/// <summary>
	/// The hero drops: every action stops, followers scatter, and it lies fainted until a partner
	/// revives it (holding attack next to it fills its stamina, see HeroStamina.UpdateDying).
	/// </summary>
	protected virtual void Faint() {
		if (_state == PlayerStatus.FAINT) {
			return;
		}
		StopAllActions(true);
		isGetHit = false;
		isHealed = false;
		SetState(PlayerStatus.FAINT);
		StopMovement();
		_velocity = Vector2.zero;
		RemoveAllFollowers();
		StopFollowing();
		if (anim != null) {
			anim.SetBool(kAnimParam_Faint, true);
		}
		if (stamina != null) {
			stamina.OnFaint();
		}
		PlayShot(heroAudio != null ? heroAudio.sfx_faint : null);
		if (faintEvent != null) {
			faintEvent();
		}
		if (heroManager != null) {
			StartCoroutine(NotifyFaint());
		}
	}

	// HeroManager hears of the faint once the hero is down, a frame later, so the listeners of
	// HeroesFaintedEvent (raised after every hero of a shared health has fainted) end the game first.
	IEnumerator NotifyFaint() {
		yield return null;
		if (_state == PlayerStatus.FAINT) {
			heroManager.HeroFaint(this);
		}
	}

	/// <summary>
	/// Called on the fainted hero while a partner holds the revive.
	/// </summary>
	public void SetReviving(bool reviving) {
		if (_state != PlayerStatus.FAINT) {
			isHealed = false;
			return;
		}
		isHealed = reviving;
		if (stamina != null && reviving) {
			stamina.OnReviveStart();
		}
	}

	/// <summary>
	/// Gets the hero up with one heart of health (all of it if less), ready to move.
	/// </summary>
	public void Revive() {
		bool wasFainted = _state == PlayerStatus.FAINT;
		isHealed = false;
		isGetHit = false;
		if (anim != null) {
			anim.SetBool(kAnimParam_Faint, false);
		}
		if (wasFainted) {
			_state = PlayerStatus.MOVING;
			if (heroManager != null && heroManager.isHeroHealthShared && heroManager.sharedHealth != null) {
				if (heroManager.sharedHealth.currHP <= 0) {
					heroManager.AddSharedHealth(this, HeroGUI.kHealthPerHeart);
				}
			} else {
				Health health = GetOwnHealth();
				health.SetHP(Mathf.Min(health.maxHP, HeroGUI.kHealthPerHeart));
			}
			if (stamina != null) {
				stamina.OnReviveComplete();
			}
		}
		ResumeMovement();
		if (destructibleHero != null) {
			destructibleHero.SetTemporaryInvincibility(false);
		}
	}

	/// <summary>
	/// Creates the hero's own health when health is not shared (HeroManager calls this right
	/// after spawning the hero).
	/// </summary>
	public void InitializeHeroGUI() {
		HeroManager hm = HeroManager.S;
		if (hm != null && hm.isHeroHealthShared) {
			return;
		}
		Health health = GetOwnHealth();
		if (DataManager.Instance != null && DataManager.Instance.currentGameData != null) {
			health.maxHP = DataManager.Instance.currentGameData.totalHearts * HeroGUI.kHealthPerHeart;
		}
		health.SetHP(health.maxHP);
	}

	#endregion

	#region Actions and cutscenes

	/// <summary>
	/// Drops whatever the hero is doing: attack, charge, carried object, menus and, with
	/// endTriggerObjectControl, control of a trigger object.
	/// </summary>
	protected virtual void StopAllActions(bool endTriggerObjectControl) {
		if (_fireThenFinishAttack != null) {
			StopCoroutine(_fireThenFinishAttack);
			_fireThenFinishAttack = null;
		}
		if (isAttack && currentWeapon != null) {
			currentWeapon.CancelAttack();
		}
		isAttack = false;
		isHoldingFire = false;
		isAccelJump = false;
		isAbleThrowObject = false;
		if (_isDownAttack) {
			FinishDownAttack();
		}
		ResetCharge();
		SetIsKneeling(false);

		if (IsCarryingObject()) {
			pickupThrowAbility.PutDownObject();
		}
		if (passiveHero != null) {
			passiveHero.SetReviving(false);
		}
		if (isGrabbingLedge) {
			ReleaseLedge();
		}

		if (endTriggerObjectControl && _state == PlayerStatus.ITEM_CONTROL && triggerObject != null) {
			triggerObject.EndControl();
		}
		if (_state == PlayerStatus.ITEM_MENU || _state == PlayerStatus.ITEM_BUILDING || _state == PlayerStatus.ITEM_MOVE
			|| _state == PlayerStatus.REVIVING || _state == PlayerStatus.ACTION) {
			SetState(PlayerStatus.MOVING);
		}
		if (IsCharacterMenuOpen()) {
			_characterMenu.CloseMenu();
		}
		_velocity = Vector2.zero;
	}

	/// <summary>
	/// A cutscene starts; in a dialogue cutscene (endTriggerObjectControl) the hero waits in
	/// IN_DIALOG until HeroManager resumes it.
	/// </summary>
	public virtual void OnCutsceneStarted(bool endTriggerObjectControl) {
		StopAllActions(endTriggerObjectControl);
		// The aim ends before the state is set, since ending it resumes movement.
		if (isAim) {
			FinishAim();
		}
		StopMovement();
		if (endTriggerObjectControl && _state != PlayerStatus.FAINT && _state != PlayerStatus.ITEM_CONTROL) {
			SetState(PlayerStatus.IN_DIALOG);
		}
	}

	public void OnCutsceneEnded(bool wasDialogCutscene) {
		StopConvoAnimations();
		// Undoes the stop of OnCutsceneStarted (a fainted hero stays down).
		TryResumeMovement();
	}

	public void SetConvoAnimation(bool isConversationAnimation) {
		if (anim != null) {
			anim.SetBool(kAnimParam_Convo, isConversationAnimation);
		}
	}

	public void StopConvoAnimations() {
		if (anim != null) {
			anim.SetBool(kAnimParam_Convo, false);
			anim.SetBool("Sit", false);
			anim.SetBool("Think", false);
			anim.SetBool("Laugh", false);
		}
	}

	#endregion

	#region Trigger objects, pushing and carrying

	public TriggeredObject GetTriggerObject() {
		return triggerObject;
	}

	public void SetTriggerObject(TriggeredObject newTriggerObject) {
		triggerObject = newTriggerObject;
	}

	public bool CanTriggerObject(TriggeredObject targetObject) {
		if (targetObject == null || !IsControlledByPlayer()) {
			return false;
		}
		if (targetObject.lockHeroType != HeroTypes.NONE && targetObject.lockHeroType != thisHeroType) {
			return false;
		}
		if (_state == PlayerStatus.ITEM_CONTROL || IsCarryingObject()) {
			return false;
		}
		return _state == PlayerStatus.MOVING || _state == PlayerStatus.ACTION;
	}

	/// <summary>
	/// The hero takes control of its trigger object (a turret, a lever...): it stops, optionally
	/// steps to the object, and its input goes to the object until StopControl.
	/// </summary>
	public void StartControl(bool moveHeroToTrigger) {
		StopAllActions(false);
		SetState(PlayerStatus.ITEM_CONTROL);
		StopMovement();
		_velocity = Vector2.zero;
		if (moveHeroToTrigger && triggerObject != null) {
			Transform anchor = triggerObject.spriteAnchor != null ? triggerObject.spriteAnchor : triggerObject.transform;
			Vector3 pos = _transform.position;
			pos.x = anchor.position.x;
			SetPosition(pos);
			if (triggerObject.lockDirection == Directions.LEFT || triggerObject.lockDirection == Directions.RIGHT) {
				FaceDirection(triggerObject.lockDirection);
			}
		}
	}

	public void StopControl() {
		if (_state == PlayerStatus.ITEM_CONTROL) {
			SetState(PlayerStatus.MOVING);
		}
		TryResumeMovement();
	}

	public void ExitTriggerObject() {
		if (_state == PlayerStatus.ITEM_CONTROL) {
			StopControl();
		}
	}

	/// <summary>
	/// The loose object (or partner) next to the hero. A fainted partner found this way is the one
	/// the attack button revives.
	/// </summary>
	public void SetPassiveObject(GameObject passiveObject) {
		_passiveObject = passiveObject;
		Hero otherHero = passiveObject != null ? passiveObject.GetComponent<Hero>() : null;
		if (otherHero != null && otherHero != this) {
			passiveHero = otherHero;
		} else if (passiveObject == null && _state != PlayerStatus.REVIVING) {
			passiveHero = null;
		}
	}

	protected virtual bool CanPush() {
		return grounded && _state == PlayerStatus.MOVING && !isAttack && !isAim && !IsCarryingObject();
	}

	public void SetPushGameObject(GameObject pushObject) {
		if (pushObject != null && !CanPush()) {
			pushObject = null;
		}
		_pushGameObject = pushObject;
		if (anim != null) {
			anim.SetBool(kAnimParam_Push, pushObject != null);
		}
	}

	public bool IsCarryingObject() {
		return pickupThrowAbility != null && pickupThrowAbility.hero == this && pickupThrowAbility.IsCarryingObject();
	}

	public bool CanPickupObject(bool isHeavyObject) {
		if (pickupThrowAbility == null || IsCarryingObject() || !grounded) {
			return false;
		}
		if (isHeavyObject && !canLiftHeavyObjects) {
			return false;
		}
		return _state == PlayerStatus.MOVING && !isAttack && !isAim && !isGrabbingLedge;
	}

	public void PickUpObject(GameObject targetObject) {
		if (pickupThrowAbility != null) {
			pickupThrowAbility.PickUpObject(targetObject);
		}
	}

	public void PickupReset() {
		if (pickupThrowAbility != null) {
			pickupThrowAbility.PickupReset();
		}
	}

	/// <summary>
	/// Event of the throw clip (HeroBart sets its Throw trigger on attack): lets the carried object fly.
	/// </summary>
	public void ThrowObject() {
		if (IsCarryingObject()) {
			pickupThrowAbility.ThrowObject();
		}
	}

	#endregion

	#region Spider web, bubbles and wind

	public void EnterSpiderWeb(ISpiderWeb spiderWeb) {
		StopAllActions(false);
		isStuckbySpiderWeb = true;
		_spiderWeb = spiderWeb;
		StopMovement();
		if (enterSpiderWebEvent != null) {
			enterSpiderWebEvent();
		}
	}

	/// <summary>
	/// A jump or attack press while stuck struggles; the web says when it lets go.
	/// </summary>
	protected void TryBreakSpiderWeb() {
		if (_spiderWeb == null) {
			if (destructibleHero != null) {
				destructibleHero.ExitSpiderWeb();
			} else {
				ExitSpiderWeb();
			}
			return;
		}
		if (_spiderWeb.ObjectStruggle()) {
			if (destructibleHero != null) {
				destructibleHero.ExitSpiderWeb();
			} else {
				ExitSpiderWeb();
			}
		}
	}

	public void ExitSpiderWeb() {
		if (!isStuckbySpiderWeb) {
			return;
		}
		isStuckbySpiderWeb = false;
		ISpiderWeb web = _spiderWeb;
		_spiderWeb = null;
		if (web != null) {
			web.ReleaseObject();
		}
		TryResumeMovement();
	}

	public void EnterBubble(SnowflyBubble targetBubble) {
		StopAllActions(false);
		_currentBubble = targetBubble;
		StopMovement();
	}

	public void ExitBubble() {
		_currentBubble = null;
		TryResumeMovement();
	}

	/// <summary>
	/// Breaks the bubble holding the hero, if any.
	/// </summary>
	public void TryPopBubble() {
		if (_currentBubble != null) {
			SnowflyBubble bubble = _currentBubble;
			bubble.GetDamage(null);
			_currentBubble = null;
		}
	}

	public void EnterWindField(WindField enterWindField) {
		if (enterWindField != null && !_windFields.Contains(enterWindField)) {
			_windFields.Add(enterWindField);
		}
	}

	public void ExitWindField(WindField exitWindField) {
		_windFields.Remove(exitWindField);
	}

	protected Vector2 GetWindForce() {
		Vector2 force = Vector2.zero;
		for (int i = _windFields.Count - 1; i >= 0; i--) {
			WindField field = _windFields[i];
			if (field == null) {
				_windFields.RemoveAt(i);
				continue;
			}
			force += field.GetWindForceAtCurrPos(_transform.position);
		}
		return force;
	}

	#endregion

	#region Item menu, building and recycling

	/// <summary>
	/// The build button opens the item menu of a grounded, idle hero; at a trigger object that
	/// listens for the same button, the press is left to the object.
	/// </summary>
	protected void OnBuildInputDown(BuildType buildType) {
		if (!heroBuildControll || !grounded || _state != PlayerStatus.MOVING || !CanOpenItemMenu()
			|| (triggerObject != null && InputManager.S.triggerAction == InputActionID.Build)) {
			return;
		}
		if (heroManager == null || heroManager.itemMenuPrefab == null) {
			return;
		}
		if (_itemMenu == null) {
			GameObject go = Instantiate(heroManager.itemMenuPrefab) as GameObject;
			_itemMenu = go.GetComponent<HeroSelectingMenu>();
		}
		StopMovement();
		_velocity = Vector2.zero;
		SetState(PlayerStatus.ITEM_MENU);
		_itemMenu.OpenItemMenu(this);
	}

	protected virtual bool CanOpenItemMenu() {
		return heroBuildControll && grounded && !isAttack && !isAim && !IsCarryingObject()
			&& !isGrabbingLedge && !isStuckbySpiderWeb && _currentBubble == null;
	}

	/// <summary>
	/// Input while the item menu is open: the stick moves the selection, releasing build (or
	/// pressing attack) takes the selected item to the build area, jump closes the menu.
	/// </summary>
	protected void HandleUpdateMessage_ItemMenu(GameMessage msg) {
		switch (msg.mType) {
		case MessageTypes.INPUT_AXIS:
			GameInputMessage inputMsg = msg as GameInputMessage;
			if (inputMsg != null && _itemMenu != null) {
				_itemMenu.ItemMenuMove(inputMsg.analog, heroAudio);
			}
			break;
		case MessageTypes.INPUT_BUILD_UP:
		case MessageTypes.INPUT_ATTACK_DOWN:
			SelectItemFromMenu();
			break;
		case MessageTypes.INPUT_JUMP_DOWN:
		case MessageTypes.INPUT_CANCEL:
			SetState(PlayerStatus.MOVING);
			ResumeMovement();
			break;
		}
	}

	protected void SelectItemFromMenu() {
		SkillData skill = _itemMenu != null ? _itemMenu.GetSelectedSkill() : null;
		PlaceItemSkill placeItem = skill as PlaceItemSkill;
		if (placeItem == null) {
			SetState(PlayerStatus.MOVING);
			ResumeMovement();
			return;
		}
		SetState(PlayerStatus.MOVING);
		StartBuildArea(placeItem);
	}

	public void UpdateSelectedItem(int slotNum) {
		if (_itemMenu != null) {
			_itemMenu.UpdateSelectedItem(slotNum);
		}
	}

	/// <summary>
	/// Shows the build grid in front of the hero with item's preview on it.
	/// </summary>
	protected void StartBuildArea(PlaceItemSkill item) {
		if (heroManager == null || heroManager.buildAreaPrefab == null) {
			return;
		}
		if (_buildArea == null) {
			GameObject go = Instantiate(heroManager.buildAreaPrefab) as GameObject;
			_buildArea = go.GetComponent<HeroBuildArea>();
		}
		_buildItem = item;
		StopMovement();
		SetState(PlayerStatus.ITEM_BUILDING);

		int size = currentWeapon != null ? currentWeapon.buildAreaSize : 3;
		_buildArea.SetGridSize(size);
		// The grid starts one tile in front of the hero, at its feet.
		Vector3 origin = _transform.position;
		if (bodyCollider != null) {
			origin.y = bodyCollider.bounds.min.y;
		}
		origin.x += direction == Directions.LEFT ? -size : 1f;
		_buildArea.transform.position = origin;
		_buildArea.SetItemPreviewPosition(new Vector2(direction == Directions.LEFT ? size - 1 : 0, 0));

		_buildArea.Show(this, direction);
		_buildArea.SetItem(item, item.requiredItems, false, true);
		_fusionItem = null;
		CheckBuildArea(false);
	}

	public void CheckBuildArea(bool ignoreCantBuildAreas) {
		if (_buildArea == null || _buildItem == null) {
			return;
		}
		List<ItemCost> costs = _buildItem.requiredItems;
		_buildArea.UpdateCanAffordItem(costs);
		_buildArea.UpdateValidTilePositions(false, ignoreCantBuildAreas, whatIsGround);
		// Previewed over a placed item it fuses with, the preview shows the fusion result.
		PlaceItemSkill fusionItem = FindFusionAtPreview(out _fusionTarget);
		if (fusionItem != _fusionItem) {
			_fusionItem = fusionItem;
			_buildArea.SetItem(fusionItem != null ? fusionItem : _buildItem, costs, fusionItem != null, true);
		}
		_buildArea.UpdateBuildAreaSubtitle(_buildArea.GetTilePositionState(), fusionItem != null ? fusionItem : _buildItem, costs);
	}

	/// <summary>
	/// The fusion result of the build item with a built item registered for recycling or fusion
	/// on the previewed tile, or null.
	/// </summary>
	protected PlaceItemSkill FindFusionAtPreview(out GameObject target) {
		target = null;
		if (!DataManager.isFusionEnabled || DestructWaitingList.S == null) {
			return null;
		}
		Dictionary<short, SkillData> idToDataMap = InventoryManager.GetSkillIDToDataMap();
		foreach (GameObject placed in DestructWaitingList.S.GetObjectsInRange(_buildArea.GetItemPosition(), 0.5f)) {
			Buildable buildable = placed.GetComponent<Buildable>();
			SkillData placedSkill;
			if (buildable != null && buildable.state == BuildableState.Built && idToDataMap.TryGetValue(buildable.skillID, out placedSkill)) {
				PlaceItemSkill result = heroManager.GetFusionResult(_buildItem, placedSkill);
				if (result != null) {
					target = placed;
					return result;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Places the previewed item: it must stand on a valid tile, be under its limit and be paid
	/// for. The costs are taken, the item is spawned and counted as placed by this hero.
	/// </summary>
	public void BuildItem() {
		if (_state != PlayerStatus.ITEM_BUILDING || _buildArea == null || _buildItem == null) {
			return;
		}
		// Over a placed item it fuses with, the fusion result is built from the two; only the build
		// item is paid, as the placed one was paid already (recycling refunds both).
		GameObject fusionTarget = _fusionItem != null ? _fusionTarget : null;
		PlaceItemSkill item = fusionTarget != null ? _fusionItem : _buildItem;
		List<ItemCost> costs = _buildItem.requiredItems;
		bool underLimit = item.itemLimit <= 0 || GetPlacedItemCount(item.id) < item.itemLimit;
		if (!_buildArea.IsItemInValidPosition() || !underLimit || !_buildArea.CheckBuildItemCost(costs, true)) {
			if (MusicManager.S != null) {
				MusicManager.S.PlayShot(MusicManager.S.sfx_invalid);
			}
			return;
		}

		foreach (ItemCost cost in costs) {
			GameManager.S.AddResourceAmount(cost.itemCostType, -cost.itemCostAmount);
		}

		GameObject prefab = item.GetPrefab();
		if (prefab != null) {
			GameObject built = Instantiate(prefab, _buildArea.GetItemPosition(), Quaternion.identity) as GameObject;
			if (_buildArea.itemDirection == Directions.LEFT) {
				Vector3 scale = built.transform.localScale;
				scale.x = -Mathf.Abs(scale.x);
				built.transform.localScale = scale;
			}
			Buildable buildable = built.GetComponent<Buildable>();
			if (buildable != null) {
				buildable.Initialize(this, item.id, item.GetItemLevel());
				// A state before Start tells it from an item placed in the level; Start makes it Built.
				buildable.SetState(BuildableState.GHOST);
			}
			IncrementPlacedItem(item.id);
			Singleton<MetricsManager>.Instance.metricSet.structuresBuilt++;
			if (fusionTarget != null) {
				fusionTarget.GetComponent<Buildable>().SetState(BuildableState.Fusion);
				StartCoroutine(_buildArea.DoFusionSequence(built, fusionTarget, item.fusionDuration));
				Singleton<MetricsManager>.Instance.metricSet.structuresFused++;
			}
		}

		SetState(PlayerStatus.MOVING);
		ResumeMovement();
	}

	public int GetPlacedItemCount(short skillID) {
		int count;
		return _placedItemCounts.TryGetValue(skillID, out count) ? count : 0;
	}

	public void IncrementPlacedItem(short skillID) {
		_placedItemCounts[skillID] = GetPlacedItemCount(skillID) + 1;
	}

	public void DecrementPlacedItem(short skillID) {
		int count = GetPlacedItemCount(skillID);
		if (count > 0) {
			_placedItemCounts[skillID] = count - 1;
		}
	}

	/// <summary>
	/// After the recycle press gathered the buildings in range: picks the closest, or goes back to
	/// MOVING when there is none.
	/// </summary>
	protected void CheckDestructBuilding() {
		if (destructList == null) {
			destructList = new List<GameObject>();
		}
		destructList.RemoveAll(go => go == null);
		if (destructList.Count == 0) {
			if (MusicManager.S != null) {
				MusicManager.S.PlayShot(MusicManager.S.sfx_invalid);
			}
			SetState(PlayerStatus.MOVING);
			return;
		}

		StopMovement();
		_velocity = Vector2.zero;
		Vector3 pos = _transform.position;
		destructList.Sort((a, b) => (a.transform.position - pos).sqrMagnitude.CompareTo((b.transform.position - pos).sqrMagnitude));
		_destructIndex = 0;
		ShowDestructIcon();
	}

	/// <summary>
	/// ITEM_MOVE input, read straight from the player: left / right picks another building,
	/// attack or build recycles the picked one, jump or cancel gives up.
	/// </summary>
	protected void UpdateDestructSelection() {
		InputManager input = InputManager.S;
		if (input == null || _playerIndex < 0) {
			return;
		}
		destructList.RemoveAll(go => go == null);
		if (destructList.Count == 0) {
			SetState(PlayerStatus.MOVING);
			ResumeMovement();
			return;
		}

		if (input.GetButtonDown(InputActionID.Attack, _playerIndex) || input.GetButtonDown(InputActionID.Build, _playerIndex)) {
			GameObject target = destructList[Mathf.Clamp(_destructIndex, 0, destructList.Count - 1)];
			DestructibleBuilding building = target.GetComponentInChildren<DestructibleBuilding>();
			if (building != null) {
				building.Refund();
				building.Destruct();
			} else {
				Destroy(target);
			}
			Singleton<MetricsManager>.Instance.metricSet.structuresRecycled++;
			SetState(PlayerStatus.MOVING);
			ResumeMovement();
			return;
		}
		if (input.GetButtonDown(InputActionID.Jump, _playerIndex) || input.GetButtonDown(input.cancelActionID, _playerIndex)) {
			SetState(PlayerStatus.MOVING);
			ResumeMovement();
			return;
		}

		Vector2 offset = input.GetPlayerAxisOffset(_playerIndex);
		if (offset.x != 0f) {
			int count = destructList.Count;
			_destructIndex = ((_destructIndex + (offset.x > 0 ? 1 : -1)) % count + count) % count;
		}
		ShowDestructIcon();
	}

	protected void ShowDestructIcon() {
		if (heroManager == null || heroManager.destructIcon == null || destructList.Count == 0) {
			return;
		}
		if (_destructIcon == null) {
			_destructIcon = Instantiate(heroManager.destructIcon) as GameObject;
		}
		GameObject target = destructList[Mathf.Clamp(_destructIndex, 0, destructList.Count - 1)];
		_destructIcon.SetActive(true);
		_destructIcon.transform.position = target.transform.position + Vector3.up;
	}

	protected void HideDestructIcon() {
		if (_destructIcon != null) {
			_destructIcon.SetActive(false);
		}
	}

	#endregion
}
