/*
 * Keeps a single game manager alive across scene loads and coordinates game flow through it. It
 * holds the current game state on a push/pop stack, where IN_GAME and MENU also set
 * Time.timeScale. It drives level loads through a loading-screen coroutine whose handle doubles as
 * the "is loading" flag, and it routes player input messages to each player's current hero while
 * in game. Menus, cutscenes and camera cutscenes push a state when they start and pop it when they
 * end, so each start call needs a matching finish call. Resource changes pass through
 * AddResourceAmount, which caps amounts, updates metrics and stores the result in the data
 * manager. A level's end result is recorded once; EndCamera then covers the screen, unwinds
 * cutscene states and opens a result menu or an override scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;

public class GameManager : MonoBehaviour
{

    /// <summary>
    /// The single live instance, set in Awake and cleared in OnDestroy; any later GameManager
    /// destroys its own GameObject instead of replacing it.
    /// </summary>
    public static GameManager S;
    /// <summary>
    /// Raised once OnApplicationQuit runs; nothing here lowers it again.
    /// </summary>
    public static bool isShuttingDown;

    /// <summary>
    /// PlayerPrefs keys read in LoadPreferences and written by SetModeAndResolution; fullscreen is
    /// stored as 1 or 0.
    /// </summary>
    private const string kFullScreenPref = "FullScreen";
    private const string kResolutionWidthPref = "ResolutionWidth";
    private const string kResolutionHeightPref = "ResolutionHeight";

    /// <summary>
    /// Build index of the active scene, captured once in Start.
    /// </summary>
    public int sceneNumber; // used in level select menu

    private MusicManager musicManager;
    private CameraManager cameraManager;
    private DataManager dataManager;

    /// <summary>
    /// Each listed type is zeroed by TryResetResources when DoLoadLevel moves to a different scene
    /// and save data exists.
    /// </summary>
    [Tooltip("Count gets set to 0 at the start of each level. The max amount is also limited by wallet size.")]
    public ResourceTypes[] resourcesToResetOnLoadNewLevel;

    /// <summary>
    /// Changed only through SetGameState, so the time scale and GameStateChangedEvent stay in step
    /// with it.
    /// </summary>
    private GameStatuses _currentGameState = GameStatuses.IN_GAME;
    /// <summary>
    /// States to return to: PushGameState saves the current state here, PopGameState restores it or
    /// falls back to IN_GAME when empty, and EndCamera clears it.
    /// </summary>
    private Stack<GameStatuses> _gameStateStack = new Stack<GameStatuses>();
    private EndGameType endGameResult = EndGameType.None;
    /// <summary>
    /// True for the first second after Start on the title screen; TranslateMessage drops every
    /// message while it is set.
    /// </summary>
    private bool ignoreInput = false;
    [NonSerialized]
    public bool isReplayingLevel = false;

    private string endGameTitle = string.Empty;

    protected bool _characterToggleEnabled = true;
    protected bool _characterSwitchEnabled = true;

    public static int MaxPlayerAmount = 2;
    /// <summary>
    /// One slot per player, sized to MaxPlayerAmount in Awake and filled lazily by GetPlayerInfo;
    /// TranslateMessage indexes it directly by player id.
    /// </summary>
    private PlayerInfo[] playerInfos;
    /// <summary>
    /// While true, a player's movement and attack input is also sent to togglehero; StartCutScene
    /// and StartCameraCutScene turn it off.
    /// </summary>
    public bool isHeroMoventSync = false;
    public Hero togglehero = null;
    public bool characterJumpControll = false;
    public bool isTowerHealthShared = true;

    public class PlayerInfo
    {
        public Hero currHero;
        public Hero prevHero;
        public List<Hero> heroSwitchOrder = new List<Hero>();
    }

    [Tooltip("Enemy base health/size are randomized between +/- X percent.")]
    [Range(0f, 0.5f)]
    public float enemySizeAndHealthVariation = 0.25f;
    [Tooltip("Enemy base speed is randomized between +/- X percent.")]
    [Range(0f, 0.5f)]
    public float enemySpeedVariation = 0.25f;

    public float enemyColorVariationMin = 0.85f;
    public int maxItemLevel = 10;
    public float itemImprovementPercent = 0.05f;
    public float itemUpgradeCostIncrease = 1.25f;
    public float ruinhunterPointsPerScrap = 1;
    /// <summary>
    /// Reset to kBuildingOrderStart (5) by ResetBuildingOrder on every scene load handled by
    /// OnSceneLoaded.
    /// </summary>
    public int buildingOrder;
    public const int kBuildingOrderStart = 5;

    public float scrapNameDisplayTime = 2f;
    public float spawnPtIntroFocusTime = 1.0f;
    public float victoryDisplayTime = 2f;
    public float endGameResultsDelay = 2f;

    public List<DifficultySettings> difficultySettings;

    public Texture2D invisibleCursorTex;

    public bool showCutsceneTimeCode = false;

    /// <summary>
    /// Time.time when the level started; GetTimeCounting and BeatGame measure from it.
    /// </summary>
    private float levelStartTime;
    /// <summary>
    /// Seconds between levelStartTime and the BeatGame call, truncated by GetLevelCompleteTime.
    /// </summary>
    private float levelCompleteTime;

    private const string lastBackerLevel = "A2.3";
    public const string feedbackURL = "https://feedback.example/forms/feedback";
    public const string bugsURL = "https://feedback.example/forms/bugs";

    /// <summary>
    /// Overwritten by every LoadLevel call, so a later plain LoadLevel call turns demo mode off.
    /// </summary>
    private bool _isDemoLevel = false;
    public bool isDemoLevel {
        get { return _isDemoLevel; }
    }

    /// <summary>
    /// Also overwritten by every LoadLevel call; it is null for normal levels, and OnBeatLevel
    /// receives it when a level is won.
    /// </summary>
    private AreaLevelData.BonusLevelData _bonusLevelData;
    public AreaLevelData.BonusLevelData bonusLevelData {
        get { return _bonusLevelData; }
    }

    /// <summary>
    /// One-shot replacement for the win or loss menu; EndCamera opens it once and sets it back to
    /// NotInitialized.
    /// </summary>
    private MenuType _overrideEndGameScreen = MenuType.NotInitialized;

    /// <summary>
    /// Non-null while a load coroutine runs; IsLoadingLevel reads it, and LoadLevel and
    /// LoadNextLevelFromCaravan refuse to start while it is set.
    /// </summary>
    private Coroutine _loadLevelCoroutine;

    /// <summary>
    /// Width and height last passed to Screen.SetResolution, seeded with the startup resolution;
    /// SetModeAndResolution compares against it to skip repeated requests.
    /// </summary>
    private Resolution _lastResolutionSet;
    public Resolution lastResolutionSet { get { return _lastResolutionSet; } }
    /// <summary>
    /// Screen resolution at startup; SetFullScreen falls back to it when the stored size is wider
    /// than this.
    /// </summary>
    private Resolution _initialResolution;

    #region EventHandling
    // heroes on screen can change every scene, this event is for when that happens
    public event Action<Hero> heroSwitchedEvent;
    public event Action<string> exitLevelEvent;
    public event Action ReturnToTitleEvent;
    public event Action<GameStatuses> GameStateChangedEvent;
    public event Action LoadingCompleteEvent;
    public event Action CutsceneStartedEvent; 
    public event Action CutsceneEndedEvent;
    /// <summary>
    /// The override returns true to consume the change, so AddResourceAmount does nothing more;
    /// false lets normal handling run.
    /// </summary>
    public delegate bool AddResourceAmountDelegate(ResourceTypes resourceType, int num);
    private AddResourceAmountDelegate _addResourceAmountDelegate;
    #endregion

    public GameStatuses currentGameStatus
    {
        get
        {
            return _currentGameState;
        }
    }

    public EndGameType endGameType
    {
        get
        {
            return endGameResult;
        }
    }

    public bool isBackerBuild
    {
        get { return false; }
    }

    /// <summary>
    /// Subscribed in Start, so only loads after Start reach it, and only the registered instance
    /// reacts. It uncovers the screen if the curtain still hides it, switches to IN_GAME (time
    /// scale 1) and resets the building order.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        if (S == this)
        {
            var curtain = GUIDisplayManager.S ? GUIDisplayManager.S.endCurtain : null;
            // While a loading screen is up, the fade is left to OnLevelLoadedFromGameData, which
            // the loading screen calls when it finishes.
            if (IsLoadingLevel())
            {
                Debug.LogWarning("Fadein screen on scene loaded - can't start, loading screen is still showing");
            }
            else if (curtain != null && !curtain.isFading && curtain.IsVisible())
            {
                // automatic FadeIn-on-start for levels with Hero; in Title scene, TitleScreen.StartFade handles it
                FadeInScreen();
            }

            SetGameState(GameStatuses.IN_GAME);
            ResetBuildingOrder();
        }
    }

    /// <summary>
    /// Reapplies the cursor rules each time the window regains focus; losing focus changes nothing.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            UpdateCursorVisibility();
        }
    }

    /// <summary>
    /// Skipped on consoles. The cursor is shown when windowed or when the debug menu is open. In
    /// fullscreen it is hidden twice over: a software cursor with invisibleCursorTex, plus
    /// Cursor.visible set to false.
    /// </summary>
    public void UpdateCursorVisibility()
    {
        if (PlatformManager.IsConsolePlatform())
        {
            return;
        }

        var isDebugMenuOpen = MenuManager.S.IsDebugMenuOpen();
        // Example: windowed gives visible; fullscreen with the debug menu closed gives hidden;
        // fullscreen with it open gives visible.
        var isCursorVisible = !Screen.fullScreen || isDebugMenuOpen;
        if (isCursorVisible)
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
        else
        {
            // fullscreen, and debug menu isn't open
            Cursor.SetCursor(invisibleCursorTex, Vector2.zero, CursorMode.ForceSoftware);
        }
        Cursor.visible = isCursorVisible;
        GUIDebugMenuManager.LogColor("red", "UpdateCursorVisibility isDebugMenuOpen " + isDebugMenuOpen + ", isCursorVisible " + isCursorVisible + ", fullScreen " + Screen.fullScreen);
    }

    public void ResetBuildingOrder()
    {
        buildingOrder = kBuildingOrderStart;
    }

    // Use this for initialization
    void Awake()
    {
        // A second GameManager destroys its whole GameObject and skips all setup, so S keeps
        // pointing at the first.
        if (S != null)
        {
            Destroy(gameObject);
            return;
        }

        // Keeps this object across scene loads, so the state stack, events and player slots
        // persist between levels.
        DontDestroyOnLoad(this);
        S = this;

        // Applies the saved window mode and size as soon as the singleton exists.
        LoadPreferences();

        // Slots stay null until GetPlayerInfo creates them.
        playerInfos = new PlayerInfo[MaxPlayerAmount];

        Layers.Init();
    }

    void Start()
    {
        Scene scene = SceneManager.GetActiveScene();
        sceneNumber = scene.buildIndex;

        // Starts the level timer for the scene that was open at launch.
        ResetLevelStartTime();

        endGameResult = EndGameType.None;

        // Input reaches heroes only through this subscription; OnDestroy removes it.
        InputManager.S.onTranslateMessage += TranslateMessage;

        musicManager = MusicManager.S;
        dataManager = DataManager.Instance;
        cameraManager = CameraManager.S;

        // Opening and closing menus push and pop MENU, so time stops while any menu is up.
        var menuManager = MenuManager.S;
        menuManager.onMenuOpened += OnMenuOpened;
        menuManager.onMenuClosed += OnMenuClosed;

        UpdateCursorVisibility();

        // On the title screen, input is ignored for one second; otherwise the replay flag is read
        // from save data.
        if (TitleScreen.isTitleScreenActive)
        {
            StartCoroutine(AssignMenuStart());
        }
        else
        {
            isReplayingLevel = dataManager.currentGameData.IsReplayingCurrentLevel();
        }

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    /// <summary>
    /// Skipped on consoles. Each pref falls back to the current screen value, so with no saved
    /// prefs the request matches _lastResolutionSet and the fullscreen state, and
    /// SetModeAndResolution returns without changing anything. Example: on a 1920x1080 windowed
    /// start with no prefs, the request is 1920x1080 windowed and is skipped.
    /// </summary>
    private void LoadPreferences()
    {
        if (PlatformManager.IsConsolePlatform())
        {
            Debug.Log("LoadPreferences: resolution/fullscreen prefs ignored on consoles, " + Application.platform);
            return;
        }

        _initialResolution = Screen.currentResolution;
        _lastResolutionSet = Screen.currentResolution;

        // Saved as 1 or 0; any value above 0 counts as fullscreen.
        var isFullscreenPref = PlayerPrefs.GetInt(kFullScreenPref, Screen.fullScreen ? 1 : 0) > 0;
        var widthPref = PlayerPrefs.GetInt(kResolutionWidthPref, _initialResolution.width);
        var heightPref = PlayerPrefs.GetInt(kResolutionHeightPref, _initialResolution.height);

        GUIDebugMenuManager.LogColor("cyan", "LoadPreferences _initialResolution " + _initialResolution + " " + Screen.fullScreen + ", currSize (" + Screen.width + "x" + Screen.height + " " + Screen.fullScreen + "), pref " + widthPref + "x" + heightPref + " " + isFullscreenPref);
        SetModeAndResolution(widthPref, heightPref, isFullscreenPref);

        // without this, boss attacks were jerky on PC but worked on Steam Deck?
        Application.targetFrameRate = 60;
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so the one-second input block follows Time.timeScale.
    /// </summary>
    IEnumerator AssignMenuStart()
    {
        ignoreInput = true;
        yield return new WaitForSeconds(1f);
        ignoreInput = false;
    }

    /// <summary>
    /// Runs the action on the next frame in a coroutine on this object; if this object is destroyed
    /// first, the action never runs.
    /// </summary>
    public void DelayOneFrame(Action action)
    {
        StartCoroutine(DoDelayOneFrame(action));
    }

    IEnumerator DoDelayOneFrame(Action action)
    {
        yield return null;
        action();
    }

    public void SetBonusLevelData(AreaLevelData.BonusLevelData bonusLevelData)
    {
        _bonusLevelData = bonusLevelData;
    }

    public void LoadDemoLevel(string levelSceneName)
    {
        GUIDebugMenuManager.LogColor("cyan", "Loading " + levelSceneName + " in demo mode");
        LoadLevel(levelSceneName, isDemoLevel: true);
    }

    public void LoadBonusLevel(AreaLevelData.BonusLevelData bonusLevelData)
    {
        LoadLevel(bonusLevelData.levelData.levelName, bonusLevelData: bonusLevelData);
    }

    /// <summary>
    /// Single entry point for scene loads, rejected with a warning while another load runs. It
    /// overwrites the demo and bonus fields with the arguments, which default to false and null, so
    /// a restart must pass them again. It loads by name when levelSceneName is non-null and by
    /// levelBuildIndex otherwise.
    /// </summary>
    public void LoadLevel(string levelSceneName, int levelBuildIndex = -1, GameObject loadingScreenPrefab = null, bool isDemoLevel = false, AreaLevelData.BonusLevelData bonusLevelData = null)
    {
        if (IsLoadingLevel()) {
            Debug.LogWarning("Can't load " + levelSceneName + "; already loading a level");
            return;
        }

        _isDemoLevel = isDemoLevel;
        _bonusLevelData = bonusLevelData;

        // StartCoroutine runs DoLoadLevel up to its first yield before returning, so the loading
        // screen already exists and the state is MENU once the handle is stored.
        _loadLevelCoroutine = StartCoroutine(DoLoadLevel(levelSceneName, levelBuildIndex, loadingScreenPrefab));
    }

    /// <summary>
    /// Uses the same load guard as LoadLevel; the handle blocks other loads until the coroutine
    /// hands off to LoadLevel or LoadCurrentLevel.
    /// </summary>
    public void LoadNextLevelFromCaravan(AreaLevelID levelID, AreaLevelData.LevelData levelData)
    {
        if (IsLoadingLevel()) {
            Debug.LogWarning("Can't load " + levelData.levelName + "; already loading a level");
            return;
        }

        _loadLevelCoroutine = StartCoroutine(DoLoadNextLevelFromCaravan(levelID, levelData));
    }

    IEnumerator DoLoadNextLevelFromCaravan(AreaLevelID levelID, AreaLevelData.LevelData levelData)
    {
        // dialogs tend to come up before any level is loaded
        var endCurtain = GUIDisplayManager.S.endCurtain;
        // Covers the screen first and waits for the fade, unless the curtain is already showing.
        if (!endCurtain.IsVisible())
        {
            yield return endCurtain.DefaultFadeIn();
        }

        // close any menu that might be open
        if (MenuManager.S.isMenuOpen)
        {
            // One frame passes after the close before UI visibility is recomputed.
            MenuManager.S.CloseMenu(MenuManager.S.currentMenuGO);
            yield return null;
        }

        // A load coroutine is running at this point, so IsLoadingLevel is true and the top bar and
        // enemy UI are hidden.
        UpdateUIVisibility();

        var currentGameData = dataManager.currentGameData;
        currentGameData.currentLevel = levelID;

        // True only when entering the level that save data marks as next, so replaying a finished
        // level skips the conversation and the cutscene.
        var isNewLevel = currentGameData.nextLevel == levelID;
        if (isNewLevel && levelData.preLevelCaravanConversation > 0)
        {
            var dialogController = DialogController.S;
            // Waits one frame so the conversation can become active, then waits frame by frame
            // until it ends.
            dialogController.TryStartConversation(levelData.preLevelCaravanConversation);
            yield return null;
            while (dialogController.IsConversationActive())
            {
                yield return null;
            }
        }

        // Cleared before handing off, so the IsLoadingLevel guard in LoadLevel does not reject the
        // next load.
        _loadLevelCoroutine = null;

        // cutscene should preempt dialog
        var preLevelCutscene = levelData.preLevelCutscenes.Count > 0 ? levelData.preLevelCutscenes[0].sceneName : null;
        if (isNewLevel && !string.IsNullOrEmpty(preLevelCutscene))
        {
            LoadLevel(preLevelCutscene);
        }
        else
        {
            dataManager.LoadCurrentLevel();
        }
    }

    /// <summary>
    /// Shows the loading screen, pauses by entering MENU and waits for the music reset. It may save
    /// when leaving a caravan level, starts the scene load, fires exitLevelEvent and zeroes
    /// per-level resources. It clears the load flag only after the load finishes; the loading
    /// screen calls OnLevelLoadedFromGameData when done.
    /// </summary>
    IEnumerator DoLoadLevel(string levelSceneName, int levelBuildIndex, GameObject loadingScreenPrefab)
    {
        // Falls back to the menu manager's default loading-screen prefab when the caller passes
        // none.
        var prefab = loadingScreenPrefab != null ? loadingScreenPrefab : MenuManager.S.loadingScreenPrefab;
        GameObject loadingScreenGO = Instantiate(prefab);
        var loadingScreen = loadingScreenGO.GetComponent<LoadingScreenUI>();
        loadingScreen.SetFinishCallback(OnLevelLoadedFromGameData);

        // must do this after try start conversation to not interrupt it
        SetGameState(GameStatuses.MENU);

        yield return MusicManager.S.TryReset();

        // save game at beginning of each level to preserve spent keys/chips/RP
        var isCaravan = LevelManager.S != null && LevelManager.S.level is CaravanLevel;
        // The restore point and optional save happen only when leaving a caravan level by scene
        // name (index -1); index loads such as ReturnMainMenu skip them.
        if (isCaravan && levelBuildIndex == -1 && dataManager.currentGameData != null)
        {
            dataManager.SetCaravanRestorePoint();

            if (dataManager.autoSaveOnLevelComplete)
            {
                dataManager.SaveCurrentGame();
            }
        }

        Coroutine loadCoroutine;
        if (levelSceneName != null)
        {
            loadCoroutine = loadingScreen.LoadScene(levelSceneName);
        }
        else
        {
            loadCoroutine = loadingScreen.LoadScene(levelBuildIndex);
        }

        // Listeners receive the target scene name, which is null for loads by index.
        if (exitLevelEvent != null)
        {
            exitLevelEvent(levelSceneName);
        }

        // Runs after the scene load has started but before it is awaited, comparing the target
        // against the scene active at that moment.
        TryResetResources(levelSceneName, levelBuildIndex);

        yield return loadCoroutine;

        // Until this line IsLoadingLevel stays true, which blocks other loads and keeps gameplay
        // UI hidden in UpdateUIVisibility and OnMenuClosed.
        _loadLevelCoroutine = null;
    }

    public bool IsLoadingLevel()
    {
        return _loadLevelCoroutine != null;
    }

    /// <summary>
    /// Loading-screen callback. It clears the end result, restores time scale 1, restarts the level
    /// timer, lets save data react, enters IN_GAME when nothing else owns the state, uncovers the
    /// screen and raises LoadingCompleteEvent.
    /// </summary>
    public void OnLevelLoadedFromGameData()
    {
        ResetData();
        SetTimeScale(1);
        ResetLevelStartTime();

        if (dataManager.currentGameData != null)
        {
            dataManager.currentGameData.OnLoadLevel();
        }

        // IN_GAME is entered only when a hero exists and no conversation or intro is active, so
        // those keep whatever state they set.
        if (HeroManager.S.heroes.Count > 0 && !DialogController.S.IsConversationActive() && !LevelManager.S.level.IsIntroSequenceActive())
        {
            // only switch to InGame if nothing going on to overwrite
            SetGameState(GameStatuses.IN_GAME);
        }

        // automatic FadeIn-on-start for levels with Hero; in Title scene, TitleScreen.StartFade handles it
        var curtain = GUIDisplayManager.S ? GUIDisplayManager.S.endCurtain : null;
        if (curtain != null && !curtain.isFading && curtain.IsVisible())
        {
            FadeInScreen();
        }

        if (LoadingCompleteEvent != null)
        {
            LoadingCompleteEvent();
        }

        cameraManager.UpdateNintendoSwitchShaders();
    }

    /// <summary>
    /// Asks save data for the scene after the active one. Returns true whenever one exists, even
    /// when the skip-caravan popup opens instead of loading; returns false and loads nothing
    /// otherwise.
    /// </summary>
    public bool TryLoadNextScene()
    {
        var data = DataManager.Instance.currentGameData;
        var currentSceneName = SceneManager.GetActiveScene().name;
        var showSkipCaravanPopup = false;
        string nextSceneName = data.GetNextScene(currentSceneName, out showSkipCaravanPopup);

        Debug.Log("TryLoadNextScene: currentSceneName " + currentSceneName + ", nextSceneName " + nextSceneName + ", showSkipCaravanPopup " + showSkipCaravanPopup);
        if (nextSceneName != null)
        {
            if (showSkipCaravanPopup)
            {
                MenuManager.S.OpenMenu(MenuType.SkipCaravanPopup);
            }
            else
            {
                LoadLevel(nextSceneName);
            }
            return true;
        }

        return false;
    }

    public void LoadNextScene()
    {
        // Demo levels and a backer build's last level end the run at the main menu instead of
        // continuing.
        if (_isDemoLevel || IsLastBackerBuildLevel() || IsLastDemoBuildLevel())
        {
            ReturnMainMenu();
            return;
        }

        var hasNextScene = TryLoadNextScene();
        if (!hasNextScene)
        {
            Debug.LogWarning("No next level, return main menu");
            ReturnMainMenu();
        }
    }

    /// <summary>
    /// Uses the same conditions as the early exit in LoadNextScene; EndCamera uses it to pick
    /// DemoWinScreen over WinScreen.
    /// </summary>
    public bool UseDemoWinScreen()
    {
        return _isDemoLevel || IsLastBackerBuildLevel() || IsLastDemoBuildLevel();
    }

    public bool IsLastBackerBuildLevel()
    {
        // isBackerBuild returns false, so this always returns false.
        return isBackerBuild && SceneManager.GetActiveScene().name == lastBackerLevel;
    }

    public bool IsLastDemoBuildLevel()
    {
        return false;
    }

    public bool IsFeedbackUrlEnabled()
    {
        return false;
    }

    /// <summary>
    /// Zeroes resourcesToResetOnLoadNewLevel unless the target is the active scene, matched by
    /// build index or by name, or no save data exists. Example: reloading active index 4 with
    /// LoadLevel(null, 4) keeps resources; loading a different scene by name zeroes them.
    /// </summary>
    void TryResetResources(string nextSceneName, int nextSceneIndex)
    {
        var currentScene = SceneManager.GetActiveScene();

        // don't reset resource amount when going to the same scene
        if (currentScene.buildIndex > -1 && currentScene.buildIndex == nextSceneIndex)
        {
            return;
        }

        if (nextSceneName != null && nextSceneName == currentScene.name)
        {
            return;
        }

        if (dataManager.currentGameData == null)
        {
            return;
        }

        foreach (var type in resourcesToResetOnLoadNewLevel)
        {
            // Goes straight to the data manager, so the override delegate, wallet cap and metrics
            // in AddResourceAmount do not apply.
            dataManager.SetResourceAmount(type, 0);
        }
    }

    public static void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Closes out the metrics session before raising the shutdown flag.
    /// </summary>
    void OnApplicationQuit()
    {
        Singleton<MetricsManager>.Instance.OnEndGame();
        isShuttingDown = true;
    }

    /// <summary>
    /// Removes every handler Start added, so longer-lived managers keep no references to a
    /// destroyed instance.
    /// </summary>
    void OnDestroy()
    {
        // Only the registered instance clears S; a duplicate destroyed in Awake leaves it alone.
        if (S == this)
        {
            S = null;
        }

        if (InputManager.S)
        {
            InputManager.S.onTranslateMessage -= TranslateMessage;
        }

        var menuManager = MenuManager.S;
        if (menuManager != null)
        {
            menuManager.onMenuOpened -= OnMenuOpened;
            menuManager.onMenuClosed -= OnMenuClosed;
        }



        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public void CheckHeroInScene()
    {
        var heroManager = HeroManager.S;
        // The camera resumes only when a hero manager exists and reports that heroes initialized.
        if (heroManager != null && heroManager.TryInitializeHeroes())
        {
            cameraManager.ResumeGame();
        }
    }

    /// <summary>
    /// Creates the slot on first request. The index must be 0 to MaxPlayerAmount-1 (0 or 1 by
    /// default), because the array was sized once in Awake.
    /// </summary>
    public PlayerInfo GetPlayerInfo(int index)
    {
        var player = playerInfos[index];
        if (player == null)
        {
            player = new GameManager.PlayerInfo();
            playerInfos[index] = player;
        }

        return playerInfos[index];
    }

    /// <summary>
    /// Only raises heroSwitchedEvent; subscribers carry out the switch.
    /// </summary>
    public void PlayerChangeCharacter(Hero nextCharacter)
    {
        if (heroSwitchedEvent != null)
        {
            heroSwitchedEvent(nextCharacter);
        }
    }

    /// <summary>
    /// Camera setup is refreshed after every change to either flag.
    /// </summary>
    public void SetSwitchingEnabled(bool switchingEnabled, bool toggleEnabled)
    {
        _characterSwitchEnabled = switchingEnabled;
        _characterToggleEnabled = toggleEnabled;
        cameraManager.SetCameras();
    }

    public bool IsSwitchingAllowed()
    {
        return _characterSwitchEnabled;
    }


    /// <summary>
    /// Needs both flags and more heroes than players. Example: 3 heroes and 2 players gives true; 2
    /// heroes and 2 players gives false.
    /// </summary>
    public bool IsToggleAllowed()
    {
        return _characterToggleEnabled && _characterSwitchEnabled && HeroManager.S.heroes.Count > InputManager.S.playerCount;
    }

    /// <summary>
    /// Each open hides enemy UI and pushes MENU (time scale 0); OnMenuClosed pops it, so opens and
    /// closes must pair for the stack to stay balanced.
    /// </summary>
    void OnMenuOpened()
    {
        if (EnemyLevelManager.S != null)
        {
            EnemyLevelManager.S.SetEnemyLevelUIActive(false);
        }

        PushGameState(GameStatuses.MENU);
    }

    void OnMenuClosed()
    {
        PopGameState();

        // Enemy UI returns only when the popped state is IN_GAME, the level has no result and no
        // load is running.
        if (currentGameStatus == GameStatuses.IN_GAME && endGameResult == EndGameType.None && EnemyLevelManager.S != null && !IsLoadingLevel())
        {
            EnemyLevelManager.S.SetEnemyLevelUIActive(true);
        }
    }

    public EndGameType GetEndGameResult()
    {
        return endGameResult;
    }

    public string GetEndTitle()
    {
        return endGameTitle;
    }

    /// <summary>
    /// Only IN_GAME (scale 1) and MENU (scale 0) set the time scale; CUT_SCENE and other states
    /// keep the current one. The event fires only on a real change and before the field updates, so
    /// handlers reading currentGameStatus still see the old state.
    /// </summary>
    public void SetGameState(GameStatuses targetState)
    {
        switch (targetState)
        {
            case GameStatuses.IN_GAME:
                SetTimeScale(1);
                break;
            case GameStatuses.MENU:
                SetTimeScale(0);
                break;
        }

        if (_currentGameState != targetState && GameStateChangedEvent != null)
        {
            GameStateChangedEvent(targetState);
        }

        _currentGameState = targetState;
    }

    /// <summary>
    /// All calls to PushGameState() should be matched with calls to PopGameState().
    /// </summary>
    /// <param name="targetState"></param>
    public void PushGameState(GameStatuses targetState)
    {
        // Example: in game, opening a menu saves IN_GAME and enters MENU; a cutscene then saves
        // MENU and enters CUT_SCENE; two pops give MENU, then IN_GAME.
        _gameStateStack.Push(_currentGameState);
        SetGameState(targetState);
    }

    /// <summary>
    /// Recovers the last pushed state, or IN_GAME if none was pushed.
    /// </summary>
    public void PopGameState()
    {
        // An empty stack yields IN_GAME, so an extra pop leaves the game running instead of
        // throwing.
        GameStatuses previousState = _gameStateStack.Count > 0 ? _gameStateStack.Pop() : GameStatuses.IN_GAME;
        SetGameState(previousState);
    }


	/// <summary>
	/// Clears the end result and restores temporary save data, then reloads through LoadLevel.
	/// Bonus data or the demo flag is passed again because LoadLevel would otherwise clear it.
	/// </summary>
	public void RestartFromCheckpoint()
	{
		ResetLevelData();

	    if (bonusLevelData != null)
	    {
	        LoadBonusLevel(bonusLevelData);
	    }
	    else
	    {
	        // Load the current scene, forcing an actual reload.
	        var scene = SceneManager.GetActiveScene();
	        if (isDemoLevel)
	        {
	            LoadDemoLevel(scene.name);
	        }
	        else
	        {
	            LoadLevel(scene.name);
	        }
	    }

            // When a load started, DoLoadLevel has already set MENU by now, so this leaves IN_GAME
            // and time scale 1 while the loading screen runs.
            SetGameState(GameStatuses.IN_GAME);
    }

	public void ResetLevelData()
	{
        // Reset EndGameResult
        endGameResult = EndGameType.None;

	    // Restores the data manager's temporary copy, unlike ResetData, which touches only the end
	    // result.
	    dataManager.ResetToTmpData();
	}



	public void ResetData()
	{
		endGameResult = EndGameType.None;
    }

	public void SetTimeScale(float time)
	{
		Time.timeScale = time;
	}

    /// <summary>
    /// Pushes CUT_SCENE, which keeps the time scale as it is, and deactivates the camera object;
    /// FinishAnimatedCutscene pops it and reactivates the camera.
    /// </summary>
    public void StartAnimatedCutscene()
    {
        PushGameState(GameStatuses.CUT_SCENE);

        // disable inputs & collisions on camera
        CameraManager.S.gameObject.SetActive(false);
    }

    public void FinishAnimatedCutscene()
    {
        PopGameState();

        // enable inputs & collisions on camera
        CameraManager.S.gameObject.SetActive(true);
    }

    /// <summary>
    /// With no source given, it focuses on player 0's current hero if there is one; otherwise the
    /// source stays null.
    /// </summary>
    public void StartCutScene(Transform cutsceneSource = null)
    {
        if (cutsceneSource == default(Transform))
        {
            var hero = GetPlayerInfo(0).currHero;
            if (hero != null)
            {
                cutsceneSource = hero.transform;
            }
        }

        // Captured before the push, so nested cutscenes raise CutsceneStartedEvent only for the
        // outermost one.
        var prevState = _currentGameState;
        PushGameState(GameStatuses.CUT_SCENE);
        isHeroMoventSync = false;
        var menuManager = MenuManager.S;
        menuManager.UpdateCanvasOrder(null);
        menuManager.GetTopBarUI().SetVisible(false);
        menuManager.GetSubtitleUI().SetLetterboxEnabled(true);

        if (EnemyLevelManager.S != null)
        {
            EnemyLevelManager.S.SetEnemyLevelUIActive(false);
        }

        CameraManager.S.SetCutsceneModeEnabled(true, cutsceneSource);

        if (prevState != GameStatuses.CUT_SCENE && CutsceneStartedEvent != null)
        {
            CutsceneStartedEvent();
        }
    }

    /// <summary>
    /// Pops one level. If the revealed state is still CUT_SCENE, an outer cutscene continues and
    /// the UI, camera, letterbox and event are left alone. Example: a conversation cutscene inside
    /// a camera cutscene returns early when finished; finishing the camera cutscene then restores
    /// everything.
    /// </summary>
    public void FinishCutScene()
    {
        PopGameState();

        // going into a conversation cutscene from a camera cutscene; hold off until that's done
        if (_currentGameState == GameStatuses.CUT_SCENE)
        {
            return;
        }

        UpdateUIVisibility();

        cameraManager.SetCutsceneModeEnabled(false, null);

        MenuManager.S.GetSubtitleUI().SetLetterboxEnabled(false);

        if (CutsceneEndedEvent != null)
        {
            CutsceneEndedEvent();
        }
    }

    /// <summary>
    /// Gameplay UI shows only in IN_GAME with no level result and no load running; otherwise the
    /// top bar and enemy UI are hidden.
    /// </summary>
    private void UpdateUIVisibility()
    {
        var isGamePlayVisible = false;
        if (currentGameStatus == GameStatuses.IN_GAME && endGameResult == EndGameType.None && !IsLoadingLevel())
        {
            isGamePlayVisible = true;
        }

        MenuManager.S.GetTopBarUI().SetVisible(isGamePlayVisible);
        if (EnemyLevelManager.S != null)
        {
            EnemyLevelManager.S.SetEnemyLevelUIActive(isGamePlayVisible);
        }
    }

    /// <summary>
    /// Unlike StartCutScene, it stops every hero's movement, gives no hero default for the source
    /// and leaves the top bar and enemy UI as they are.
    /// </summary>
    public void StartCameraCutScene(Transform cutsceneSource = null)
    {
        var prevState = _currentGameState;
        PushGameState(GameStatuses.CUT_SCENE);
        isHeroMoventSync = false;
        HeroManager.S.StopMovementAllHeroes();
        MenuManager.S.GetSubtitleUI().SetLetterboxEnabled(true);

        cameraManager.SetCutsceneModeEnabled(true, cutsceneSource);

        if (prevState != GameStatuses.CUT_SCENE && CutsceneStartedEvent != null)
        {
            CutsceneStartedEvent();
        }
    }

    /// <summary>
    /// Mirrors FinishCutScene but also resumes hero movement once the outermost cutscene ends.
    /// </summary>
    public void FinishCameraCutScene()
    {
        PopGameState();

        // going into a conversation cutscene from a camera cutscene; hold off until that's done
        if (_currentGameState == GameStatuses.CUT_SCENE)
        {
            return;
        }

        UpdateUIVisibility();

        HeroManager.S.ResumeMovementAllHeroes();
        MenuManager.S.GetSubtitleUI().SetLetterboxEnabled(false);

        cameraManager.SetCutsceneModeEnabled(false, null);

        if (CutsceneEndedEvent != null)
        {
            CutsceneEndedEvent();
        }
    }

    /// <summary>
    /// Sets a "final" value for resource amount. This is used by NeedChipX2BonusCondition.
    /// This method doesn't account for ChipX2 bonus.
    /// </summary>
    /// <param name="resourceType"></param>
    /// <param name="num"></param>
    public void SetResourceAmount(ResourceTypes resourceType, int num)
    {
        // Example: holding 7 with target 3 gives diff -4, passed to AddResourceAmount, so the
        // override, the cap and the metrics apply to the change rather than the target.
        var existingAmount = dataManager.GetResourceAmount(resourceType);
        var diff = num - existingAmount;
        AddResourceAmount(resourceType, diff);
    }

    /// <summary>
    /// Holds only one override; a new call replaces the old one, and null removes it.
    /// </summary>
    public void SetAddResourceAmountOverride(AddResourceAmountDelegate callback)
    {
        _addResourceAmountDelegate = callback;
    }

    /// <summary>
    /// Applies a change of num to one resource. An override may consume it. Displayable types are
    /// capped at wallet size, chips and RP flash their counters, tower health also goes to the
    /// enemy level, and unhandled types are stored as RP. The result is written to the data manager
    /// and metrics are updated from num.
    /// </summary>
    public void AddResourceAmount(ResourceTypes resourceType, int num)
    {
        if (_addResourceAmountDelegate != null)
        {
            var overrideHandled = _addResourceAmountDelegate(resourceType, num);
            if (overrideHandled)
            {
                return;
            }
        }

        var prevAmount = dataManager.GetResourceAmount(resourceType);
        // Floored at zero: holding 3 and adding -5 stores 0.
        var reportedAmount = Mathf.Max(prevAmount + num, 0);

        var metricSet = Singleton<MetricsManager>.Instance.metricSet;

        // Displayable types count positive changes as collected and are capped at wallet size.
        // Example: wallet 10, holding 8, add 5 gives 13, capped to 10 and stored. Holding 10 and
        // adding 5 gives 10, equal to the previous amount, so it logs and returns.
        if (GUIDisplayManager.S.IsDisplayableResourceType(resourceType))
        {
            if (metricSet != null && num > 0)
            {
                metricSet.resourcesCollected += num;
            }

            // check for max limit on wallet size
            var maxWalletAmount = dataManager.currentGameData.walletSize;
            reportedAmount = Math.Min(reportedAmount, maxWalletAmount);
            if (reportedAmount == prevAmount)
            {
                if (reportedAmount > 0)
                {
                    Debug.Log("Reached limit for " + resourceType + ", " + maxWalletAmount);
                }
                return;
            }
        }
        else if (resourceType == ResourceTypes.Chip)
        {
            // The chip counter flashes only in play or a cutscene, with no menu or shop open.
            if (!MenuManager.S.isMenuOpen && !MenuManager.S.IsShopActive() &&
                (_currentGameState == GameStatuses.IN_GAME || _currentGameState == GameStatuses.CUT_SCENE))
            {
                MenuManager.S.FadeInOutChipUI();
            }
        }
        else if (resourceType == ResourceTypes.TowerHealth)
        {
            if (EnemyLevelManager.S != null)
            {
                // Tower health is also sent to the enemy level; the amount is still stored below.
                EnemyLevelManager.S.enemyLevel.AddTowerHealth(num);
            }
        }
        else
        {
            // resource type is borked; convert to RP
            if (resourceType != ResourceTypes.RP)
            {
                resourceType = ResourceTypes.RP;
                prevAmount = dataManager.GetResourceAmount(resourceType);
                reportedAmount = prevAmount + Mathf.CeilToInt(num * ruinhunterPointsPerScrap);
            }

            if (!MenuManager.S.isMenuOpen && !MenuManager.S.IsShopActive() &&
                (_currentGameState == GameStatuses.IN_GAME || _currentGameState == GameStatuses.CUT_SCENE))
            {
                MenuManager.S.FadeInOutRpUI();
            }
        }

        dataManager.SetResourceAmount(resourceType, reportedAmount);

        // Metrics use num, the requested change, not the capped amount. For mana and offense,
        // positive changes add to collect, and zero or negative changes are added as-is to spend.
        if (metricSet != null)
        {
            if (resourceType == ResourceTypes.Mana)
            {
                if (num > 0)
                {
                    metricSet.manaCollect += num;
                }
                else
                {
                    metricSet.manaSpend += num;
                }
            }
            else if (resourceType == ResourceTypes.RESOURCE_OFFENSE)
            {
                if (num > 0)
                {
                    metricSet.bloomCollect += num;
                }
                else
                {
                    metricSet.bloomSpend += num;
                }
            }
            else if (resourceType == ResourceTypes.Chip)
            {
                if (num > 0)
                {
                    metricSet.chipCollected += num;
                }
            }
        }
    }

    public void StartAegisVoice()
    {
        // Puts hero CLU's sprite on the ForeGround sorting layer over a black background;
        // FinishAegisVoice restores the Default layer and removes the background.
        cameraManager.SetBlackBG(true);
        var hero = HeroManager.S.GetHero(HeroTypes.CLU);
        hero.GetComponent<SpriteRenderer>().sortingLayerName = "ForeGround";
    }

    public void FinishAegisVoice()
    {
        cameraManager.SetBlackBG(false);
        var hero = HeroManager.S.GetHero(HeroTypes.CLU);
        hero.GetComponent<SpriteRenderer>().sortingLayerName = "Default";
    }

    /// <summary>
    /// Closes metrics, raises ReturnToTitleEvent, stops camera tracking and loads build index 1.
    /// MENU sets the time scale to 0, then it is set back to 1, so the load runs with time moving.
    /// </summary>
    public void ReturnMainMenu()
    {
        Singleton<MetricsManager>.Instance.OnEndGame();

        // Call the cleanup event
        if (ReturnToTitleEvent != null)
        {
            ReturnToTitleEvent();
        }

        // Stop camera tracking
        cameraManager.SetCameraStop(true);

        SetGameState(GameStatuses.MENU);
        SetTimeScale(1);
        // A null name makes DoLoadLevel load by index, and a load by index also skips the caravan
        // save.
        LoadLevel(null, 1);
    }

    /// <summary>
    /// Only the first result per level counts. Records the win and the time since level start, then
    /// starts a camera cutscene; showing the results is left to FadeOutAndShowResults.
    /// </summary>
    public void BeatGame()
    {
        if (endGameResult != EndGameType.None)
        {
            return;
        }

        endGameResult = EndGameType.Win;
        // Example: start at 12.5 and a win at 100.0 gives 87.5, reported as 87 by
        // GetLevelCompleteTime.
        levelCompleteTime = Time.time - levelStartTime;

        StartCameraCutScene();
    }

    /// <summary>
    /// Records the loss and its title once; with showResultsImmediately false, results wait for a
    /// later FadeOutAndShowResults call.
    /// </summary>
    public void EndGame(string endTitle = null, bool showResultsImmediately = true)
    {
        if (endGameResult != EndGameType.None)
        {
            return;
        }

        endGameResult = EndGameType.Loss;
        endGameTitle = endTitle;


        if (showResultsImmediately)
        {
            FadeOutAndShowResults();
        }
    }

    /// <summary>
    /// Logs metrics, then applies a win to save data (with any bonus data) or marks the level lost
    /// and plays game-over music. It stops the cameras and hands off to EndCamera.
    /// </summary>
    public void FadeOutAndShowResults()
    {
        Singleton<MetricsManager>.Instance.LogMetrics();

        if (endGameResult == EndGameType.Win)
        {
            dataManager.currentGameData.OnBeatLevel(bonusLevelData);
        }
        else
        {
            EnemyLevel enemyLevel = null;
            if (EnemyLevelManager.S != null)
            {
                enemyLevel = EnemyLevelManager.S.enemyLevel;
                enemyLevel.LoseLevel();
            }

            Singleton<MetricsManager>.Instance.OnLoseLevel(enemyLevel);
            musicManager.PlayMusic(musicManager.music_gameOver);
        }

        cameraManager.StopCameras();

        StartCoroutine(EndCamera());
    }

    public void SetEndGameScreen(MenuType overrideEndGameScreen)
    {
        _overrideEndGameScreen = overrideEndGameScreen;
    }

    /// <summary>
    /// Covers the screen, cancels camera focus, unwinds cutscene states and clears the stack, then
    /// goes to the override scene or opens the override, demo win, win or loss menu.
    /// </summary>
    IEnumerator EndCamera()
    {
        // enemy dies / delighter touched / time is up
        var curtain = GUIDisplayManager.S.endCurtain;
        if (!curtain.IsVisible())
        {
            yield return curtain.DefaultFadeIn();
        }

        cameraManager.CancelCameraFocus();

        // if beat post-boss conversation, cutscene mode is cleared, stopping fake enemy death anim, but camera move isn't done
        while (_currentGameState == GameStatuses.CUT_SCENE)
        {
            // Each call pops one state, and an empty stack pops to IN_GAME, so the loop always
            // ends.
            FinishCutScene();
        }

        // if already in cutscene mode, pre-boss conversation cutscene doesn't continue past game state pop --
        // ignore it all; win/loss screen is already determined
        _gameStateStack.Clear();

        // An override scene skips the result menus; OnLevelLoadedFromGameData runs right after the
        // load starts, resetting the end result and time scale at once.
        var overrideNextScene = LevelManager.S.overrideNextScene;
        if (!string.IsNullOrEmpty(overrideNextScene))
        {
            Debug.Log("Skip win screen and go directly to override scene " + overrideNextScene);
            LoadLevel(overrideNextScene);
            OnLevelLoadedFromGameData();
            yield break;
        }

        if (_overrideEndGameScreen != MenuType.NotInitialized)
        {
            MenuManager.S.OpenMenu(_overrideEndGameScreen);
            _overrideEndGameScreen = MenuType.NotInitialized;
        }
        else
        {
            MenuType endScreen;
            if (endGameResult == EndGameType.Win)
            {
                endScreen = UseDemoWinScreen() ? MenuType.DemoWinScreen : MenuType.WinScreen;
            }
            else
            {
                endScreen = MenuType.LossScreen;
            }

            MenuManager.S.OpenMenu(endScreen);
        }

        // don't FadeOut curtain automatically; level/menu loading takes care of this
    }

    /// <summary>
    /// The curtain's fade-in covers the screen, so this fades the view out.
    /// </summary>
    public void FadeOutScreen(float ignore = 2f)
    {
        StartCoroutine(GUIDisplayManager.S.endCurtain.DefaultFadeIn());
    }

    /// <summary>
    /// The curtain's fade-out uncovers the screen, so this fades the view in.
    /// </summary>
    public void FadeInScreen(float ignore = 2f)
    {
        StartCoroutine(GUIDisplayManager.S.endCurtain.DefaultFadeOut());
    }

    /// <summary>
    /// Does nothing on the title screen or during a load. In a level it opens the pause menu; with
    /// no LevelManager it opens the pause-cutscene menu, whose skip moves on through LoadNextScene.
    /// </summary>
    void PauseAndShowMenu()
    {
        if (TitleScreen.isTitleScreenActive || IsLoadingLevel())
        {
            return;
        }

        var menuManager = MenuManager.S;
        if (LevelManager.S != null)
        {
            menuManager.OpenPauseMenu();
        }
        else
        {
            var info = menuManager.GetMenuInfo(MenuType.PauseCutscene);
            var go = info.GetInstance();
            var ui = go.GetComponent<PauseCutsceneUI>();
            ui.SetSkipCallback(LoadNextScene);  // don't call GoToFirstScreen
            menuManager.OpenMenu(go);
        }
    }

    /// <summary>
    /// Entering fullscreen reuses the last size. Leaving it reuses the last size too, unless that
    /// is wider than the startup resolution. Example: startup 1920x1080 and last 2560x1440 gives
    /// windowed 1920x1080.
    /// </summary>
    public void SetFullScreen(bool isFullScreen)
    {
        if (!isFullScreen)
        {
            if (_lastResolutionSet.width > _initialResolution.width)
            {
                Debug.LogWarning(Time.frameCount + " SetFullScreen(" + isFullScreen + "): last resolution (" + _lastResolutionSet + ") is greater than desktop resolution; using initialRes instead: " + _initialResolution);
                SetModeAndResolution(_initialResolution.width, _initialResolution.height, isFullScreen);
            }
            else
            {
                SetModeAndResolution(_lastResolutionSet.width, _lastResolutionSet.height, isFullScreen);
            }
        }
        else
        {
            SetModeAndResolution(_lastResolutionSet.width, _lastResolutionSet.height, isFullScreen);
        }

        // Screen.fullScreen reflects the change only after the engine applies it, so cursor rules
        // are reapplied a frame later.
        DelayOneFrame(UpdateCursorVisibility);
    }

    public void SetResolution(int width, int height)
    {
        SetModeAndResolution(width, height, Screen.fullScreen);
    }

    /// <summary>
    /// Does nothing on consoles, and skips requests whose size equals _lastResolutionSet and whose
    /// fullscreen flag matches the screen. Otherwise it records the size, applies it and saves all
    /// three prefs.
    /// </summary>
    public void SetModeAndResolution(int width, int height, bool isFullScreen)
    {
        if (PlatformManager.IsConsolePlatform())
        {
            Debug.Log("SetModeAndResolution(" + width + " x " + height + ", full " + isFullScreen + "): ignored on consoles, " + Application.platform);
            return;
        }

        if (_lastResolutionSet.width == width && _lastResolutionSet.height == height && Screen.fullScreen == isFullScreen)
        {
            Debug.Log("SetModeAndResolution: already using " + _lastResolutionSet + ", full " + isFullScreen);

            return;
        }

        Debug.Log(Time.frameCount + " SetModeAndResolution " + width + "x" + height + ", full " + isFullScreen + "\n_lastResolutionSet " + _lastResolutionSet + ", full " + Screen.fullScreen + ", currRes " + Screen.currentResolution);

        // Only width and height are copied; the refresh rate keeps its startup value.
        _lastResolutionSet.width = width;
        _lastResolutionSet.height = height;

        Screen.SetResolution(width, height, isFullScreen);

        PlayerPrefs.SetInt(kResolutionWidthPref, width);
        PlayerPrefs.SetInt(kResolutionHeightPref, height);
        PlayerPrefs.SetInt(kFullScreenPref, isFullScreen ? 1 : 0);
    }

    public void ResetLevelStartTime()
    {
        levelStartTime = Time.time;
    }

    /// <summary>
    /// Whole seconds of scaled time since level start, truncated, so time spent at scale 0 is not
    /// counted. Example: 87.9 seconds reports 87.
    /// </summary>
    public int GetTimeCounting()
    {
        return (int)(Time.time - levelStartTime);
    }

    public int GetLevelCompleteTime()
    {
        return (int)levelCompleteTime;
    }

    /// <summary>
    /// Returns the entry matching the save's difficulty; List.Find returns null when none matches.
    /// </summary>
    public DifficultySettings GetDifficultySettings()
    {
        DifficultyMode currDifficulty = DataManager.Instance.currentGameData.gameDifficulty;
        return difficultySettings.Find(d => d.difficulty == currDifficulty);
    }

    /// <summary>
    /// Routes input messages. It drops everything while ignoreInput is set, and it acts only on
    /// input messages received in IN_GAME; menus and cutscenes get none of them here.
    /// </summary>
    public void TranslateMessage(GameMessage message)
    {
        if (ignoreInput)
        {
            return;
        }

        // generic handling for player inputs
        if (message is GameInputMessage)
        {
            var gimessage = message as GameInputMessage;

            MessageTypes mType = message.mType;

            // General input
            if (_currentGameState == GameStatuses.IN_GAME)
            {
                // A player whose slot GetPlayerInfo has not yet created gets no input.
                PlayerInfo player = playerInfos[gimessage.player_id];
                if (player == null)
                {
                    return;
                }

                var curHero = player.currHero;
                switch (mType)
                {
                    // Pause
                    case MessageTypes.INPUT_START:
                        PauseAndShowMenu();
                        break;

                    // Movement and button controls
                    case MessageTypes.INPUT_AXIS:
                    case MessageTypes.INPUT_JUMP_PRESS:
                    case MessageTypes.INPUT_JUMP_DOWN:
                    case MessageTypes.INPUT_JUMP_UP:
                    case MessageTypes.INPUT_ATTACK_DOWN:
                    case MessageTypes.INPUT_ATTACK_PRESS:
                    case MessageTypes.INPUT_ATTACK_UP:
                        if (curHero != null)
                        {
                            curHero.TranslateMessage(message, false);
                        }
                        // With sync on, the same movement and attack messages also go to
                        // togglehero.
                        if (isHeroMoventSync)
                        {
                            togglehero.TranslateMessage(message, false);
                        }
                        break;

                    // Sub ability controls
                    case MessageTypes.INPUT_SUB_ABILITY_DOWN:
                    case MessageTypes.INPUT_SUB_ABILITY_PRESS:
                    case MessageTypes.INPUT_SUB_ABILITY_UP:
                    // Sub-ability and all other message types go only to the current hero, never
                    // to togglehero.
                    default:
						if (curHero != null)
						{
							curHero.TranslateMessage(message, false);
						}
						    break;
                }
            } // End IN_GAME
        }
    }
}
