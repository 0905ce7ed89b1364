/*
 * Keeps a single persistent manager that owns the party of heroes for each level. At Awake it maps
 * hero types to prefabs. TryInitializeHeroes instantiates the selected heroes, assigns them to
 * players, and builds the shared health pool, the fusion recipe table and the DLC skins. Each
 * frame, Update turns character-switch and toggle input into calls on each player's current hero,
 * or opens a paused selection screen run by a coroutine when there is one player. Separate
 * dictionaries index party heroes by type, spawned heroes by name and registered NPCs by name and
 * type; OnExitLevel clears them all, and each party hero's destroyed event removes it from the
 * list and type map. The remaining helpers place heroes at spawn points, run the walk-in cutscene,
 * find nearby targets and resource mines, and apply or reset skins.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

public class HeroManager : MonoBehaviour {

	/// <summary>
	/// One inspector entry per hero type. Awake copies each entry into heroToPrefabMap keyed by
	/// heroType, so two entries with the same heroType make Dictionary.Add throw during Awake.
	/// </summary>
	[System.Serializable]
	public struct HeroPrefabInfo {
		public HeroTypes heroType;
		public GameObject heroPrefab;
		public HeroData heroData;
	}

	/// <summary>
	/// GetNPC looks up this list by npcName when no registered NPC matches, to pick the prefab it
	/// instantiates.
	/// </summary>
	[System.Serializable]
	public struct NpcInfo {
		public string npcName;
		public GameObject prefab;
	}

	/// <summary>
	/// Set in Awake by the first manager; any later instance destroys its own GameObject instead of
	/// replacing this one.
	/// </summary>
	public static HeroManager S;

	public bool isQuickBuildEnabled = true;
	public bool stopTimeForBuildArea = true;
	public bool useFixedSwitchOrder = true;
	public bool replaceToggleWithRecall = true;
	public bool isStopTimeCharacterSwitchEnabled = true;

	public bool endgameifOneHeroDie;
	/// <summary>
	/// When true, InitializeHeroes creates one Health component on this object, sized from the
	/// saved heart count, and AddSharedHealth drives it for the whole party.
	/// </summary>
	public bool isHeroHealthShared = true;
	public bool isStaminaEnabled;
	public bool disableCharacterAiWhileFollowing = true;
	public bool limitToggleDistance;
	public Color invincibleColor = new Color(1f, 1f, 1f, 0.5f);
	public Color followerTint = Color.gray;
	/// <summary>
	/// After Start this value holds the squared distance (10 becomes 100), because GetClosestHero
	/// compares it with squared distances. It limits the search only when limitToggleDistance is
	/// set.
	/// </summary>
	public float toggleDistance = 10f;
	public float walkInDistance = 1f;
	public float walkInSpacing = 1f;
	public float cutsceneWalkSpeed = 2f;
	public float followerSpacing = 1.5f;
	public float instantDeathDuration = 1f;
	public float aiStunDuration = 5f;
	public float invincibleDistance = 1f;
	public float subAbilityCooldown = 0.5f;
	public float recycleRange = 50f;
	public float buildItemCooldown = 0.5f;
	public float fusionInputDelay = 0.25f;
	public float characterMenuOpenDelay = 0.5f;
	public float minRecallDistance = 3.0f;
	public bool showResourceAboveHead = true;
	public float resourceFadeDuration = 0.3f;
	public float resourceHeadDuration = 1f;
	public GameObject resourceAboveHeadPrefab;
	public Material highlightHeroMaterial;
	public float holdUpCameraOffset = 2f;
	public float holdDownCameraOffset = -2f;
	public float holdHorizontalCameraOffset = 3f;

	public string sfxSwitch = "event:/char/shared/switch_char";
	public string sfxFollow = "event:/char/shared/follow";
	public string sfxWait = "event:/char/shared/wait";
	public string sfxSwitchWeapon = "event:/weapon/shared/switch";

	public string sfxDownJump = "event:/char/shared/fall_through";
	public string sfxLedgeGrab = "event:/char/shared/ledge_grab";
	public string sfxLedgeClimb = "event:/char/shared/pull_up";

	/// <summary>
	/// Order matters: GetHeroesInParty returns unlocked types in this array order. With automatic
	/// selection, that order becomes the party order, which in turn decides player assignment and
	/// the switch order.
	/// </summary>
	public HeroPrefabInfo[] heroPrefabs; 
	public List<NpcInfo> npcInfos;

	public GameObject koboCompanionPrefab;
	/// <summary>
	/// IsKoboAvailable spawns the companion if any of these ranges reports the relevant level ID as
	/// visible.
	/// </summary>
	public List<VisibilityRange> koboVisibilityRanges;

	public GameObject jumpDustPrefab;
	public GameObject landDustPrefab;
	public GameObject turnDustPrefab;
	public GameObject runDustPrefab;
	public GameObject buildAreaPrefab;

	public GameObject destructIcon;
	public GameObject itemMenuPrefab;
	public GameObject characterMenuPrefab;
	public GameObject offscreenIndicatorPrefab;
	[LocalizedTextID]
	public string toggleDisabledDnaAreaTextID;
	[LocalizedTextID]
	public string toggleDisabledItemControlTextID;
	[LocalizedTextID]
	public string cantSwitchCharactersTextID;
	[LocalizedTextID]
	public string cantSwitchWeaponTextID;

	/// <summary>
	/// Raised at the end of InitializeHeroes, after heroes, shared health and fusion recipes are
	/// set up; skins may still be loading in their coroutine at that point.
	/// </summary>
	public event System.Action HeroesInitEvent;
	/// <summary>
	/// Raised by AddSharedHealth, passing the hero whose change left the shared pool at zero.
	/// </summary>
	public event System.Action<Hero> HeroesFaintedEvent;

	/// <summary>
	/// Raised only by SetPlayerColor; this class keeps no color state of its own.
	/// </summary>
	public event System.Action<int, Color> PlayerColorChangedEvent;

	public List<Hero> heroes {
		get {
			return _heroes;
		}
	}

	public Health sharedHealth {
		get {
			return _sharedHealth;
		}
	}

	private GameManager gameManager;

	/// <summary>
	/// Party heroes in selection order. Index 0 is player 0's hero, and TryInitializeHeroes treats
	/// a destroyed entry as needing a rebuild.
	/// </summary>
	private List<Hero> _heroes = new List<Hero>();
	private KoboCompanion _koboCompanion;

	private Dictionary<HeroTypes, HeroPrefabInfo> heroToPrefabMap = new Dictionary<HeroTypes, HeroPrefabInfo>();

	/// <summary>
	/// Heroes created by SpawnHero, keyed by their unique object name; they are never added to
	/// _heroes.
	/// </summary>
	private Dictionary<string, Hero> nameToHeroMap = new Dictionary<string, Hero>();
	private Dictionary<HeroTypes, Hero> _typeToHeroMap = new Dictionary<HeroTypes, Hero>();

	/// <summary>
	/// Filled by RegisterNPC. The type map keeps the first NPC registered for each type.
	/// </summary>
	private Dictionary<string, CutsceneCharacter> nameToNpcMap = new Dictionary<string, CutsceneCharacter>();
	private Dictionary<HeroTypes, CutsceneCharacter> _typeToNpcMap = new Dictionary<HeroTypes, CutsceneCharacter>();

	private bool constrainHeroPosition;

	private HeroGUI _sharedHealthUI;
	private Health _sharedHealth;

	/// <summary>
	/// True while the stop-time selection coroutine runs; Update ignores all input during that
	/// time.
	/// </summary>
	protected bool _isStopTimeCharacterSwitchActive;

	/// <summary>
	/// Level for which TryInitializeHeroes last ran; IsInit compares it with the current level.
	/// </summary>
	private Level _lastInitLevel;

	/// <summary>
	/// Symmetric lookup: first ingredient, then second ingredient, gives the fused skill.
	/// UpdateFusionRecipes stores both orders.
	/// </summary>
	protected Dictionary<SkillData, Dictionary<SkillData, SkillData>> _fusionRecipeDict = new Dictionary<SkillData, Dictionary<SkillData, SkillData>>();

	/// <summary>
	/// The duplicate check runs before S is set, so a second manager removes itself.
	/// DontDestroyOnLoad is called only when the object has no parent; a parented manager lives and
	/// dies with its parent.
	/// </summary>
	private void Awake() {
		if (S != null) {
			Destroy(gameObject);
			return;
		}

		if (gameObject.transform.parent == null) {
			DontDestroyOnLoad(this);
		}
		S = this;

		// A prefab without a Hero component is logged, but its entry is still added to the map.
		foreach (HeroPrefabInfo heroInfo in heroPrefabs) {
			Hero hero = heroInfo.heroPrefab.GetComponent<Hero>();

			if (hero == null) {
				Debug.LogErrorFormat("{0} in heroManager doesn't contain the Hero script!", heroInfo.heroType);
			}

			heroToPrefabMap.Add(heroInfo.heroType, heroInfo);
		}
	}

	// Use this for initialization
	void Start () {
		// These subscriptions rely on the GameManager, InputManager and PoolManager singletons
		// already existing when Start runs.
		gameManager = GameManager.S;
		gameManager.exitLevelEvent += OnExitLevel;
		gameManager.CutsceneStartedEvent += OnCutsceneStarted;
		gameManager.CutsceneEndedEvent += OnCutsceneEnded;

		// Squared once here so the value matches the squared distances in GetClosestHero; for
		// example, 10 becomes 100.
		toggleDistance *= toggleDistance;

		// A change in player count reassigns heroes to players without rebuilding the party.
		InputManager.S.PlayerCountChangedEvent += AssignPlayerHero;

		// The conversation this trigger starts is excluded from the dialogue-cutscene checks in
		// the two cutscene handlers.
		SkipPlayerPhaseTrigger skipTrigger = PoolManager.S.skipPlayerPhaseTrigger.GetComponent<SkipPlayerPhaseTrigger>();
		skipBuildPhaseConversationID = skipTrigger.conversationID;
	}

	/// <summary>
	/// Only the lookups are cleared here; the hero objects are not destroyed. On the next level the
	/// list is shorter than the selection, so TryInitializeHeroes rebuilds the party.
	/// </summary>
	private void OnExitLevel(string levelName) {
		_heroes.Clear();
		nameToHeroMap.Clear();
		_typeToHeroMap.Clear();
		nameToNpcMap.Clear();
		_typeToNpcMap.Clear();
	}

	/// <summary>
	/// followHero remembers the hero that led followers when a cutscene began, so OnCutsceneEnded
	/// can regroup its followers.
	/// </summary>
	private int skipBuildPhaseConversationID;
	private Hero followHero;
	private void OnCutsceneStarted() {
		// -1 means no conversation is active.
		int conversationID = DialogController.S.IsConversationActive() ? DialogController.S.GetLastConversationID() : -1;
		// A cutscene counts as dialogue when a conversation other than the skip-phase one is
		// running, or when the game already has an end result.
		bool isDialogueCutscene = (conversationID > -1 && conversationID != skipBuildPhaseConversationID) || gameManager.GetEndGameResult() != EndGameType.None;

		foreach (var hero in _heroes) {
			// Followers are detached so each hero can be moved on its own during the cutscene; if
			// several heroes lead, only the last one found is remembered.
			if (hero.IsLeadingFollowers()) {
				followHero = hero;
				followHero.RemoveAllFollowers();
				hero.ResumeMovement();
			}
			hero.OnCutsceneStarted(isDialogueCutscene);
		}
	}

	private void OnCutsceneEnded() {
		// Once the game has ended, heroes are left in their cutscene state.
		if (gameManager.endGameType != EndGameType.None) {
			return;
		}

		int lastConvID = DialogController.S.GetLastConversationID();
		// Same dialogue rule as OnCutsceneStarted, without the end-game case, which already
		// returned above.
		bool wasDialogCutscene = lastConvID > -1 && lastConvID != skipBuildPhaseConversationID;

		foreach (var hero in _heroes) {
			hero.OnCutsceneEnded(wasDialogCutscene);
			// Heroes still in the dialog state are restarted explicitly.
			if (hero.heroStatus == PlayerStatus.IN_DIALOG) {
				hero.ResumeMovement();
			}
		}

		// Followers in range rejoin the remembered leader, then the reference is dropped so the
		// next cutscene starts fresh.
		if (followHero != null) {
			followHero.AddAllFollowersInRange();
			followHero = null;
		}
	}

	/// <summary>
	/// Takes a plain distance and stores its square (for example, 4 becomes 16), matching the
	/// conversion in Start.
	/// </summary>
	public void SetToggleDistance(float distance) {
		toggleDistance = distance * distance;
	}

	/// <summary>
	/// Returns, in heroPrefabs order, the types that have hero data and whose unlock level is not
	/// locked in the given save. Entries without heroData never join the party.
	/// </summary>
	public List<HeroTypes> GetHeroesInParty(GameData gameData) {
		List<HeroTypes> result = new List<HeroTypes>();

		foreach (var heroInfo in heroPrefabs) {
			if (heroInfo.heroData != null) {
				if (!gameData.IsAreaLevelLocked(heroInfo.heroData.unlockLevel)) {
					result.Add(heroInfo.heroType);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Caravan levels never get the companion. Cutscene levels test the level that follows them
	/// instead of the current one.
	/// </summary>
	private bool IsKoboAvailable() {
		Level level = LevelManager.S.level;

		if (level is CaravanLevel) {
			return false;
		}

		DataManager dataManager = DataManager.Instance;
		AreaLevelID levelID = dataManager.currentGameData.currentLevel;

		if (level is CutsceneLevel) {
			levelID = dataManager.areaLevelData.GetNextLevel(levelID);
		}

		foreach (var range in koboVisibilityRanges) {
			if (range.IsVisible(levelID)) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Rebuilds the party only when the selection lists more heroes than exist, or when a selected
	/// slot holds a destroyed hero (Unity's null comparison). Returns true when it rebuilt. The
	/// level is recorded either way, so IsInit reports true afterwards.
	/// </summary>
	public bool TryInitializeHeroes() {
		LevelManager levelManager = LevelManager.S;

		if (levelManager.automaticHeroSelection) {
			levelManager.selectedHero = GetHeroesInParty(DataManager.Instance.currentGameData).ToArray();
		}

		bool initializeHeroes = false;
		int numSelectedHeroes = levelManager.selectedHero.Length;

		// Example: two selected heroes with one existing triggers a rebuild; two selected with two
		// live heroes keeps them.
		if (_heroes.Count < numSelectedHeroes) {
			initializeHeroes = true;
		} else {
			for (int a = 0; a < numSelectedHeroes; ++a) {
				if (_heroes[a] == null) {
					initializeHeroes = true;
					break;
				}
			}
		}

		_lastInitLevel = LevelManager.S.level;

		if (initializeHeroes) {
			InitializeHeroes();
			return true;
		} else {
			return false;
		}
	}

	public bool IsInit() {
		return _lastInitLevel == LevelManager.S.level;
	}

	/// <summary>
	/// Instantiates one hero per selected type, in selection order, and subscribes to each
	/// destroyed event. The steps after the loop need the full list: player assignment uses
	/// indices, the companion follows _heroes[0], and the shared health UI reads the new totals.
	/// </summary>
	private void InitializeHeroes() {
		foreach (var heroType in LevelManager.S.selectedHero) {
			GameObject heroPrefab = heroToPrefabMap[heroType].heroPrefab;

			GameObject heroInstance = Instantiate(heroPrefab) as GameObject;
			// Keeps the prefab's name instead of Unity's default clone name.
			heroInstance.name = heroPrefab.name;

			Hero hero = heroInstance.GetComponent<Hero>();
			hero.InitializeHeroGUI();
			hero.destroyedEvent += OnHeroDestroyed;

			_heroes.Add(hero);
			_typeToHeroMap.Add(heroType, hero);
		}

		AssignPlayerHero();

		if (IsKoboAvailable()) {
			GameObject koboInstance = Instantiate(koboCompanionPrefab) as GameObject;
			koboInstance.name = koboCompanionPrefab.name;
			_koboCompanion = koboInstance.GetComponent<KoboCompanion>();

			// The companion is tied to the first hero, which AssignPlayerHero gives to player 0.
			_koboCompanion.Initialize(_heroes[0]);
		}

		TopBarUI topBarUi = MenuManager.S.GetTopBarUI();
		// The Health component is added once and reused on later levels. Max and current HP are
		// reset each time to hearts times kHealthPerHeart, so the pool always starts full.
		if (S.isHeroHealthShared) {
			if (_sharedHealth == null) {
				_sharedHealth = gameObject.AddComponent<Health>();
			}
			int totalHealth = DataManager.Instance.currentGameData.totalHearts * HeroGUI.kHealthPerHeart;
			_sharedHealth.maxHP = totalHealth;
			_sharedHealth.SetHP(totalHealth);

			if (_sharedHealthUI == null) {
				_sharedHealthUI = topBarUi.playerHealth;
			}
			// The GUI expects a heart count, so maxHP is divided back by kHealthPerHeart.
			_sharedHealthUI.InitHealthGUI(_sharedHealth.maxHP / HeroGUI.kHealthPerHeart);
			_sharedHealthUI.SetCurrentHealth(_sharedHealth.currHP);

			topBarUi.playerHealth.UpdatePortraits();
		}

		topBarUi.SetHealthUIActive(true);

		UpdateFusionRecipes();

		// Skins load in a coroutine, so HeroesInitEvent below fires before they are applied.
		StartCoroutine(InitializeHeroSkins());

		if (HeroesInitEvent != null) {
			HeroesInitEvent();
		}
	}

	/// <summary>
	/// Keeps the party list and type map free of destroyed heroes; the name map is handled
	/// separately by DestroyCharacter.
	/// </summary>
	private void OnHeroDestroyed(Hero hero) {
		_heroes.Remove(hero);
		_typeToHeroMap.Remove(hero.GetHeroType());
	}

	/// <summary>
	/// Routes input each frame while in game. With stop-time switching enabled and exactly one
	/// player, a switch press opens the selection screen. Otherwise presses and releases go to the
	/// current hero with their direction. Toggle presses and releases are forwarded in both cases.
	/// </summary>
	private void Update() {
		if (_isStopTimeCharacterSwitchActive) {
			return;
		}

		if (gameManager.currentGameStatus == GameStatuses.IN_GAME) {
			InputManager inputManager = InputManager.S;

			int numPlayers = inputManager.playerCount;
			for (int playerID = 0; playerID < numPlayers; playerID++) {
				var playerInfo = gameManager.GetPlayerInfo(playerID);
				Hero currHero = playerInfo.currHero;
				// A player with no current hero ends input handling for this frame, including for
				// any later players.
				if (currHero == null) {
					return;
				}

				if (isStopTimeCharacterSwitchEnabled && !_isStopTimeCharacterSwitchActive && playerID == 0 && numPlayers == 1) {
					if (inputManager.GetButtonDown(InputActionID.SwitchCharacterLeft)) {
						TryStopTimeCharacterSwitch(currHero, -1);
					} else if (inputManager.GetButtonDown(InputActionID.SwitchCharacterRight)) {
						TryStopTimeCharacterSwitch(currHero, 1);
					}

				} else {
					if (inputManager.GetButtonDown(InputActionID.SwitchCharacterRight, playerID)) {
						currHero.OnCharacterSwitchInputDown(Directions.RIGHT);
					} else if (inputManager.GetButtonUp(InputActionID.SwitchCharacterRight, playerID)) {
						currHero.OnCharacterSwitchInputUp(Directions.RIGHT);
					}

					if (inputManager.GetButtonDown(InputActionID.SwitchCharacterLeft, playerID)) {
						currHero.OnCharacterSwitchInputDown(Directions.LEFT);
					} else if (inputManager.GetButtonUp(InputActionID.SwitchCharacterLeft, playerID)) {
						currHero.OnCharacterSwitchInputUp(Directions.LEFT);
					}
				}

				if (inputManager.GetButtonDown(InputActionID.ToggleCharacter, playerID)) {
					currHero.OnToggleInputDown();
				} else if (inputManager.GetButtonUp(InputActionID.ToggleCharacter, playerID)) {
					currHero.OnToggleInputUp();
				}
			}
		}
	}

	/// <summary>
	/// When the game or the hero forbids switching, shows a localized tutorial message and returns.
	/// Otherwise starts the selection coroutine, with the pressed direction as the first move.
	/// </summary>
	private void TryStopTimeCharacterSwitch(Hero initialHero, int initialOffset) {
		if (!gameManager.IsSwitchingAllowed() || !initialHero.CanSwitchCharacter()) {
			string txt = DialogController.S.GetLocalizedText(cantSwitchCharactersTextID);
			MenuManager.S.GetSubtitleUI().FadeInOutTutorialText(txt, GameManager.S.scrapNameDisplayTime);
			return;
		}

		StartCoroutine(StopTimeCharacterSwitchCoroutine(initialHero, initialOffset));
	}

	/// <summary>
	/// Runs the paused hero picker. It pushes a menu state, covers the view with the camera's black
	/// background and pauses hero tweens. Each frame the player can move a highlight left or right;
	/// the highlighted hero is drawn above the backdrop with the highlight material. Confirm,
	/// attack or any axis input accepts the choice, while cancel returns to the starting hero.
	/// Everything it changed is restored and the state popped before the active flag is cleared.
	/// </summary>
	private IEnumerator StopTimeCharacterSwitchCoroutine(Hero initialHero, int initialOffset) {
		_isStopTimeCharacterSwitchActive = true;
		// Unscaled time keeps the input delay running even when the time scale is zero.
		float startTime = Time.unscaledTime;

		gameManager.PushGameState(GameStatuses.MENU);
		MusicManager musicManager = MusicManager.S;
		musicManager.PlayShot(musicManager.sfx_menuOpen);

		int numHeroes = heroes.Count;
		int initialHeroIdx = heroes.IndexOf(initialHero);
		int currHeroIdx = initialHeroIdx;
		// The initial press is applied at once, so the first loop pass already highlights the
		// neighbouring hero before any further input.
		int nextHeroIdx = MenuManager.AddIndexOffsetWraparound(currHeroIdx, numHeroes, initialOffset);

		Hero currHero = initialHero;

		CameraManager cameraManager = CameraManager.S;
		Hero initialFocusHero = initialHero;
		// On a split screen the camera starts on the target hero. The index is first brought into
		// 0..numHeroes-1; for example, with 3 heroes, -1 becomes 2 and 3 becomes 0.
		if (cameraManager.GetIsScreenSplit()) {
			int focusHeroIdx = nextHeroIdx;
			if (focusHeroIdx < 0) {
				focusHeroIdx += numHeroes;
			} else if (focusHeroIdx >= numHeroes) {
				focusHeroIdx %= numHeroes;
			}
			initialFocusHero = heroes[focusHeroIdx];
		}
		cameraManager.SetCutsceneModeEnabled(true, initialFocusHero.transform);
		CameraMain activeCam = cameraManager.GetActiveCamera();

		SpriteRenderer blackBG = activeCam.blackBG;
		// Opaque black hides the level, so only the highlighted hero stands out.
		blackBG.color = new Color(0, 0, 0, 1f);
		blackBG.enabled = true;

		activeCam.ResetTemporaryOffsets();

		// Cache, to be able to swap back
		Material prevHeroMaterial = initialHero.heroSprite.sharedMaterial;
		Color prevHeroColor = initialHero.heroSprite.color;
		int prevSortingOrder = initialHero.heroSprite.sortingOrder;
		int prevSortingLayerID = initialHero.heroSprite.sortingLayerID;

		// The weapon values default to the hero's own order, so restore values exist even when
		// there is no weapon renderer.
		int prevWeaponSortingOrder = prevSortingOrder;
		int prevWeaponSortingLayerID = prevSortingLayerID;
		SpriteRenderer prevWeaponSprite = initialHero.GetActiveWeaponSpriteRenderer();
		if (prevWeaponSprite != null) {
			prevWeaponSortingOrder = prevWeaponSprite.sortingOrder;
			prevWeaponSortingLayerID = prevWeaponSprite.sortingLayerID;
		}

		DialogController dialogController = DialogController.S;
		// The bottom bar shows confirm, switch and cancel prompts, with the RP and chip displays
		// hidden while picking.
		List<BottomBarDisplayOption> _bottomBarOptions = new List<BottomBarDisplayOption>();
		_bottomBarOptions.Add(new BottomBarDisplayOption(dialogController.confirmTextID, new[] { InputActionID.Confirm }));
		_bottomBarOptions.Add(new BottomBarDisplayOption(dialogController.switchTextID, new[] { InputActionID.SwitchCharacterLeft, InputActionID.SwitchCharacterRight }));
		_bottomBarOptions.Add(new BottomBarDisplayOption(dialogController.cancelTextID, new[] { InputActionID.Cancel }));

		BottomBarUI _bottomBarUI = MenuManager.S.GetBottomBarUI();
		_bottomBarUI.SetDisplayOptions(null, _bottomBarOptions);
		_bottomBarUI.SetRpVisible(false);
		_bottomBarUI.SetChipVisible(false);
		_bottomBarUI.SetVisible(true, null);

		// Hero tweens are paused so they do not advance while the picker is open; they resume
		// after the choice is applied.
		foreach (Hero hero in heroes) {
			LeanTween.pause(hero.gameObject);
		}

		HeroGUI heroGUI = MenuManager.S.GetTopBarUI().playerHealth;

		InputManager inputManager = InputManager.S;
		int playerID = 0;

		// Loops until an accept or cancel break, or until this component is disabled.
		while (enabled) {
			yield return null;

			float timeElapsed = Time.unscaledTime - startTime;
			// Input is ignored until initialInputDelay seconds of unscaled time have passed. The
			// highlight change below still runs every frame during that delay.
			if (timeElapsed >= dialogController.initialInputDelay) {
				Vector2 axisOffset = inputManager.GetPlayerAxisOffset(playerID);
				if (inputManager.GetButtonDown(InputActionID.SwitchCharacterLeft)) {
					nextHeroIdx = MenuManager.AddIndexOffsetWraparound(currHeroIdx, numHeroes, -1);
					musicManager.PlayShot(musicManager.sfx_tabLeft);
				} else if (inputManager.GetButtonDown(InputActionID.SwitchCharacterRight)) {
					nextHeroIdx = MenuManager.AddIndexOffsetWraparound(currHeroIdx, numHeroes, 1);
					musicManager.PlayShot(musicManager.sfx_tabRight);
				} else if (inputManager.GetConfirmButton() || inputManager.GetButtonDown(InputActionID.Attack) || axisOffset != Vector2.zero) {
					break;
				} else if (inputManager.GetCancelButton()) {
					// Cancel restores the starting index, so no switch happens.
					nextHeroIdx = initialHeroIdx;
					break;
				}
			}

			// Restores the previous hero's cached look, then caches the new hero's look and
			// overrides it: highlight material, white color, and a sorting order two above the
			// black backdrop on the backdrop's layer.
			if (currHeroIdx != nextHeroIdx) {
				// Change character 

				// restore character appearance
				Hero prevHero = currHero;
				prevHero.heroSprite.sharedMaterial = prevHeroMaterial;
				prevHero.heroSprite.color = prevHeroColor;
				prevHero.heroSprite.sortingOrder = prevSortingOrder;
				prevHero.heroSprite.sortingLayerID = prevSortingLayerID;

				if (prevWeaponSprite != null) {
					prevWeaponSprite.sortingOrder = prevWeaponSortingOrder;
					prevWeaponSprite.sortingLayerID = prevWeaponSortingLayerID;
				}

				currHeroIdx = nextHeroIdx;
				currHero = heroes[currHeroIdx];

				prevHeroMaterial = currHero.heroSprite.sharedMaterial;
				prevHeroColor = currHero.heroSprite.color;
				prevSortingOrder = currHero.heroSprite.sortingOrder;
				prevSortingLayerID = currHero.heroSprite.sortingLayerID;

				currHero.heroSprite.sharedMaterial = highlightHeroMaterial;
				currHero.heroSprite.color = Color.white;
				currHero.heroSprite.sortingOrder = blackBG.sortingOrder + 2;
				currHero.heroSprite.sortingLayerID = blackBG.sortingLayerID;

				prevWeaponSprite = currHero.GetActiveWeaponSpriteRenderer();
				if (prevWeaponSprite != null) {
					prevWeaponSortingOrder = prevWeaponSprite.sortingOrder;
					prevWeaponSortingLayerID = prevWeaponSprite.sortingLayerID;
					// The weapon stays on the same side as before: one above the hero if it was
					// drawn above, otherwise one below. Both stay above the backdrop.
					prevWeaponSprite.sortingOrder = currHero.heroSprite.sortingOrder + (prevWeaponSortingOrder > prevSortingOrder ? 1 : -1);
					prevWeaponSprite.sortingLayerID = blackBG.sortingLayerID;
				}

				activeCam.SetPoi(currHero.gameObject);
				heroGUI.FocusHeroPortrait(currHero);
			}

			// The camera is updated by hand every frame while the picker runs.
			activeCam.ManualUpdate();
		}

		// restore character appearance
		currHero.heroSprite.material = prevHeroMaterial;
		currHero.heroSprite.color = prevHeroColor;
		currHero.heroSprite.sortingOrder = prevSortingOrder;
		currHero.heroSprite.sortingLayerID = prevSortingLayerID;
		if (prevWeaponSprite != null) {
			prevWeaponSprite.sortingOrder = prevWeaponSortingOrder;
			prevWeaponSprite.sortingLayerID = prevWeaponSortingLayerID;
		}

		// delay a frame to prevent obtained resources from being triggered to pick up immediately
		yield return null;

		// The switch is made from the original hero. If the chosen index equals the starting one,
		// only the portraits are refreshed to undo the focus.
		if (initialHeroIdx != nextHeroIdx) {
			Hero nextHero = heroes[nextHeroIdx];
			initialHero.SwitchCharacter(Directions.NONE, nextHero);
		} else {
			heroGUI.UpdatePortraits();
		}
		foreach (Hero hero in heroes) {
			LeanTween.resume(hero.gameObject);
		}

		_bottomBarUI.SetVisible(false);
		blackBG.enabled = false;
		CameraManager.S.SetCutsceneModeEnabled(false);

		// Popped only after visuals and camera are restored, mirroring the push at the start. The
		// flag is cleared last, so Update resumes input handling on a later frame.
		gameManager.PopGameState();
		musicManager.PlayShot(musicManager.sfx_menuClose);

		_isStopTimeCharacterSwitchActive = false;
	}

	/// <summary>
	/// Rebuilds the fusion table from unlocked skills. Each unlocked PlaceItemSkill with exactly
	/// two recipe IDs, both unlocked, is stored under both ingredient orders. A pair that already
	/// has an entry keeps it, so the first skill found for a pair wins. Unlocked IDs missing from
	/// the skill map are noted in the debug text and skipped.
	/// </summary>
	public void UpdateFusionRecipes() {
		var unlockedIDs = DataManager.Instance.currentGameData.unlockedSkills;
		var idToDataMap = InventoryManager.GetSkillIDToDataMap();
		var sb = GUIDebugMenuManager.GetStringBuilder();

		int newRecipes = 0;

		_fusionRecipeDict.Clear();
		foreach (var id in unlockedIDs) {
			if (!idToDataMap.ContainsKey(id)) {
				sb.AppendFormat("<color=yellow>skillID not found {0}</color>", id);
				continue;
			}
			var skill = idToDataMap[id];
			var placeSkill = skill as PlaceItemSkill;
			if (placeSkill == null || placeSkill.fusionRecipe == null || placeSkill.fusionRecipe.Length != 2) {
				continue;
			}

			var ingredientID1 = placeSkill.fusionRecipe[0];
			var ingredientID2 = placeSkill.fusionRecipe[1];
			// Both ingredients must themselves be unlocked; IndexOf returns -1 for a missing one.
			if (unlockedIDs.IndexOf(ingredientID1) < 0 || unlockedIDs.IndexOf(ingredientID2) < 0) {
				continue;
			}

			var ingedientSkill1 = idToDataMap[ingredientID1];
			var ingedientSkill2 = idToDataMap[ingredientID2];

			// Example: recipe IDs A and B for skill C store [A][B] = C and [B][A] = C, counted as
			// two new recipes.
			if (!_fusionRecipeDict.ContainsKey(ingedientSkill1)) {
				_fusionRecipeDict.Add(ingedientSkill1, new Dictionary<SkillData, SkillData>());
			}

			if (!_fusionRecipeDict[ingedientSkill1].ContainsKey(ingedientSkill2)) {
				_fusionRecipeDict[ingedientSkill1].Add(ingedientSkill2, skill);
				sb.AppendFormat("\n    {0} + {1} = {2}", ingedientSkill1.displayName, ingedientSkill2.displayName, skill.displayName);
				newRecipes++;
			}

			if (!_fusionRecipeDict.ContainsKey(ingedientSkill2)) {
				_fusionRecipeDict.Add(ingedientSkill2, new Dictionary<SkillData, SkillData>());
			}

			if (!_fusionRecipeDict[ingedientSkill2].ContainsKey(ingedientSkill1)) {
				_fusionRecipeDict[ingedientSkill2].Add(ingedientSkill1, skill);
				sb.AppendFormat("\n    {0} + {1} = {2}", ingedientSkill2.displayName, ingedientSkill1.displayName, skill.displayName);
				newRecipes++;
			}
		}

		// Logs only when at least one pair was added.
		if (newRecipes > 0) {
			Debug.Log(this + " added " + newRecipes + " fusion recipes from " + unlockedIDs.Count + " ingredients:" + sb);
		}
	}

	/// <summary>
	/// Order does not matter because the table is symmetric. Returns null, after a debug log, when
	/// the pair has no entry.
	/// </summary>
	public PlaceItemSkill GetFusionResult(SkillData skill1, SkillData skill2) {
		if (_fusionRecipeDict.ContainsKey(skill1) && _fusionRecipeDict[skill1].ContainsKey(skill2)) {
			PlaceItemSkill placeSkill = _fusionRecipeDict[skill1][skill2] as PlaceItemSkill;
			Debug.Log("available recipe = " + placeSkill.displayName);
			return placeSkill;
		} else {
			Debug.Log("no recipe for " + skill1.displayName + " and " + skill2.displayName);
			return null;
		}
	}

	/// <summary>
	/// The pool changes first and the UI follows. Every party hero is notified and
	/// HeroesFaintedEvent fires with the source hero whenever currHP is exactly 0 after the change,
	/// including on later calls that leave it at 0.
	/// </summary>
	public void AddSharedHealth(Hero sourceHero, int hpToAdd) {
		_sharedHealth.AddHP(hpToAdd);
		_sharedHealthUI.SetCurrentHealth(_sharedHealth.currHP);

		if (_sharedHealth.currHP == 0) {
			foreach (Hero hero in _heroes) {
				hero.OnSharedHealthDepleted();
			}

			if (HeroesFaintedEvent != null) {
				HeroesFaintedEvent(sourceHero);
			}
		}
	}

	/// <summary>
	/// For use after the heart count changes: resets max and current HP to the full new total and
	/// rebuilds the heart display. Supported only for shared health.
	/// </summary>
	public void RefreshSharedHealth() {
		if (!isHeroHealthShared) {
			Debug.LogError("Heart upgrades not implemented for non-shared health");
			return;
		}

		int totalHealth = DataManager.Instance.currentGameData.totalHearts * HeroGUI.kHealthPerHeart;
		_sharedHealth.maxHP = totalHealth;
		_sharedHealth.SetHP(totalHealth);

		_sharedHealthUI.InitHealthGUI(_sharedHealth.maxHP / HeroGUI.kHealthPerHeart);
		_sharedHealthUI.SetCurrentHealth(_sharedHealth.currHP);
	}

	/// <summary>
	/// Player 0 gets _heroes[0]; player 1 gets _heroes[1] when there are several players and
	/// heroes. Every hero from index playerCount onward gets player index -1 and joins player 0's
	/// switch order, which is rebuilt from scratch. Example: 3 heroes and 1 player puts heroes 1
	/// and 2 in the order; 2 heroes and 2 players leaves it empty.
	/// </summary>
	public void AssignPlayerHero() {
		if (_heroes.Count == 0) {
			return;
		}

		int playerCount = InputManager.S.playerCount;

		bool hasMultiplePlayers = playerCount > 1;
		int numHeroes = _heroes.Count;

		_heroes[0].SetPlayerIndex(0);
		if (hasMultiplePlayers && _heroes.Count > 1) {
			_heroes[1].SetPlayerIndex(1);
		}

		List<Hero> heroSwitchOrder = gameManager.GetPlayerInfo(0).heroSwitchOrder;
		heroSwitchOrder.Clear();

		int remainingHeroes = numHeroes - playerCount;
		if (remainingHeroes > 0) {
			for (int a = playerCount; a < numHeroes; ++a) {
				Hero hero = _heroes[a];
				hero.SetPlayerIndex(-1);
				heroSwitchOrder.Add(hero);
			}
		}
	}

	/// <summary>
	/// With endgameifOneHeroDie set, any faint ends the game. CheckHeroLife still runs afterwards
	/// and ends the game when every party hero has fainted.
	/// </summary>
	public void HeroFaint(Hero hero) {
		if (endgameifOneHeroDie) {
			string str = hero.heroData.displayName + " was downed by enemies...";
			gameManager.EndGame(str, true);
		}
		CheckHeroLife();
	}

	/// <summary>
	/// All party heroes are moved onto the same point before reviving.
	/// </summary>
	public void ReviveHeroesAt(Vector3 revivePt) {
		foreach (Hero hero in _heroes) {
			hero.transform.position = revivePt;
			hero.Revive();
		}
	}

	/// <summary>
	/// True only when every party hero reports full health; an empty party gives true.
	/// </summary>
	public bool CheckHeroFullHealth() {
		foreach (Hero hero in _heroes) {
			if (!hero.CheckHeroFullHealth()) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// An empty party counts as all fainted.
	/// </summary>
	private void CheckHeroLife() {
		bool isAllHeroFaint = true;
		foreach (Hero hero in _heroes) {
			if (hero.getStatus() != PlayerStatus.FAINT) {
				isAllHeroFaint = false;
				break;
			}
		}

		if (isAllHeroFaint) {
			gameManager.EndGame("Bart and Clu were downed by enemies...", true);
		}
	}

	public Hero GetHero(HeroTypes targetHeroType) {
		if (_typeToHeroMap.ContainsKey(targetHeroType)) {
			return _typeToHeroMap[targetHeroType];
		} else {
			return null;
		}
	}

	/// <summary>
	/// Actor ID 100 resolves to the type of player 0's current hero when there is one. Otherwise
	/// the ID itself is used as the enum value, and undefined values give NONE.
	/// </summary>
	public HeroTypes GetHeroType(int actorID) {
		if (actorID == 100) {
			Hero hero = gameManager.GetPlayerInfo(0).currHero;
			if (hero != null) {
				return hero.GetHeroType();
			}
		}
		System.Type heroTypeType = typeof(HeroTypes);

		if (System.Enum.IsDefined(heroTypeType, actorID)) {
			return (HeroTypes)actorID;
		} else {
			return HeroTypes.NONE;
		}
	}

	/// <summary>
	/// Enum.IsDefined with a string is case-sensitive and matches names only, so lowercase names or
	/// numeric strings give NONE.
	/// </summary>
	public HeroTypes GetHeroType(string heroTypeString) {
		System.Type heroTypeType = typeof(HeroTypes);

		if (System.Enum.IsDefined(heroTypeType, heroTypeString)) {
			return (HeroTypes)System.Enum.Parse(heroTypeType, heroTypeString);
		} else {
			return HeroTypes.NONE;
		}
	}

	/// <summary>
	/// First tries the string as a party hero type, then as a spawned hero's name. SpawnHero
	/// rejects names equal to enum members, so the two lookups cannot collide.
	/// </summary>
	public Hero GetHero(string heroTypeString) {
		Hero targetHero = null;

		var targetHeroType = GetHeroType(heroTypeString);
		if (targetHeroType != HeroTypes.NONE) {
			targetHero = GetHero(targetHeroType);
		}

		// If no hero of that type is found, look in the named heroes.
		if (targetHero == null) {
			targetHero = GetHeroByName(heroTypeString);
		}

		return targetHero;
	}

	/// <summary>
	/// Returns null, with a warning, for a type that has no inspector entry.
	/// </summary>
	public GameObject GetHeroPrefab(HeroTypes a_inHeroType) {
		if (heroToPrefabMap.ContainsKey(a_inHeroType)) {
			return heroToPrefabMap[a_inHeroType].heroPrefab;
		} else {
			Debug.LogWarningFormat("Can't find hero of type {0}! Did you forget to add it in the HeroManager?", a_inHeroType);
			return null;
		}
	}

	public HeroData GetHeroData(HeroTypes heroType) {
		if (heroToPrefabMap.ContainsKey(heroType)) {
			return heroToPrefabMap[heroType].heroData;
		} else {
			Debug.LogWarningFormat("Can't find hero of type {0}! Did you forget to add it in the HeroManager?", heroType);
			return null;
		}
	}

	/// <summary>
	/// Returns the first hero data, in heroPrefabs order, whose unlockable skills include the ID,
	/// or null if none does.
	/// </summary>
	public HeroData TryGetHeroDataForSkill(short skillID) {
		for (int a = 0; a < heroPrefabs.Length; ++a) {
			HeroData heroData = heroPrefabs[a].heroData;
			if (heroData != null && heroData.unlockableSkills.Contains(skillID)) {
				return heroData;
			}
		}

		return null;
	}

	// Spawn a new hero with the given name, set to isNPC = true by default
	public CutsceneCharacter SpawnHero(HeroTypes a_inHeroType, Vector3 a_inPosition, string a_strName, bool isNPC = true) {

		// Spawned heroes are registered by name only: they do not join the party list, the type
		// map or player assignment. All checks run before instantiation, so a rejected call
		// creates nothing.
		GameObject prefab = GetHeroPrefab(a_inHeroType);
		if (prefab == null) {
			Debug.LogError("Can't spawn " + a_inHeroType + ", no prefab found");
			return null;
		}

		// Don't allow a name twice
		if (nameToHeroMap.ContainsKey(a_strName)) {
			Debug.LogWarningFormat("There's already a hero of name {0}!", a_strName);
			return null;
		}

		// Don't allow any duplicate of the current HeroTypes. Otherwise things will break when calling GetHero(some HeroType)!
		if (System.Enum.IsDefined(typeof(HeroTypes), a_strName)) {
			Debug.LogErrorFormat("There's an HeroTypes enum called {0}! To prevent any unintended behaviour, please change the name.", a_strName);
			return null;
		}

		GameObject spawnedHero = Instantiate(prefab) as GameObject;

		spawnedHero.transform.position = a_inPosition;
		spawnedHero.name = a_strName;

		Hero newHero = spawnedHero.GetComponent<Hero>();
		newHero.SetIsNPC(isNPC);
		nameToHeroMap.Add(a_strName, newHero);

		GUIDebugMenuManager.LogColor("green", "SpawnHero " + a_inHeroType + ", " + spawnedHero.name);

		return newHero;
	}

	/// <summary>
	/// The special name TDKobo returns the companion when one exists. Otherwise the registered name
	/// is checked first, then the name parsed as a hero type.
	/// </summary>
	public CutsceneCharacter TryGetNPC(string npcName) {
		if (npcName == "TDKobo" && _koboCompanion != null) {
			return _koboCompanion;
		}

		CutsceneCharacter foundCharacter = null;
		if (nameToNpcMap.ContainsKey(npcName)) {
			foundCharacter = nameToNpcMap[npcName];
		} else {
			HeroTypes typeValue = GetHeroType(npcName);
			if (typeValue != HeroTypes.NONE && _typeToNpcMap.ContainsKey(typeValue)) {
				foundCharacter = _typeToNpcMap[typeValue];
			}
		}

		return foundCharacter;
	}

	public CutsceneCharacter TryGetNPC(HeroTypes npcType) {
		if (_typeToNpcMap.ContainsKey(npcType)) {
			return _typeToNpcMap[npcType];
		} else {
			return null;
		}
	}

	// If no NPC of the given type exists, spawn a new one
	public CutsceneCharacter GetNPC(string npcType, string npcName) {
		// Unlike TryGetNPC, this creates the NPC when no registered one matches npcType. The new
		// object is named npcName but is not registered here.
		if (npcType == "TDKobo" && _koboCompanion != null) {
			return _koboCompanion;
		}

		CutsceneCharacter foundCharacter = TryGetNPC(npcType);
		// The cast to MonoBehaviour uses Unity's null test, so a registered NPC whose object was
		// destroyed also counts as missing.
		MonoBehaviour mb = foundCharacter as MonoBehaviour;
		if (mb == null) {
			// List.Find returns a default struct when nothing matches; its prefab is null, so an
			// unknown name ends in the error below.
			var info = npcInfos.Find(n => n.npcName == npcType);

			GameObject prefab = info.prefab;

			if (prefab == null) {
				Debug.LogError("Could not find prefab for NPC with name " + npcType);
				return null;
			}

			GameObject instantiatedObject = Instantiate(prefab) as GameObject;
			instantiatedObject.name = npcName;

			foundCharacter = instantiatedObject.GetComponent<CutsceneCharacter>();
		}

		return foundCharacter;
	}

	/// <summary>
	/// The NPC object's name is its key; a repeated name is warned about and the first registration
	/// kept. In the type map the first NPC of each type wins, and NONE is never stored.
	/// </summary>
	public void RegisterNPC(CutsceneCharacter npc, HeroTypes npcType) {

		var npcComponent = npc as CutsceneCharacter;
		string npcName = (npcComponent as MonoBehaviour).name;

		if (nameToNpcMap.ContainsKey(npcName)) {
			Debug.LogWarning("nameToNpcMap already contains " + npcName);
		} else {
			nameToNpcMap.Add(npcName, npc);
		}

		if (npcType != HeroTypes.NONE && !_typeToNpcMap.ContainsKey(npcType)) {
			_typeToNpcMap.Add(npcType, npc);
		}
	}

	/// <summary>
	/// The type entry is removed only if it still points to this NPC, so unregistering a second NPC
	/// of the same type leaves the first one's entry in place.
	/// </summary>
	public void UnregisterNPC(CutsceneCharacter npc, HeroTypes npcType) {

		var npcComponent = npc as CutsceneCharacter;
		string npcName = (npcComponent as MonoBehaviour).name;

		if (nameToNpcMap.ContainsKey(npcName)) {
			nameToNpcMap.Remove(npcName);
		}

		if (npcType != HeroTypes.NONE && _typeToNpcMap.ContainsKey(npcType) && _typeToNpcMap[npcType] == npc) {
			_typeToNpcMap.Remove(npcType);
		}
	}

	/// <summary>
	/// Only NPC instances are affected; other characters and unknown names are ignored.
	/// </summary>
	public void SetNpcBodyLayer(string npcName, string layer) {
		var npc = TryGetNPC(npcName) as NPC;
		if (npc != null) {
			npc.SetBodyLayer(layer);
		}
	}

	/// <summary>
	/// Resolves through GetHero, so both party heroes (by type name) and named heroes match, then
	/// falls back to NPCs. A party hero is also removed from the type map here before its object is
	/// destroyed.
	/// </summary>
	public bool DestroyCharacter(string characterName) {
		Hero hero = GetHero(characterName);

		if (hero != null) {
			nameToHeroMap.Remove(characterName);

			// Check if the Character was also an hero and remove it.
			if (_typeToHeroMap.ContainsKey(hero.GetHeroType())) {
				_typeToHeroMap.Remove(hero.GetHeroType());
			}

			Destroy(hero.gameObject);
			return true;
		} else {
			var npc = TryGetNPC(characterName) as MonoBehaviour;
			if (npc != null) {
				Destroy(npc.gameObject);
				return true;
			}

			Debug.LogWarningFormat("There's no hero with name {0}", characterName);
			return false;
		}
	}

	/// <summary>
	/// Destroys every spawned named hero and empties the name map; party heroes are untouched.
	/// </summary>
	public void DestroyAllNamedHero() {

		foreach (var hero in nameToHeroMap) {
			Destroy(hero.Value.gameObject);
		}

		nameToHeroMap.Clear();
	}

	// Get the specified heroName from the dictionary
	public Hero GetHeroByName(string a_strName) {

		if (nameToHeroMap.ContainsKey(a_strName)) {
			return nameToHeroMap[a_strName];
		} else {
			return null;
		}
	}

	/// <summary>
	/// Hero i goes to spawn point i, and once the points run out the remaining heroes reuse the
	/// last one; for example, 3 heroes with 2 points puts the third at point 1. Each hero also gets
	/// that point as its revive point. At least one spawn point is required.
	/// </summary>
	public void SpawnHeroes(Transform[] spawnPoints) {
		int numSpawnPts = spawnPoints.Length;
		Transform spawnPt = spawnPoints[0];

		int numHeroes = _heroes.Count;
		for (int a = 0; a < numHeroes; ++a) {
			Hero hero = _heroes[a];

			if (a < numSpawnPts) {
				spawnPt = spawnPoints[a];
			}

			hero.SetRevivePoint(spawnPt);
			hero.SetIsInsideDnaDoor(false);
			hero.SetPosition(spawnPt.position);
		}
	}

	/// <summary>
	/// Places heroes along the walk-in direction from their spawn point without animating them. The
	/// first sits at walkInDistance and each later hero one walkInSpacing further out, all capped
	/// at the first ground hit.
	/// </summary>
	public void MoveToWalkInStartPositions(Transform[] spawnPoints, Directions walkInDirection) {
		// The direction enum's integer value scales Vector3.left, so its sign chooses the side.
		Vector3 walkInDir = Vector3.left * (int)walkInDirection;
		Transform spawnPoint = spawnPoints[0];
		int numSpawnPts = spawnPoints.Length;
		int numHeroes = _heroes.Count;
		Transform lastSpawnPoint = null;

		float maxWalkInOffset = walkInDistance;
		float walkInOffset = 0f;
		var results = Singleton<DamageManager>.Instance.raycastHits;
		for (int a = 0; a < numHeroes; ++a) {
			Hero hero = _heroes[a];
			if (a < numSpawnPts) {
				spawnPoint = spawnPoints[a];
				// A raycast is made only when a new spawn point comes into use; heroes sharing a
				// point keep stepping from the previous offset.
				if (lastSpawnPoint != spawnPoint) {
					lastSpawnPoint = spawnPoint;
					// The cast covers the furthest hero; for example, walkInDistance 1, spacing 1
					// and 3 heroes gives 3. A hit lowers the cap to the wall distance.
					float maxWalkInDistance = walkInDistance + (numHeroes - 1) * walkInSpacing;
					int numResults = Physics2D.RaycastNonAlloc(spawnPoint.position, walkInDir, results, maxWalkInDistance, Layers.GroundMask);
					if (numResults > 0) {
						Debug.LogWarning("<color=red>SpawnPoint " + spawnPoint + " is too close to wall</color>; setting maxWalkInOffset to " + results[0].distance);
					}
					maxWalkInOffset = numResults > 0 ? results[0].distance : maxWalkInDistance;
					walkInOffset = Mathf.Min(walkInDistance, maxWalkInOffset);
				}
			}

			Vector3 point = spawnPoint.position + walkInDir * walkInOffset;
			// Example with no wall: offsets 1, 2 and 3 for three heroes on one point; with a wall
			// at 1.5 they become 1, 1.5 and 1.5.
			walkInOffset = Mathf.Min(walkInOffset + walkInSpacing, maxWalkInOffset);
			hero.transform.position = point;
			hero.SetRevivePoint(spawnPoint);
		}
	}

	/// <summary>
	/// Sends each hero to its spawn point with a destination offset that starts at 0 for each new
	/// point and grows by walkInSpacing up to the wall cap (0, 1, 2 for three heroes on one point).
	/// It fades the heroes and companion in, then waits until every hero is grounded and no longer
	/// following a transform, and at least until the fade has finished.
	/// </summary>
	public IEnumerator DoWalkInCutscene(Transform[] spawnPoints, Directions walkInDirection) {

		Transform spawnPoint = spawnPoints[0];
		int numSpawnPts = spawnPoints.Length;
		int numHeroes = _heroes.Count;
		float walkInOffset = 0f;
		float maxWalkInOffset = walkInDistance;

		var results = Singleton<DamageManager>.Instance.raycastHits;
		for (int a = 0; a < numHeroes; ++a) {

			if (a < numSpawnPts) {
				spawnPoint = spawnPoints[a];

				walkInOffset = 0f;

				float maxWalkInDistance = walkInDistance + (numHeroes - 1) * walkInSpacing;
				int numResults = Physics2D.RaycastNonAlloc(spawnPoint.position, Vector3.left * (int)walkInDirection, results, maxWalkInDistance, Layers.GroundMask);
				maxWalkInOffset = numResults > 0 ? results[0].distance : maxWalkInDistance;
			}

			Hero hero = _heroes[a];
			hero.SetDestination(spawnPoint, walkInOffset);

			walkInOffset = Mathf.Min(walkInOffset + walkInSpacing, maxWalkInOffset);
		}

		float tweenStartTime = Time.time;

		// Fade in all the heroes over 0.8 seconds.
		LeanTween.value(gameObject, SetColorAllHeroes, Color.clear, Color.white, 0.8f);

		yield return null;

		for (int n = 0; n < numHeroes; ++n) {
			Hero hero = _heroes[n];
			// Heroes are waited on one after another; earlier heroes are not checked again.
			while (!hero.grounded || hero.followTransform != null) {
				yield return null;
			}
		}

		// Pads the wait so the coroutine never ends before the 0.8 second fade; for example, 0.5
		// seconds spent waiting adds 0.3 more.
		float tweenTimeElapsed = Time.time - tweenStartTime;
		if (tweenTimeElapsed < 0.8f) {
			yield return new WaitForSeconds(0.8f - tweenTimeElapsed);
		}
	}

	/// <summary>
	/// Finds the nearest other party hero by squared distance. With limitToggleDistance, only
	/// heroes closer than the squared toggle distance and within 5 units vertically qualify;
	/// otherwise any distance counts. Returns null when no hero qualifies.
	/// </summary>
	public Hero GetClosestHero(Hero thisHero) {
		Vector3 heroPosition = thisHero.transform.position;
		Hero closestHero = null;
		float closestDistance;

		if (limitToggleDistance) {
			closestDistance = toggleDistance;
		} else {
			closestDistance = float.MaxValue;
		}

		int numHeroes = _heroes.Count;
		for (int i = 0; i < numHeroes; i++) {
			Hero hero = _heroes[i];
			if (hero != thisHero) {
				float distanceSqr = (hero.transform.position - heroPosition).sqrMagnitude;

				if (limitToggleDistance && distanceSqr < closestDistance) {
					if (Mathf.Abs(hero.transform.position.y - heroPosition.y) <= 5f) {
						closestHero = hero;
						closestDistance = distanceSqr;
						continue;
					}
				}

				if (!limitToggleDistance && distanceSqr < closestDistance) {
					closestHero = hero;
					closestDistance = distanceSqr;
				}
			}
		}

		return closestHero;
	}

	/// <summary>
	/// Gives the first matching hero's position as a fraction of the current room; for example, x
	/// 15 in a room starting at 10 and 20 wide gives 0.25. Returns the zero vector when no hero
	/// matches.
	/// </summary>
	public Vector2 GetHeroPosition(HeroTypes targetHero) {
		Room room = RoomManager.S.currentRoom;
		Vector2 leftBottomPosition = room.GetLeftBottomPosition();
		Vector2 roomSize = room.GetRoomSize();
		Vector2 result = Vector2.zero;

		int numHeroes = _heroes.Count;
		for (int i = 0; i < numHeroes; i++) {
			Hero hero = _heroes[i];
			if (hero.thisHeroType == targetHero) {
				result.x = (hero.transform.position.x - leftBottomPosition.x) / roomSize.x;
				result.y = (hero.transform.position.y - leftBottomPosition.y) / roomSize.y;
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// Waits for the DLC manager to initialize. Then, for each enabled DLC that exists, is
	/// available and is unlocked, and whose skin targets a hero, NPC or companion present in the
	/// scene, requests its asset with OnHeroSkinDLCLoaded as the callback.
	/// </summary>
	private IEnumerator InitializeHeroSkins() {
		List<int> enabledDLCs = DataManager.Instance.playerData.enabledDLCs;
		if (enabledDLCs.Count == 0) {
			Debug.LogWarning("InitializeHeroSkins no DLCs enabled");
			yield break;
		}

		DLCManager dlcManager = Singleton<DLCManager>.Instance;
		while (!dlcManager.IsInit) {
			yield return null;
		}

		List<int> availableDLCs = dlcManager.availableDLCs;
		if (availableDLCs == null) {
			Debug.LogWarning("InitializeHeroSkins no DLCs available");
			yield break;
		}

		for (int iDlc = 0; iDlc < enabledDLCs.Count; ++iDlc) {
			int dlcID = enabledDLCs[iDlc];
			// dlcInfos is indexed directly by DLC ID.
			DLCManager.DLCInfo dlcInfo = dlcManager.dlcInfos[dlcID];
			if (dlcInfo == null) {
				Debug.LogWarning("DLC " + dlcID + ": enabled, but not does not exist");
				continue;
			}
			if (!availableDLCs.Contains(dlcID)) {
				Debug.LogWarning("DLC " + dlcID + " - " + dlcInfo.nameTextID + ": enabled, but not available");
				continue;
			}

			if (dlcManager.IsDLCLocked(dlcInfo)) {
				continue;
			}

			bool anySkinIsInScene = false;

			for (int i = 0, imax = dlcInfo.assetInfos.Count; i < imax; ++i) {
				DLCManager.DLCAssetInfo assetInfo = dlcInfo.assetInfos[i];
				HeroTypes heroType = GetHeroTypeForDLC(assetInfo.dlcType);
				if (heroType != HeroTypes.NONE) {
					if (_typeToHeroMap.ContainsKey(heroType) || _typeToNpcMap.ContainsKey(heroType) || heroType == HeroTypes.KOBO && _koboCompanion != null) {
						anySkinIsInScene = true;
						break;
					}
				}
			}

			if (anySkinIsInScene) {
				dlcManager.GetDLCAsset(dlcInfo, OnHeroSkinDLCLoaded);
			} else {
				Debug.LogWarning("DLC " + dlcID + " - " + dlcInfo.nameTextID + ": enabled, but does not have any hero skins or hero is not in the scene");
			}
		}
	}

	/// <summary>
	/// Applies a skin to a single character. Loads the first enabled, available, unlocked DLC that
	/// has a skin for its type, then stops. Characters that are neither a Hero nor an NPC are
	/// skipped.
	/// </summary>
	public void TryApplyHeroSkin(CutsceneCharacter cc) {
		HeroTypes ccHeroType;

		if (cc is Hero) {
			ccHeroType = (cc as Hero).GetHeroType();
		} else if (cc is NPC) {
			ccHeroType = (cc as NPC).npcType;
		} else {
			return;
		}


		List<int> enabledDLCs = DataManager.Instance.playerData.enabledDLCs;
		int numEnabledDLCs = enabledDLCs.Count;
		if (numEnabledDLCs == 0) {
			return;
		}

		DLCManager dlcManager = Singleton<DLCManager>.Instance;
		List<int> availableDLCs = dlcManager.availableDLCs;
		if (availableDLCs == null) {
			return;
		}

		for (int iDlc = 0; iDlc < numEnabledDLCs; ++iDlc) {
			int dlcID = enabledDLCs[iDlc];
			if (!availableDLCs.Contains(dlcID)) {
				continue;
			}

			DLCManager.DLCInfo dlcInfo = dlcManager.dlcInfos[dlcID];
			if (dlcInfo == null || dlcManager.IsDLCLocked(dlcInfo)) {
				continue;
			}

			foreach (var assetInfo in dlcInfo.assetInfos) {
				HeroTypes heroType = GetHeroTypeForDLC(assetInfo.dlcType);
				if (heroType != HeroTypes.NONE && ccHeroType == heroType) {
					dlcManager.GetDLCAsset(dlcInfo, OnHeroSkinDLCLoaded);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Only the three skin types map to heroes; any other DLC type gives NONE, which the callers
	/// ignore.
	/// </summary>
	private HeroTypes GetHeroTypeForDLC(DLCManager.DLCType dlcType) {
		switch (dlcType) {
			case DLCManager.DLCType.BartSkin: {
				return HeroTypes.BART;
			}
			case DLCManager.DLCType.CluSkin: {
				return HeroTypes.CLU;
			}
			case DLCManager.DLCType.KoboSkin: {
				return HeroTypes.KOBO;
			}
		}

		return HeroTypes.NONE;
	}

	/// <summary>
	/// Callback for a loaded DLC: applies each skin asset to its hero type. An asset for a type not
	/// in the scene is only logged, by SetHeroSkin.
	/// </summary>
	void OnHeroSkinDLCLoaded(DLCManager.DLCInfo dlcInfo) {
		for (int i = 0, imax = dlcInfo.assetInfos.Count; i < imax; ++i) {
			DLCManager.DLCAssetInfo assetInfo = dlcInfo.assetInfos[i];
			HeroTypes heroType = GetHeroTypeForDLC(assetInfo.dlcType);
			if (heroType != HeroTypes.NONE) {
				SetHeroSkin(heroType, assetInfo.asset);
			}
		}
	}

	/// <summary>
	/// Assets that are not an AnimatorOverrideController are ignored. The target is looked up first
	/// as a party hero, then as a registered NPC of that type, then as the companion for KOBO.
	/// </summary>
	public void SetHeroSkin(HeroTypes heroType, UnityEngine.Object asset) {
		AnimatorOverrideController skinController = asset as AnimatorOverrideController;
		if (skinController == null) {
			return;
		}

		CutsceneCharacter character = GetHero(heroType);
		if (character == null && _typeToNpcMap.ContainsKey(heroType)) {
			character = _typeToNpcMap[heroType];
		}

		if (character == null && heroType == HeroTypes.KOBO) {
			character = _koboCompanion;
		}

		if (character != null) {
			GUIDebugMenuManager.LogColor("green", "SetHeroSkin type " + heroType + ", character " + character + ", skin " + skinController);
			character.SetSkin(skinController);
		} else {
			GUIDebugMenuManager.LogColor("magenta", "SetHeroSkin " + heroType + " is not in scene");
		}
	}

	/// <summary>
	/// Unlike SetHeroSkin, this does not fall back to the companion.
	/// </summary>
	public void ResetHeroSkin(HeroTypes heroType) {
		CutsceneCharacter character = GetHero(heroType);
		if (character == null && _typeToNpcMap.ContainsKey(heroType)) {
			character = _typeToNpcMap[heroType];
		}

		if (character != null) {
			GUIDebugMenuManager.LogColor("yellow", "reset " + heroType + " skin ");
			character.ResetSkin();
		}
	}

	/// <summary>
	/// Sets the flag on every party hero; named heroes and NPCs are untouched.
	/// </summary>
	public void SetHeroBuildControl(bool target) {
		foreach (var hero in _heroes) {
			hero.heroBuildControll = target;
		}
	}

	public void SetHeroFireControl(bool target) {
		foreach (var hero in _heroes) {
			hero.heroActionControll = target;
		}
	}

	/// <summary>
	/// Places every hero on the entry point and returns their follow-point nodes to the pool, so
	/// trails from the previous room are dropped. The destruct waiting list is cleared as well.
	/// </summary>
	public void EnterRoom(Room enterRoom, Vector3 enterPoint) {
		foreach (Hero hero in _heroes) {
			hero.transform.position = enterPoint;
			hero.ReturnFollowPointNodesToPool();
		}

		DestructWaitingList.S.ClearObject();
	}

	public void SetHeroConstraintPosition(bool enabled) {
		constrainHeroPosition = enabled;
	}

	/// <summary>
	/// When constraining is on and a room is current, clamps x and y between the room's corners;
	/// for example, x 25 in a room spanning 0 to 20 becomes 20.
	/// </summary>
	public void TryConstrainHeroPosition(Transform heroTransform) {
		Room room = RoomManager.S.currentRoom;

		if (constrainHeroPosition && room != null) {
			Vector3 pos = heroTransform.position;
			Vector2 leftBottomPosition = room.GetLeftBottomPosition();
			Vector2 rightTopPosition = room.GetRightTopPosition();
			pos.x = Mathf.Min(rightTopPosition.x, Mathf.Max(leftBottomPosition.x, pos.x));
			pos.y = Mathf.Min(rightTopPosition.y, Mathf.Max(leftBottomPosition.y, pos.y));
			heroTransform.position = pos;
		}
	}

	/// <summary>
	/// Returns the distance from heroPosition to the centre of the nearest collider in overlapArea
	/// that qualifies: a repairable or fusion building (only with a heal trigger) or a resource
	/// mine the weapon can hit. Returns float.MaxValue when nothing matches or the game is not in
	/// play.
	/// </summary>
	public float GetDistanceToClosestNonEnemyTarget(Vector2 heroPosition, Collider2D overlapArea, WeaponTypes currentWeaponType, HealTrigger healTrigger) {
		if (GameManager.S.currentGameStatus != GameStatuses.IN_GAME) {
			return float.MaxValue;
		}

		Collider2D[] overlaps;
		int numOverlaps;

		bool wasAreaEnabled = overlapArea.enabled;
		// The area collider is enabled only for the query and then restored, and trigger hits are
		// switched on only around the query, so the global physics setting ends unchanged.
		overlapArea.enabled = true;
		bool canRepairBuildings = healTrigger != null;
		// With a heal trigger the query uses the heal layer, so resource mines are found only if
		// they are on that layer.
		LayerMask matchLayer = canRepairBuildings ? healTrigger.healLayer : Layers.ResourceMineMask;


		bool originalOverlapTriggers = Physics2D.queriesHitTriggers;
		Physics2D.queriesHitTriggers = true;
		Singleton<DamageManager>.Instance.GetOverlapAreaResults(overlapArea, matchLayer, out overlaps, out numOverlaps);
		Physics2D.queriesHitTriggers = originalOverlapTriggers;

		overlapArea.enabled = wasAreaEnabled;

		Collider2D closestBuildableOrResource = null;
		float closestMatchSqrDistance = float.MaxValue;
		for (int i = 0; i < numOverlaps; ++i) {
			Collider2D collider = overlaps[i];

			if (IsRepairableOrResourceMine(collider, currentWeaponType, canRepairBuildings)) {
				Vector2 delta = (Vector2)collider.bounds.center - heroPosition;
				float distSqr = delta.sqrMagnitude;
				if (distSqr < closestMatchSqrDistance) {
					closestBuildableOrResource = collider;
					closestMatchSqrDistance = distSqr;
				}
			}
		}

		return closestBuildableOrResource != null ? Mathf.Sqrt(closestMatchSqrDistance) : float.MaxValue;
	}

	/// <summary>
	/// Buildables count only when repairing is possible and the building is in the Fusion state or
	/// repairable. Mines count when their vulnerable weapon mask is 0, has all bits set (-1), or
	/// shares a bit with the current weapon.
	/// </summary>
	protected bool IsRepairableOrResourceMine(Collider2D collider, WeaponTypes currentWeaponType, bool canRepairBuildings) {

		if (canRepairBuildings) {
			var buildable = collider.GetComponent<Buildable>();
			if (buildable != null) {
				if (buildable.state == BuildableState.Fusion || buildable.IsRepairable()) {
					return true;
				}
			}
		}

		var resourceMine = collider.GetComponent<DestructibleInteractiveResourceMine>();
		if (resourceMine == null) {
			return false;
		}

		var mineAllowed = resourceMine.vulnerableWeapon;

		// Example: mask 0b0101 with weapon 0b0100 matches; with weapon 0b0010 it does not.
		if (mineAllowed == 0 || mineAllowed == (WeaponTypes)(-1) || (mineAllowed & currentWeaponType) != 0) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Collects resource mine components within the circle, including trigger colliders. results is
	/// cleared first, and DamageManager's shared overlap buffer caps how many colliders are seen.
	/// </summary>
	public void FindResourceMinesInRadius(Vector2 point, float radius, ref List<DestructibleInteractiveResourceMine> results) {
		Collider2D[] overlapResults = Singleton<DamageManager>.Instance.overlapResults;
		results.Clear();
		bool originalOverlapTriggers = Physics2D.queriesHitTriggers;
		Physics2D.queriesHitTriggers = true;
		int numOverlaps = Physics2D.OverlapCircleNonAlloc(point, radius, overlapResults, Layers.ResourceMineMask);
		Physics2D.queriesHitTriggers = originalOverlapTriggers;
		for (int i = 0; i < numOverlaps; ++i) {
			DestructibleInteractiveResourceMine resourceMine = overlapResults[i].GetComponent<DestructibleInteractiveResourceMine>();
			if (resourceMine != null) {
				results.Add(resourceMine);
			}
		}
	}

	/// <summary>
	/// Only moving or acting heroes have their horizontal velocity zeroed; other heroes keep their
	/// state.
	/// </summary>
	public void StopMovementAllHeroes() {
		foreach (Hero hero in _heroes) {
			if (hero.heroStatus == PlayerStatus.MOVING || hero.heroStatus == PlayerStatus.ACTION) {
				hero.SetVelocityX(0f);
			}
		}
	}

	/// <summary>
	/// Restarts movement only for moving or acting heroes, matching StopMovementAllHeroes.
	/// </summary>
	public void ResumeMovementAllHeroes() {
		foreach (Hero hero in _heroes) {
			if (hero.heroStatus == PlayerStatus.MOVING || hero.heroStatus == PlayerStatus.ACTION) {
				hero.ResumeMovement();
			}
		}
	}

	//using by tween function
	public void SetColorAllHeroes(Color color) {
		// Also tints the companion, so the walk-in fade covers it too.
		foreach (Hero hero in _heroes) {
			hero.heroSprite.color = color;
		}

		if (_koboCompanion != null) {
			_koboCompanion.spriteRenderer.color = color;
		}
	}

	/// <summary>
	/// Each hero checks whether it is attached under objectRoot and detaches itself if so.
	/// </summary>
	public void UnparentHeroesFromDestroyedObject(Transform objectRoot) {
		foreach (Hero hero in heroes) {
			hero.TryUnparentFromDestroyedObject(objectRoot);
		}
	}

	/// <summary>
	/// Only forwards the request to subscribers.
	/// </summary>
	public void SetPlayerColor(int playerID, Color color) {
		if (PlayerColorChangedEvent != null) {
			PlayerColorChangedEvent(playerID, color);
		}
	}
}
