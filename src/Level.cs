/*
 * Sets up a level scene and tracks its save points and one-time collectibles. Awake builds the
 * ordered savePoints list, where each entry's index is its checkpoint number. Start runs
 * InitLevel, which waits for loading to end, spawns heroes at the current save point, applies
 * camera, dialogue and music settings, and restores one-time objects from the saved per-area log.
 * On a fresh entry (save point 0, no retries) LevelIntroSequence then plays; otherwise it skips
 * straight to OnIntroSequenceComplete. The scrap counts are reset in CheckOneTimeObject and raised
 * in OnCollectOneTimeObject; GetScrapProgressText and GetCollectedAllRelics read them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Level : MonoBehaviour {
    /// <summary>
    /// Passed to HeroManager.SetHeroConstraintPosition once heroes have spawned in InitLevel.
    /// </summary>
    public bool constraintPlayerPosition;
    /// <summary>
    /// These three flags are applied to the heroes in InitHeroes; isAbleSwitchCharacter also gates
    /// follower linking in OnIntroSequenceComplete.
    /// </summary>
    public bool isAbleBuildArea = true;
    public bool isAbleFireArea = true;
    public bool isAbleSwitchCharacter = true;
    public bool isSplitScreenAllowed = true;
    public bool toggleOnStart = true;
    /// <summary>
    /// When true, the intro moves the heroes outside the room, makes them invisible and plays the
    /// walk-in cutscene.
    /// </summary>
    public bool charactersWalkIn = true;

    /// <summary>
    /// The editor gizmo draws each save point's start line opposite to this direction: RIGHT draws
    /// it to the left.
    /// </summary>
    public Directions walkInDirection = Directions.RIGHT;

    // camera properties
    public bool canCameraZoom = true;
    public float defaultZoomSize;
    public bool constrainToRoomSize = true;

    /// <summary>
    /// Each entry's array index is its key in the saved areaObjectLog, so reordering entries shifts
    /// which objects count as collected; null entries keep their slot.
    /// </summary>
    public GameObject[] areaOneTimeObject;
    public Transform defaultFocusPoint;
    /// <summary>
    /// The index in this list becomes each checkpoint's checkPointNumber and is the value stored as
    /// levelSavePoint; entry 0 is the level start.
    /// </summary>
    public List<Transform> savePoints;

    protected GameManager gameManager;
    protected HeroManager heroManager;

    /// <summary>
    /// Non-null only while LevelIntroSequence is running; IsIntroSequenceActive reports this.
    /// </summary>
    Coroutine _introSequence;

    // cached relic collection state
    int _collectedScrapCount;
    /// <summary>
    /// Counts the non-null one-time objects that carry a ResourceScrap; the collected count
    /// includes those logged before plus those picked up this session.
    /// </summary>
    int _totalScrapCount;
    public int collectedScrapCount {
        get { return _collectedScrapCount; }
    }
    public int totalScrapCount {
        get { return _totalScrapCount; }
    }


    /// <summary>
    /// Builds savePoints in Awake, so the list is final before Start's InitLevel spawns heroes from
    /// it.
    /// </summary>
    void Awake() {
        InitCheckpoints();
    }

    protected virtual void Start() {
        // get singletons
        gameManager = GameManager.S;
        heroManager = HeroManager.S;

        // The camera is given a room only if RoomManager already has a current one.
        Room currRoom = RoomManager.S.currentRoom;
        if (currRoom != null) {
            CameraManager.S.SetCurrentRoom(currRoom);
        }

        MetricsManager.Instance.OnLevelStart(this);

        // Runs as a coroutine because it must wait for loading and for the intro steps.
        StartCoroutine(InitLevel());
    }

    /// <summary>
    /// Pushes the five inspector camera settings to CameraManager; InitLevel calls it after heroes
    /// spawn, and it can be called again after changing them.
    /// </summary>
    public void UpdateCameraSettings() {
        CameraManager.S.InitializeCameraManager(
            isSplitScreenAllowed,
            defaultFocusPoint,
            canCameraZoom,
            defaultZoomSize,
            constrainToRoomSize
        );
    }


    /// <summary>
    /// Appends the children of a "SavePoints" child after any entries set in the inspector,
    /// skipping duplicates. It then drops null entries and, outside debug builds, debug-only
    /// checkpoints. Each checkpoint left is numbered by its list index and given a LevelCheckpoint
    /// and a trigger BoxCollider2D if it lacks them. Example: [S0, null, S2] becomes [S0, S2], and
    /// S2 gets number 1.
    /// </summary>
    public void InitCheckpoints() {
        // initialize LevelCheckpoints
        Transform savePointFolder = transform.Find("SavePoints");
        if (savePointFolder != null) {
            // Children are added in hierarchy order, so that order sets their checkpoint numbers.
            int count = savePointFolder.childCount;
            for (int i = 0; i < count; i++) {
                Transform child = savePointFolder.GetChild(i);
                if (savePoints.Contains(child)) {
                    continue;
                }
                savePoints.Add(child);
            }
        }
        
        int savePointsCount = savePoints.Count;
        // An empty list only logs a warning here.
        if (savePointsCount < 1) {
            Debug.LogWarning("No SavePoints found in this level");
        } else {
            for (int i = 0; i < savePointsCount; i++) {
                Transform checkpoint = savePoints[i];
                if (checkpoint == null) {
                    Debug.LogWarning(this + ": null value in savePoints list; removing");
                    // After RemoveAt, the next entry shifts into slot i, so i and the count step
                    // back to visit it on the next pass.
                    savePoints.RemoveAt(i);
                    i--;
                    savePointsCount--;
                    continue;
                }

                LevelCheckpoint levelCheckpoint = checkpoint.GetComponent<LevelCheckpoint>();
                if (levelCheckpoint == null) {
                    levelCheckpoint = checkpoint.gameObject.AddComponent<LevelCheckpoint>();
                } else {
                    // Removing debug checkpoints renumbers every later entry. Example: [S0, D, S2]
                    // with D debug-only gives S2 number 1 in a release build.
                    if (levelCheckpoint.debugOnly && !UnityEngine.Debug.isDebugBuild) {
                        UnityEngine.Debug.LogWarning(this + ": removing debug checkpoint " + levelCheckpoint.name);
                        savePoints.RemoveAt(i);
                        i--;
                        savePointsCount--;
                        continue;
                    }

                    // Only warns about a mismatch; the number is overwritten with the index below
                    // either way.
                    if (levelCheckpoint.checkPointNumber != i) {
                        UnityEngine.Debug.LogWarning(
                            checkpoint.name + ": reassigning checkPointNumber to "+i
                        );
                    }
                }

                levelCheckpoint.checkPointNumber = i;

                BoxCollider2D collider = checkpoint.GetComponent<BoxCollider2D>();
                // A missing or non-trigger collider gets a new 1 by 3 trigger collider; an
                // existing non-trigger collider stays alongside it.
                if (collider == null || !collider.isTrigger) {
                    collider = checkpoint.gameObject.AddComponent<BoxCollider2D>();
                    collider.size = new Vector2(1f, 3f);
                    collider.isTrigger = true;
                }
            }
        }
    }


    /// <summary>
    /// Waits until GameManager finishes loading, then spawns heroes before the camera is set, and
    /// adds the area's dialogue database before the intro or conversation triggers run.
    /// </summary>
    protected IEnumerator InitLevel() {
        while (GameManager.S.IsLoadingLevel()) {
            yield return null;
        }
        
        DataManager dataManager = DataManager.Instance;
        int savePointIndex = dataManager.currentGameData.levelSavePoint;
        int currentRetryCount = MetricsManager.Instance.currentRetryCount;
        GUIDebugMenuManager.LogColor("cyan", "LoadLevel, savePointIndex " + savePointIndex+", currentRetryCount "+currentRetryCount);

        InitHeroes();
        heroManager.SetHeroConstraintPosition(constraintPlayerPosition);

        UpdateCameraSettings();

        AreaLevelData.AreaData currAreaData = dataManager.currentGameData.GetCurrentAreaData();
        if (currAreaData.dialogueDB != null) {
            DialogController.S.TryAddDatabase(currAreaData.dialogueDB);
        }
        CheckOneTimeObject();


        // start level music
        MusicManager.S.PlayMusic(GetMusicEvent());
        MusicManager.S.PlayAmbSfx(GetAmbSfxEvent());

        // Cutscene levels stop here, so neither the intro nor OnIntroSequenceComplete runs from
        // this path.
        if (this is CutsceneLevel) {
            yield break;
        }

        // The intro plays only on a first attempt from the start. Example: save point 2, or save
        // point 0 with one retry, takes the else branch.
        if (savePointIndex == 0 && currentRetryCount == 0) {
            _introSequence = StartCoroutine(LevelIntroSequence());
        } else {
            // Skips one frame, then polls until player 1's hero exists before enabling
            // conversation triggers.
            yield return null;
            
            // wait for p1 Hero to finish spawning
            GameManager.PlayerInfo p1Info = GameManager.S.GetPlayerInfo(0);
            while (p1Info.currHero == null) {
                yield return null;
            }

            // this may trigger a conversation at level start (ex. ducking training in level 4)
            yield return DialogController.S.EnableConversationTriggers();

            OnIntroSequenceComplete();
        }
    }

    // overridden by subclasses as needed
    protected virtual string GetMusicEvent() {
        // Uses the current level's explorationMusic event name.
        AreaLevelData.LevelData currLevelData = DataManager.Instance.currentGameData.GetCurrentLevelData();
        return currLevelData.explorationMusic;
    }

    protected virtual string GetAmbSfxEvent() {
        // The check is for the exact type, so any subclass, such as Level2, returns null here
        // unless it overrides this method.
        if (GetType() == typeof(Level)) {
            // trigger default ambient sound event from Level data asset
            AreaLevelData.AreaData currAreaData = DataManager.Instance.currentGameData.GetCurrentAreaData();
            return currAreaData.ambSfx;
        }

        return null;
    }

    // this gets called after other objects are loaded in GameManager.LoadLevel()
    public virtual void LateLoadLevel(int savePointNumber) {}
        

    /// <summary>
    /// Restores one-time objects from the saved log and recounts scraps. For bonus levels, or
    /// scenes with no matching area, the log stays null and areaID stays None. In that case nothing
    /// counts as collected, and objects get area None, so OnCollectOneTimeObject writes nothing.
    /// </summary>
    protected void CheckOneTimeObject() {
        if (areaOneTimeObject == null || areaOneTimeObject.Length == 0) {
            // this level doesn't have any one-time objects; nothing to do here
            return;
        }

        int count = areaOneTimeObject.Length;
        bool[] areaObjectLog = null;
        AreaLevelID areaID = AreaLevelID.None;

        // don't track even log for events and bonus levels
        AreaLevelData.BonusLevelData bonusLevelData = gameManager.bonusLevelData;
        if (bonusLevelData == null) {
            // cache the boolean array found in our AreaLevelData; later we'll check items to see
            // if one was collected before
            string sceneName = SceneManager.GetActiveScene().name;
            areaID = DataManager.Instance.areaLevelData.GetAreaLevelIDFromSceneName(sceneName);
            if (areaID != AreaLevelID.None) {
                GameData gameData = DataManager.Instance.currentGameData;
                LevelSaveData levelSaveData = gameData.GetLevelSaveData(areaID);
                areaObjectLog = levelSaveData.areaObjectLog;
                // Creates a fresh all-false log the first time a level is seen and stores it on
                // the save data.
                if (areaObjectLog == null) {
                    areaObjectLog = new bool[count];
                    levelSaveData.areaObjectLog = areaObjectLog;
                } else if (areaObjectLog.Length != count) {
                    Debug.LogWarning(
                        "areaObjectLog length mismatch; gameData: "+areaObjectLog.Length+
                        ", actual: "+count
                    );
                    // A length mismatch keeps the overlapping prefix. Example: a saved log of 3
                    // with 5 objects copies 3 flags and adds 2 false; a log of 6 with 4 objects
                    // keeps the first 4.
                    bool[] areaObjectLog2 = new bool[count];
                    Array.Copy(areaObjectLog, areaObjectLog2, Math.Min(areaObjectLog.Length, count));
                    areaObjectLog = areaObjectLog2;
                    levelSaveData.areaObjectLog = areaObjectLog2;
                }
            }
        }

        // Reset first, so calling this again does not add to earlier counts.
        _collectedScrapCount = 0;
        _totalScrapCount = 0;

        for (int i = 0; i < count; i++) {
            GameObject oneTimeObject = areaOneTimeObject[i];
            if (oneTimeObject == null) {
                // null entries are allowed since we keep the index for each object and cached
                // collection state is stored by index
                continue;
            }

            // Collected state is looked up by the object's position in areaOneTimeObject.
            bool isCollected = areaObjectLog != null ? areaObjectLog[i] : false;

            ResourceScrap scrap = oneTimeObject.GetComponent<ResourceScrap>();
            if (scrap != null) {
                _totalScrapCount++;
                if (isCollected) {
                    _collectedScrapCount++;
                }
            }

            // Collected objects are hidden; the others get an AreaOneTimeObject, added if missing,
            // which is handed this level, the area ID and index i.
            if (isCollected) {
                oneTimeObject.SetActive(false);
            } else {
                AreaOneTimeObject oneTimeObjComponent = oneTimeObject.GetComponent<AreaOneTimeObject>();
                if (oneTimeObjComponent == null) {
                    oneTimeObjComponent = oneTimeObject.AddComponent<AreaOneTimeObject>();
                }
                oneTimeObjComponent.Initialize(this, areaID, i);
            }
        }
    }

    /// <summary>
    /// Records the pickup in the save log by area and object number, unless the area is None. Then
    /// it raises the collected scrap count if the object has a ResourceScrap; the total is left
    /// unchanged.
    /// </summary>
    public void OnCollectOneTimeObject(AreaOneTimeObject oneTimeObject) {
        if (oneTimeObject.areaNumber != AreaLevelID.None) {
            DataManager.Instance.SetCurrentAreaObjectLog(oneTimeObject.areaNumber, oneTimeObject.objectNumber);
        }

        // increase `collectedScrapCount` value if it's a relic, so `totalScrapCount` will be 1 less
        // if it's destroyed on level transition before the conversation that "finishes" this level
        ResourceScrap scrap = oneTimeObject.GetComponent<ResourceScrap>();
        if (scrap != null) {
            _collectedScrapCount++;
        }
    }

    public string GetScrapProgressText() {
        string progressText = DialogController.S.GetLocalizedText(DataManager.Instance.relicsProgressTextID);
        // Fills the localized template's first and second placeholders with the collected and
        // total counts. Example: 2 and 5.
        return string.Format(
            progressText,
            _collectedScrapCount,
            _totalScrapCount
        );
    }

    /// <summary>
    /// Checks for heroes in the scene, spawns them at the current save point, and then applies the
    /// build, fire and switching flags.
    /// </summary>
    protected void InitHeroes() {
        gameManager.CheckHeroInScene();

        // spawn heroes at current savePoint
        RespawnHeroes();

        heroManager.SetHeroBuildControl(isAbleBuildArea);
        heroManager.SetHeroFireControl(isAbleFireArea);
        gameManager.SetSwitchingEnabled(isAbleSwitchCharacter, isAbleSwitchCharacter);
    }

    /// <summary>
    /// Uses GetCurrentSavePointIndex, which falls back to 0 for an out-of-range saved index.
    /// </summary>
    public void RespawnHeroes() {
        RespawnHeroes(GetCurrentSavePointIndex());
    }

    /// <summary>
    /// Moves the checkpoint's vehicle and platform before spawning, then centres the camera on the
    /// first spawn position.
    /// </summary>
    public void RespawnHeroes(int savePointIndex) {
        Transform savePoint = savePoints[savePointIndex];
        LevelCheckpoint checkpoint = savePoint.GetComponent<LevelCheckpoint>();
        if (checkpoint != null) {
            checkpoint.MoveToCheckpoint();
        }
        Transform[] spawnPositions = GetSpawnPositionsForSavePoint(savePointIndex);
        heroManager.SpawnHeroes(spawnPositions);

        CameraManager.S.SetCameraPosition(spawnPositions[0].position);
    }

    /// <summary>
    /// Index 0 uses LevelManager's override positions when present. An index past the end is
    /// clamped to the last save point. A regular checkpoint returns a single transform shared by
    /// all heroes. A trigger-only checkpoint returns one transform per hero, found by the search
    /// below.
    /// </summary>
    protected Transform[] GetSpawnPositionsForSavePoint(int savePointIndex) {
        Transform[] spawnPositions = LevelManager.S.initialSpawnPointOverrides;

        // override is for index 0 only
        if (savePointIndex == 0 && spawnPositions != null && spawnPositions.Length > 0) {
            return spawnPositions;
        }

        if (savePointIndex >= savePoints.Count) {
            UnityEngine.Debug.LogWarning("invalid savePointIndex "+savePointIndex+", count "+savePoints.Count);
            savePointIndex = savePoints.Count - 1;
        }

        Transform savePoint = savePoints[savePointIndex];
        
        LevelCheckpoint levelCheckpoint = savePoint.GetComponent<LevelCheckpoint>();
        if (levelCheckpoint == null || !levelCheckpoint.spawnTriggerHeroOnly) {
            // all Heroes spawn at this point
            return new Transform[] {
                savePoint
            };
        }

        // only "trigger" Hero spawns at this point; other Heroes spawn at closest directional
        // LevelCheckpoint or default spawn point

        int heroCount = heroManager.heroes.Count;
        // One slot per hero, in heroManager.heroes order.
        Transform[] spawnPoints = new Transform[heroCount];
        for (int i = 0; i < heroCount; i++) {
            spawnPoints[i] = null;
            Hero hero = heroManager.heroes[i];
            if (levelCheckpoint.spawnTriggerHeroOnly && levelCheckpoint.triggerHeroType == hero.GetHeroType()) {
                spawnPoints[i] = levelCheckpoint.transform;
            } else {
                // search for a directional checkpoint first
                for (int j = savePointIndex - 1; j > -1; j--) {
                    Transform prev = savePoints[j];
                    LevelCheckpoint chkpt = prev.GetComponent<LevelCheckpoint>();
                    if (chkpt == null || !chkpt.spawnTriggerHeroOnly) {
                        // found a regular checkpoint; Hero spawns here
                        spawnPoints[i] = prev;
                        break;
                    }

                    if (chkpt.triggerHeroType == hero.GetHeroType()) {
                        // found an already triggered spawnpoint for this Hero
                        spawnPoints[i] = chkpt.transform;
                        break;
                    }
                }

                // If nothing is found, the override position at the same hero index is used, else
                // save point 0.
                if (spawnPoints[i] == null) {
                    if (spawnPositions != null && i < spawnPositions.Length) {
                        spawnPoints[i] = spawnPositions[i];
                    } else {
                        // default to savePoint 0
                        spawnPoints[i] = savePoints[0];
                    }
                }
            }
        }

        return spawnPoints;
    }

    /// <summary>
    /// Hides the top bar and starts a cutscene. It then optionally stages the walk-in and shows the
    /// area and level names for enemy levels. After that it plays the walk-in, waits the intro
    /// delay, and runs the intro conversation. Finally it ends the cutscene and calls
    /// OnIntroSequenceComplete.
    /// </summary>
    protected IEnumerator LevelIntroSequence() {
        MenuManager menuManager = MenuManager.S;

        // hide top bar elements until conversations are finished

        TopBarUI topBar = menuManager.GetTopBarUI();
        topBar.SetVisible(false);
        topBar.towerHealth.SetVisible(false);

        gameManager.StartCutScene(null);

        Transform[] spawnPositions = null;
        if (charactersWalkIn) {
            yield return null;
            
            // move them outside the room
            spawnPositions = GetSpawnPositionsForSavePoint(0);
            heroManager.MoveToWalkInStartPositions(spawnPositions, walkInDirection);

            // hide heroes until they complete intro walk cutscene
            heroManager.SetColorAllHeroes(Color.clear);
        }

        DialogController dialogController = DialogController.S;

        EnemyLevelManager enemyManager = EnemyLevelManager.S;
        // The objective text is shown only in levels with an EnemyLevelManager, after its UI
        // exists.
        if (enemyManager != null) {
            // wait for EnemyLevelUI to initialize
            while (menuManager.enemyLevelUI == null) {
                yield return null;
            }

            // show the level objective text when EnemyLevelUI appears
            EnemyLevelUI ui = menuManager.enemyLevelUI;

            GameData currGameData = DataManager.Instance.currentGameData;
            AreaLevelData.AreaData currAreaData = currGameData.GetCurrentAreaData();
            AreaLevelData.LevelData currLevelData = currGameData.GetCurrentLevelData();
            // A missing text ID gives null; the objective text is skipped only when both names are
            // null.
            string areaName = !string.IsNullOrEmpty(currAreaData.nameTextID) ? dialogController.GetLocalizedText(currAreaData.nameTextID) : null;
            string levelName = !string.IsNullOrEmpty(currLevelData.nameTextID) ? dialogController.GetLocalizedText(currLevelData.nameTextID) : null;

            if (areaName != null || levelName != null) {
                yield return menuManager.GetSubtitleUI().DoShowObjectiveText(
                    areaName,
                    levelName,
                    ui.objectiveFadeDuration,
                    ui.objectiveVisibleDuration
                );
            }
        }

        // play intro walk-in cutscene
        if (charactersWalkIn) {
            yield return heroManager.DoWalkInCutscene(spawnPositions, walkInDirection);
        }

        // Checked once before the triggers are enabled; the delay applies only when positive and a
        // conversation can play.
        bool canPlayIntroConversation = dialogController.CanPlayIntroConversation();
        if (canPlayIntroConversation && dialogController.introConversationDelay > 0f) {
            yield return new WaitForSeconds(dialogController.introConversationDelay);
        }

        yield return dialogController.EnableConversationTriggers();
        if (canPlayIntroConversation) {
            // wait for conversation to start
            while (!dialogController.IsConversationActive()) {
                yield return null;
            }

            // wait until DialogueController.IsPlayingIntroConversations() returns false
            while (dialogController.IsPlayingIntroConversations()) {
                yield return null;
            }
        }

        gameManager.FinishCutScene(); // reenables player control
        OnIntroSequenceComplete();

        // Cleared last, so IsIntroSequenceActive stays true through OnIntroSequenceComplete.
        _introSequence = null;
    }

    /// <summary>
    /// Links idle heroes as followers, restores the top bar and tower health display, and at a
    /// trigger-only checkpoint switches player 1 to that checkpoint's hero.
    /// </summary>
    protected virtual void OnIntroSequenceComplete() {
        if (toggleOnStart && isAbleSwitchCharacter && !heroManager.replaceToggleWithRecall && heroManager.heroes.Count > 1) {
            // get current player count to connect "inactive" followers to the correct
            // player; mostly for debugging
            int playerCount = InputManager.S.playerCount;
            if (playerCount > 1) {
                // more than one player; distribute the remaining Heroes among the players
                int heroCount = heroManager.heroes.Count;
                // Heroes at index 0 and 1 are skipped; each later hero follows player i %
                // playerCount. Example: 5 heroes and 2 players give heroes 2 and 4 to player 0 and
                // hero 3 to player 1.
                for (int i = 2; i < heroCount; i++) {
                    int playerNum = i % playerCount;
                    Hero hero = gameManager.GetPlayerInfo(playerNum).currHero;
                    hero.AddFollower(heroManager.heroes[i], -1);
                }
            } else {
                // 1 player mode; connect P1 to all inactive followers
                Hero hero = gameManager.GetPlayerInfo(0).currHero;
                hero.AddAllFollowersInRange(false);
            }
        }

        // show top bar elements after conversations are finished

        bool isNormalLevel = !(this is CutsceneLevel);

        TopBarUI topBar = MenuManager.S.GetTopBarUI();
        topBar.SetVisible(isNormalLevel);

        EnemyLevel levelData = (EnemyLevelManager.S != null ? EnemyLevelManager.S.enemyLevel : null);
        // Tower health shows only in non-cutscene levels whose enemy level sets
        // showTowerHealthOnLevelStart.
        bool showHealth = isNormalLevel && (levelData != null && levelData.showTowerHealthOnLevelStart);
        topBar.towerHealth.SetVisible(showHealth);

        // return character control to the hero at last checkpoint
        Transform checkPoint = savePoints[GetCurrentSavePointIndex()];
        LevelCheckpoint levelCheckpoint = checkPoint.GetComponent<LevelCheckpoint>();
        // Matches LevelCheckpoint.MoveToCheckpoint, but it runs here whatever the player count.
        if (levelCheckpoint != null && levelCheckpoint.spawnTriggerHeroOnly) {
            Hero p1 = GameManager.S.GetPlayerInfo(0).currHero;
            Hero toSwitch = heroManager.GetHero(levelCheckpoint.triggerHeroType);

            // switch without bounce delay
            p1.SwitchCharacter(Directions.NONE, toSwitch, delayed: true);
        }
    }

    public bool IsIntroSequenceActive() {
        return _introSequence != null;
    }

    /// <summary>
    /// Caravan levels always use 0. Otherwise the saved index is used when in range, or 0 with a
    /// logged message. Example: a saved 4 with 3 save points gives 0.
    /// </summary>
    public int GetCurrentSavePointIndex() {
        if (this is CaravanLevel) {
            return 0;
        }

        int savePointIndex = DataManager.Instance.currentGameData.levelSavePoint;
        if (savePointIndex > -1 && savePointIndex < savePoints.Count) {
            return savePointIndex;
        }

        GUIDebugMenuManager.LogColor(
            "red", 
            "Invalid levelSavePoint " + savePointIndex + ", " + savePoints.Count + " savePoints available; defaulting to 0"
        );
        return 0;
    }

    public Transform GetCurrentSavePoint() {
        return savePoints[GetCurrentSavePointIndex()];
    }

    public bool GetCollectedAllRelics() {
        // A level with no scraps logs a warning and returns false; otherwise the result is true
        // only when every counted scrap is collected.
        if (totalScrapCount == 0) {
            UnityEngine.Debug.LogWarning("No relics are in this level");
            return false;
        }

        return collectedScrapCount == totalScrapCount;
    }


    //Draws direction inside room and each checkpoint
    void OnDrawGizmos() {
        bool draw = false;
        Vector3 dir = Vector3.zero;
        HeroManager instance = HeroManager.S;
        // The direction line is drawn only when both managers exist. Its length is walkInDistance
        // plus walkInSpacing per extra selected hero. Example: distance 4, spacing 1 and 3 heroes
        // give 6 units.
        if (instance != null && LevelManager.S != null) {
            Gizmos.color = Color.cyan;
            draw = true;
            dir = (walkInDirection == Directions.RIGHT ? Vector3.left : Vector3.right);
            dir *= (instance.walkInDistance + (instance.walkInSpacing * (LevelManager.S.selectedHero.Length-1)));

        }
        // Gizmos.DrawIcon loads these file names from the project's Gizmos folder.
        string icon = (walkInDirection == Directions.RIGHT ? "SavePointIconRight.png" : "SavePointIconLeft.png");
        foreach (Transform point in savePoints) {
            if (point != null) {
               Gizmos.DrawIcon(point.position, icon, true);
               if (draw) {
                   Gizmos.DrawLine(point.position, point.position + dir);
               }
            }
        }
    }

}
