using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Handles GUI control items such as the overarching pause menu, resource indicators,
/// 
/// </summary>
public class MenuManager : MonoBehaviour {
	public static MenuManager S = null;
	/// <summary>
	/// Axis deflection at or beyond this magnitude counts as a step; 0.2 was too sensitive on some
	/// controllers.
	/// </summary>
	const float kAxisThreshold = 0.4f; //how far an axis will need to be tilted from 0 before it is considered to be on "x" or "y"; 0.2 was a little sensetive for certain controllers (ie. Mac)

	[NonSerialized]
	public bool[] isControllerChoosing = new bool[3];
	public List<MenuInfo> menuInfos;
	public List<MenuType> pauseMenus;
	public GameObject hudCanvasPrefab;
	public GameObject characterMenuPrefab;
	public GameObject loadingScreenPrefab;
	public GameObject enemyLevelUIPrefab;
	public GameObject debugMenuPrefab;
	public Transform outScreenMenuPoint;
	public List<ResourceInfo> resourceSprites;
	public GameObject chipPrefab1;
	public GameObject chipPrefab10;
	public GameObject chipPrefab25;
	public UITransition.SlideParams pauseSlideRightParams;
	public UITransition.SlideParams pauseSlideLeftParams;
	public Color resourceColorFull = Color.yellow;
	public Color resourceColorAlert = Color.red;
	public static bool isMenuTestMode;
	public List<Vector2> windowedResolutions;
	public int maxSupportedResolutionWidth = 1920; //a 4k display will not be able to use a screen width over 1920
	public Action overrideLBCallback;
	public Action overrideRBCallback;

	GameObject _currentMenuGO;
	int _currentPauseMenuIndex;
	int _previousPauseMenuIndex = -1;
	GameObject _hudGO; //the master HUD that holds all sub-HUDs
	Canvas _hudCanvas;
	TopBarUI _topBar;
	BottomBarUI _bottomBar;
	SubtitleUI _subtitleUI;
	CharacterMenu _characterMenu;
	BuildAreaUI _buildAreaUI;
	BuildAreaUI _buildAreaUIP2;
	EnemyLevelUI _enemyLevelUI;
	Canvas _enemyLevelUICanvas;
	GUIDebugMenuManager _debugMenu;
	bool _isSwitchBannerActive;
	Dictionary<ResourceTypes, ResourceInfo> _resourceInfoMap;
	Dictionary<MenuType, MenuInfo> _menuTypeToMenuInfo;
	bool _isMenuOpen;
	bool _isOpening;
	bool _isClosing;
	UITransition _uiTransition;
	Transform _menuPoint;

	public event Action onMenuOpened;
	public event Action onMenuClosed;
	public GameObject currentMenuGO {
		get { return _currentMenuGO; }
	}
	public Canvas hudCanvas {
		get { return _hudCanvas; }
	}
	public TopBarUI topBar {
		get { return _topBar; }
	}
	public EnemyLevelUI enemyLevelUI {
		get { return _enemyLevelUI; }
	}
	public Canvas enemyLevelUICanvas {
		get { return _enemyLevelUICanvas; }
	}
	public bool isMenuOpen {
		get { return _isMenuOpen; }
	}
	public Transform menuPoint {
		get {
			if(_menuPoint == null) {
				_menuPoint = GUIDisplayManager.S.anchorMiddleCenter;
			}
			return _menuPoint;
		}
	}

	/// <summary>
	/// Singleton: any later copy destroys itself. The instance persists across scene loads only
	/// when it sits at the root, because DontDestroyOnLoad works on root objects.
	/// </summary>
	void Awake() {
		if(S != null) {
			Destroy(gameObject);
			return;
		}
		if(gameObject.transform.parent == null) {
			DontDestroyOnLoad(this);
		}
		S = this;
		Debug.Log("Debug menu disabled in this build");

		// Dictionary.Add throws if two entries in resourceSprites share a type, so each resource
		// type may be listed only once.
		_resourceInfoMap = new Dictionary<ResourceTypes, ResourceInfo>();
		foreach (var resourceInfo in resourceSprites) {
			_resourceInfoMap.Add(resourceInfo.type, resourceInfo);
		}
	}

	void Start() {
		GameManager.S.exitLevelEvent += OnExitLevel;
	}

	void OnExitLevel(string ignore) {
		var hudCanvas = S.topBar;
		if(hudCanvas != null) {
			hudCanvas.SetVisible(false);
			hudCanvas.towerHealth.SetVisible(false);
		}
	}

	public bool IsDebugMenuOpen() {
		return _debugMenu != null && _debugMenu.IsMenuOpen();
	}

	/// <summary>
	/// Overrides which pause menu will display if the shoulder buttons are clicked
	/// </summary>
	/// <param name="overrideMenuType">Override menu type.</param>
	public void OverrideCurrentPauseMenuIndex(MenuType overrideMenuType) {
		// Unknown menu types are ignored. The old index is kept so CloseMenu can also hide the
		// menu that was shown before.
		var indexOfMenu = pauseMenus.IndexOf(overrideMenuType);
		if(indexOfMenu > -1) {
			_previousPauseMenuIndex = _currentPauseMenuIndex;
			_currentPauseMenuIndex = indexOfMenu;
		}
	}

	public void OpenPauseMenu() {
		_isSwitchBannerActive = true;
		var menuType = pauseMenus[_currentPauseMenuIndex];
		DelayOpenMenu(menuType);
	}

	/// <summary>
	/// This wraps only once, so offsets must lie within ±Count. Example with 4 menus: index 3 with
	/// +1 gives 0, and index 0 with -1 gives 3.
	/// </summary>
	int GetCurrPauseMenuIndexWithOffset(int offset) {
		int index = _currentPauseMenuIndex + offset;
		int total = pauseMenus.Count;
		if(index >= total) {
			index -= total;
		}
		if(index < 0) {
			index += total;
		}
		return index;
	}

	public MenuInfo GetPauseMenuInfoWithOffset(int offset) {
		int index = GetCurrPauseMenuIndexWithOffset(offset);
		var menuType = pauseMenus[index];
		return GetMenuInfo(menuType);
	}

	public void TransitionToMenuWithOffset(int offset) {
		// Any offset that is not positive, including 0, counts as a move to the left.
		var direction = offset > 0 ? Directions.RIGHT : Directions.LEFT;
		var musicManager = MusicManager.S;
		musicManager.PlayShot(direction == Directions.RIGHT ? musicManager.sfx_tabRight : musicManager.sfx_tabLeft);
		var currentMenuType = pauseMenus[_currentPauseMenuIndex];
		var currentMenuInfo = GetMenuInfo(currentMenuType);
		var currentInstance = currentMenuInfo.instance;
		// The outgoing menu slides out in the direction opposite to the incoming one, so the two
		// move together like a tab swipe.
		GUIDisplayManager.SetUiActive(currentInstance, false, direction == Directions.RIGHT ? pauseSlideLeftParams : pauseSlideRightParams);
		_previousPauseMenuIndex = _currentPauseMenuIndex;
		_currentPauseMenuIndex = GetCurrPauseMenuIndexWithOffset(offset);
		var nextMenuType = pauseMenus[_currentPauseMenuIndex];
		var nextMenuInfo = GetMenuInfo(nextMenuType);
		var nextGO = nextMenuInfo.GetInstance();
		_uiTransition = GUIDisplayManager.SetUiActive(nextGO, true, direction == Directions.RIGHT ? pauseSlideRightParams : pauseSlideLeftParams);
		// Menus that have no Canvas of their own are parented under the pause menu point; menus
		// that do have one are moved to the root.
		if(nextGO.GetComponent<Canvas>() == null) { //move next get to be child of pause menu if next get was not loaded as a Canvas
			nextGO.transform.SetParent(menuPoint, false);
		} else {
			nextGO.transform.SetParent(null, false);
		}
		nextGO.transform.localPosition = Vector3.zero;
		_currentMenuGO = nextGO;
		UpdatePauseMenuTopBar();
	}
	
	void UpdatePauseMenuTopBar() {
		var menuType = pauseMenus[_currentPauseMenuIndex];
		var menuInfo = GetMenuInfo(menuType);
		var topBar = GetTopBarUI();
		topBar.SetHealthUIActive(menuInfo.showHeroHealth);
		topBar.SetResourcesPanelActive(menuInfo.showResources);
		// The banner shows the thumbnails of the neighbouring menus, which become the LB/RB
		// targets.
		if(_isSwitchBannerActive) {
			var prevMenuInfo = GetPauseMenuInfoWithOffset(-1);
			var nextMenuInfo = GetPauseMenuInfoWithOffset(1);
			var prevSprite = prevMenuInfo.sprite;
			var nextSprite = nextMenuInfo.sprite;
			topBar.ShowShoulderButtons(prevSprite, nextSprite);
		}
	}

	/// <summary>
	/// Set the shoulder buttons (LB/RB) to either be active or inactive on the pause menu.
	/// </summary>
	/// <param name="active">If set to <c>true</c> active.</param>
	public void SetShoulderButtonsActive(bool active) {
		_isSwitchBannerActive = active;
		if(active) {
			UpdatePauseMenuTopBar();
		} else if(_topBar != null) {
			_topBar.HideShoulderButtons();
		}
	}

	/// <summary>
	/// Sets the resource displays (Health/Mana/Bloom/Chip) and hero status (Bart/Clu) to either provided state
	/// </summary>
	/// <param name="active">If set to <c>true</c> is active.</param>
	public void SetResourceDisplaysActive(bool active) {
		// A hide request returns early when there is no top bar, so the HUD is not created only to
		// be hidden. A show request creates it through GetTopBarUI.
		if(!active && _topBar == null) {
			return;
		}
		var menuInfo = GetTopBarUI();
		menuInfo.SetResourcesPanelActive(active);
	}

	/// <summary>
	/// Opens the menu with given info, waiting until the provided menu is during a transition
	/// </summary>
	/// <param name="menuType">Menu type.</param>
	public void DelayOpenMenu(MenuType menuType) {
		// Requests that arrive while an open or close is already running are dropped, not queued.
		if(_isOpening || _isClosing) {
			return;
		}
		StartCoroutine(DoDelayOpenMenu(menuType));
	}
	
	IEnumerator DoDelayOpenMenu(MenuType menuType) {
		_isOpening = true;
		yield return null; //wait one frame for current any menu calls to finish
		var menuInfo = GetMenuInfo(menuType);
		var menuInstance = menuInfo.instance;
		if(menuInstance != null) {
			var menuUiTransition = menuInstance.GetComponent<UITransition>();
			if(menuUiTransition != null) {
				// Waits for the menu's own transition to finish, for example a close that is still
				// playing, before reopening it.
				while(menuUiTransition.IsTransitionInProgress()) {
					yield return null;
				}
			}
		}
		OpenMenu(menuType);
		_isOpening = false;
	}

	/// <summary>
	/// Opens the menu with given MenuType.
	/// </summary>
	/// <param name="menuType">Menu type.</param>
	public void OpenMenu(MenuType menuType) {
		var menuInfo = GetMenuInfo(menuType);
		// Hidden first, so a pause menu's top bar set up by OpenMenu stays shown.
		if (_topBar != null) {
			_topBar.SetVisible(false);
		}
		OpenMenu(menuInfo.GetInstance());
	}

	/// <summary>
	/// Opens the menu with given menu instance (canvas / GameObject) (mostly utilized by DialogueCharacterCustomization.cs).
	/// </summary>
	/// <param name="menuGO">Menu GameObject.</param>
	public void OpenMenu(GameObject menuGO) {
		// The pause sound plays only when no menu was open before, so swapping from one open menu
		// to another stays silent.
		if(!_isMenuOpen) {
			var sfx = MusicManager.S;
			sfx.PlayShot(sfx.sfx_pause);
		}

		_currentMenuGO = menuGO;
		GUIDisplayManager.SetUiActive(menuGO, true);

		_isMenuOpen = true;
		// Every controller slot is reset to "choosing", and the axis offsets are cleared, so a
		// stick held while the menu opened does not move the cursor straight away.
		ResetIsControllerChoosing();
		InputManager.S.ResetPlayerAxisOffsets();

		if(_isSwitchBannerActive) {//during DM scene, the active pause menu might be able to be swapped via LB/RB, which modifies the Top UI to show that is a switchable option 
			UpdatePauseMenuTopBar();
		}
		UpdateCanvasOrder(_currentMenuGO);
		if(onMenuOpened != null) {
			onMenuOpened();
		}
	}

	public void DelayCloseMenu(GameObject menuGO) {
		if(_isClosing || _isOpening) {
			return;
		}
		StartCoroutine(DoDelayCloseMenu(menuGO));
	}
	
	IEnumerator DoDelayCloseMenu(GameObject menuGO) {
		_isClosing = true;
		yield return null; //wait one frame for current any menu calls to finish
		if(menuGO != null) {
			CloseMenu(menuGO);
		}
		_isClosing = false;
	}

	public void CloseMenuThenCall(GameObject menuGO, Action closeCallback) {
		StartCoroutine(_CloseMenuThenCall(menuGO, closeCallback));
	}

	/// <summary>
	/// The callback runs only after the menu object is actually inactive, that is after its close
	/// transition ends. It waits forever if the object never deactivates.
	/// </summary>
	IEnumerator _CloseMenuThenCall(GameObject menuGO, Action closeCallback) {
		CloseMenu(menuGO);
		while(menuGO.activeSelf) {
			yield return null;
		}
		closeCallback();
	}

	/// <summary>
	/// Closes the menu with menu instance GameObject (Canvas).
	/// </summary>
	/// <param name="menuGO">Menu G.</param>
	public void CloseMenu(GameObject menuGO) {
		// Hides the current and the previous tab when they are not the menu being closed, so a tab
		// still sliding out is not left on screen.
		if(_isSwitchBannerActive) {//close the current menu + tab out to another just in case the transitioning menu is off
			var currentMenuType = pauseMenus[_currentPauseMenuIndex];
			var currentMenuInfo = GetMenuInfo(currentMenuType);
			var currentInstance = currentMenuInfo.instance;
			if(currentInstance != null && currentInstance != menuGO && currentInstance.activeSelf) {
				GUIDisplayManager.SetUiActive(currentInstance, false);
			}
			if(_previousPauseMenuIndex > -1 && _previousPauseMenuIndex != _currentPauseMenuIndex) {
				var previousMenuType = pauseMenus[_previousPauseMenuIndex];
				var previousMenuInfo = GetMenuInfo(previousMenuType);
				var previousInstance = previousMenuInfo.instance;
				if(previousInstance != null && previousInstance != menuGO && previousInstance.activeSelf) {
					GUIDisplayManager.SetUiActive(previousInstance, false);
				}
			}
		}

		_currentMenuGO = null;
		_isMenuOpen = false;

		if(_isSwitchBannerActive) {
			if(_topBar != null) {
				_topBar.HideShoulderButtons();
			}
			_isSwitchBannerActive = false;
		}

		GUIDisplayManager.SetUiActive(menuGO, false);

		// The top bar comes back only during live gameplay: not on the title screen, with heroes
		// present, no end result, and no level loading.
		bool isTopBarActive = !TitleScreen.isTitleScreenActive && HeroManager.S.heroes.Count > 0 &&
			GameManager.S.GetEndGameResult() == EndGameType.None && !GameManager.S.IsLoadingLevel();
		if (_topBar != null) {
			_topBar.SetVisible(isTopBarActive);
		}
		if (_bottomBar != null) {
			GUIDisplayManager.SetUiActive(_bottomBar.gameObject, false);
		}

		var sfx = MusicManager.S;
		sfx.PlayShot(sfx.sfx_back);

		if(onMenuClosed != null) {
			onMenuClosed();
		}
	}

	public MenuInfo GetMenuInfo(MenuType menuType) {
		if(_menuTypeToMenuInfo == null) {
			_menuTypeToMenuInfo = new Dictionary<MenuType, MenuInfo>();
			foreach (var menuInfo in menuInfos) {
				_menuTypeToMenuInfo.Add(menuInfo.menuType, menuInfo);
			}
		}
		// The map is built on first use. A menu type that appears twice in menuInfos makes Add
		// throw, and a type with no entry makes the indexer throw.
		return _menuTypeToMenuInfo[menuType];
	}

	public GameObject GetMenuGO(MenuType menuType) {
		MenuInfo menuInfo = GetMenuInfo(menuType);
		return menuInfo.GetInstance();
	}

	// used by both CharacterMenu.cs & UpgradeMenu.cs
	public static Vector2 GetCursorOffsetFromInputAxis(Vector2 axis, ref bool isTriggered) {
		var axisOffset = Vector2.zero;
		var isAxisYChanged = Mathf.Abs(axis.y) >= kAxisThreshold;
		var isAxisXChanged = Mathf.Abs(axis.x) >= kAxisThreshold;
		if(!isTriggered && isAxisYChanged) {
			axisOffset.y = axis.y > 0 ? 1 : -1;
			isTriggered = true;
		} else if(!isTriggered) {
			if(isAxisXChanged) {
				axisOffset.x = axis.x > 0 ? 1 : -1;
				isTriggered = true;
			}
		}
		if(!isAxisYChanged && !isAxisXChanged) {
			isTriggered = false;
		}
		return axisOffset;
	}

	void Update() {
		if(!_isMenuOpen) {
			return;
		}
		// Tab switching is ignored while the previous slide is still running, and only the first
		// player pressing a shoulder button this frame is handled.
		if(_isSwitchBannerActive) {
			if(_uiTransition != null) {
				if(_uiTransition.IsTransitionInProgress()) {
					return;
				}
				_uiTransition = null;
			}
			var im = InputManager.S;
			for (int playerId = 0, playerCount = im.playerCount; playerId < playerCount; playerId++) {
				if(im.GetButtonDown(InputActionID.UIRightTrigger, playerId)) {
					if(overrideRBCallback != null) {
						overrideRBCallback();
					} else {
						TransitionToMenuWithOffset(1);
					}
					break;
				} else if(im.GetButtonDown(InputActionID.UILeftTrigger, playerId)) {
					if(overrideLBCallback != null) {
						overrideLBCallback();
					} else {
						TransitionToMenuWithOffset(-1);
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Stacks the canvases from bottom to top: letterbox, then the menu, then dialogue, then the
	/// HUD. A canvas is only ever raised, never lowered, and a higher existing order becomes the
	/// floor for the ones after it.
	/// </summary>
	public void UpdateCanvasOrder(GameObject menuGO = null) {
		var nextOrder = 0;
		if(_subtitleUI != null) {
			_subtitleUI.letterboxCanvas.sortingOrder = nextOrder;
			nextOrder++;
		}
		if(menuGO == null) {
			menuGO = _currentMenuGO;
		}
		if(menuGO != null) {
			Canvas menuCanvas = menuGO.GetComponent<Canvas>();
			if(menuCanvas != null) {
				if(menuCanvas.sortingOrder < nextOrder) {
					menuCanvas.sortingOrder = nextOrder;
					nextOrder++;
				} else {
					nextOrder = menuCanvas.sortingOrder + 1;
				}
			}
		}
		var dialogueCanvas = DialogController.S.canvas;
		if(dialogueCanvas != null) {
			if(dialogueCanvas.sortingOrder < nextOrder) {
				dialogueCanvas.sortingOrder = nextOrder;
				nextOrder++;
			} else {
				nextOrder = dialogueCanvas.sortingOrder + 1;
			}
		}
		if(_hudCanvas != null && _hudCanvas.sortingOrder < nextOrder) {
			_hudCanvas.sortingOrder = nextOrder;
			nextOrder++;
		}
	}

	public void ResetIsControllerChoosing() {
		// The array has three slots, so the indices are fixed at 0 to 2.
		isControllerChoosing[0] = true;
		isControllerChoosing[1] = true;
		isControllerChoosing[2] = true;
	}

	public Sprite GetSpriteForResourceType(ResourceTypes resourceType) {
		return _resourceInfoMap[resourceType].sprite;
	}

	public GameObject GetDropPrefabForResourceType(ResourceTypes resourceType) {
		return _resourceInfoMap[resourceType].dropPrefab;
	}

	/// <summary>
	/// Full resources always use the shared full colour and ignore the per-type colour.
	/// </summary>
	public Color GetResourceTextColor(ResourceTypes resourceType, bool isFull) {
		return isFull ? resourceColorFull : _resourceInfoMap[resourceType].textColor;
	}

	public ResourceInfo GetResourceInfo(ResourceTypes resourceType) {
		return _resourceInfoMap[resourceType];
	}

	/// <summary>
	/// Sets the text to a provided text value and wraps the text if it goes over a provided size.
	/// </summary>
	/// <param name="textMesh">Text mesh.</param>
	/// <param name="text">The updated text value.</param>
	/// <param name="maxLineWidth">Max line width.</param>
	public static void SetTextAndWrap(TextMesh textMesh, string text, float maxLineWidth) {
		textMesh.text = text;
		var meshRenderer = textMesh.GetComponent<Renderer>();
		// Greedy word wrap: each word is added to the current line and moved to a new line if the
		// rendered extent exceeds the limit. Only the x extent (half-width) is compared, and a
		// single word that is too long still stays on its own line.
		if(meshRenderer.bounds.extents.x > maxLineWidth){
			var splits = text.Split(' ');
			var wrappedText = splits[0];
			textMesh.text = wrappedText;
			for (int i = 1; i < splits.Length; i++) {
				textMesh.text = wrappedText + " " + splits[i];
				if(meshRenderer.bounds.extents.x > maxLineWidth) {
					// This check measures the whole text so far, not only the last line, so after
					// the first break each later word also goes onto a new line.
					wrappedText = wrappedText + "\n" + splits[i];
				} else {
					wrappedText = textMesh.text;
				}
			}
			textMesh.text = wrappedText;
		}
	}

	/// <summary>
	/// The HUD is created once and persists across scenes, with its bars hidden until a getter asks
	/// for them.
	/// </summary>
	void InitHudCanvas() {
		if(_hudGO == null) {
			_hudGO = Instantiate(hudCanvasPrefab);
			DontDestroyOnLoad(_hudGO);
			_hudCanvas = _hudGO.GetComponent<Canvas>();
			_topBar = _hudGO.GetComponentInChildren<TopBarUI>();
			_bottomBar = _hudGO.GetComponentInChildren<BottomBarUI>();
			_subtitleUI = _hudGO.GetComponentInChildren<SubtitleUI>();
			_buildAreaUI = _hudGO.GetComponentInChildren<BuildAreaUI>();
			_topBar.gameObject.SetActive(false);
			_bottomBar.gameObject.SetActive(false);
			_buildAreaUI.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Gets the TopBar part of the HUD at the top of the screen. Also sets the TopBarUI game object to be active
	/// </summary>
	/// <returns>The top bar UI.</returns>
	public TopBarUI GetTopBarUI() {
		if(_hudGO == null) {
			InitHudCanvas();
			// The resources panel is refreshed only on first creation; later calls just
			// re-activate the bar.
			_topBar.UpdateResourcesPanel();
		}
		_topBar.gameObject.SetActive(true);
		return _topBar;
	}

	/// <summary>
	/// Gets the BottomBarUI part of the HUD, located at the bottom of the screen
	/// </summary>
	/// <returns>The bottom bar UI.</returns>
	public BottomBarUI GetBottomBarUI() {
		if(_hudGO == null) {
			InitHudCanvas();
		}
		_bottomBar.gameObject.SetActive(true);
		return _bottomBar;
	}

	public SubtitleUI GetSubtitleUI() {
		if(_hudGO == null) {
			InitHudCanvas();
		}
		return _subtitleUI;
	}

	/// <summary>
	/// Gets the build area user interface part of the HUD.
	/// </summary>
	/// <returns>The build area UI.</returns>
	public BuildAreaUI GetBuildAreaUI(int playerID) {
		if(_hudGO == null) {
			InitHudCanvas();
		}
		// Player 0 uses the HUD's own build UI; any other id shares one cloned copy placed beside
		// it.
		if(playerID == 0) {
			return _buildAreaUI;
		}
		if(_buildAreaUIP2 == null) {
			var go = Instantiate(_buildAreaUI.gameObject);
			go.transform.SetParent(_buildAreaUI.transform.parent, false);
			_buildAreaUIP2 = go.GetComponent<BuildAreaUI>();
		}
		return _buildAreaUIP2;
	}

	public int GetPauseMenuIndexDiff() {
		// A jump of more than one step is treated as a wrap, so its sign is flipped. Example with
		// 4 menus: going from 0 to 3 gives -1.
		int indexDiff = _currentPauseMenuIndex - _previousPauseMenuIndex;
		if(Mathf.Abs(indexDiff) > 1) {
			indexDiff = -1 * (int)Mathf.Sign(indexDiff);
		}
		return indexDiff;
	}

	public void FadeInOutChipUI() {
		var active = _bottomBar != null && _bottomBar.gameObject.activeSelf && _bottomBar.chipGO.activeSelf;
		if(active) {
			_bottomBar.FadeInOut();
		} else { //edge case where the chip UI was just set active by another method (like when entering office building) so the fade coroutine hasn't been started yet
			var bottomBarUI = GetBottomBarUI();
			bottomBarUI.SetDisplayOptions(null, null); //clear out display options
			bottomBarUI.SetChipVisible(true);
			bottomBarUI.SetRpVisible(false);
			bottomBarUI.FadeInOut();
		}
	}

	public void FadeInOutRpUI() {
		var active = _bottomBar != null && _bottomBar.gameObject.activeSelf && _bottomBar.rpGO.activeSelf;
		if(active) {
			_bottomBar.FadeInOut();
		} else { //edge case where the chip UI was just set active by another method (like when entering office building) so the fade coroutine hasn't been started yet
			var bottomBarUI = GetBottomBarUI();
			bottomBarUI.SetDisplayOptions(null, null); //clear out display options
			bottomBarUI.SetRpVisible(true);
			bottomBarUI.SetChipVisible(false);
			bottomBarUI.FadeInOut();
		}
	}

	public CharacterMenu GetCharacterMenu() {
		if(_characterMenu == null) {
			var go = Instantiate(characterMenuPrefab);
			_characterMenu = go.GetComponent<CharacterMenu>();
		}
		return _characterMenu;
	}

	public bool IsShopActive() {
		var shopMenuInfo = GetMenuInfo(MenuType.Shop);
		return (shopMenuInfo.canvas != null) && (shopMenuInfo.canvas.isActiveAndEnabled);
	}

	public EnemyLevelUI GetEnemyLevelUI() {
		if(_enemyLevelUI == null) {
			var go = Instantiate(enemyLevelUIPrefab);
			go.name = enemyLevelUIPrefab.name;
			_enemyLevelUI = go.GetComponent<EnemyLevelUI>();
			_enemyLevelUICanvas = go.GetComponent<Canvas>();
		}
		return _enemyLevelUI;
	}

	/// <summary>
	/// Returns the addition index offset with wraparound
	/// ex: getIndex(0, 3, -1) == 2
	/// 	getIndex(2, 3, 1) == 0
	///		getIndex(6, 8, -3) == 3
	/// </summary>
	/// <returns>The index with wraparound.</returns>
	/// <param name="curr">Curr.</param>
	/// <param name="total">Total.</param>
	/// <param name="offset">Offset.</param>
	public static int AddIndexOffsetWraparound(int curr, int total, int offset) {
		var result = curr + offset;
		while(result < 0) {
			result += total;
		}
		while(total > 0 && result >= total) {
			result -= total;
		}
		return result;
	}

	[Serializable]
	public class MenuInfo {
		public MenuType menuType;
		public string displayName;
		public Sprite sprite; //pop-out thumbnail
		public GameObject menuPrefab;
		public bool showHeroHealth;
		public bool showResources;
		private GameObject _instance;
		[NonSerialized]
		public Canvas canvas;
		public GameObject instance {
			get { return _instance; }
		}
		/// <summary>
		/// The menu is instantiated on first request and the canvas is cached at the same time. The
		/// instance property stays null until this is called.
		/// </summary>
		public GameObject GetInstance() {
			if(_instance == null) {
				_instance = Instantiate(menuPrefab);
				canvas = _instance.GetComponent<Canvas>();
			}
			return _instance;
		}
	}

	[Serializable]
	public struct ResourceInfo {
		public ResourceTypes type;
		public Sprite sprite;
		public Color textColor;
		public GameObject dropPrefab;
	}

}
