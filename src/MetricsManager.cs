/*
 * Collects per-level play statistics, turns them into saved level results and trophy progress, and
 * sends analytics events for session and level milestones. OnLevelStart decides whether a scene
 * load is a new level or a retry by comparing scene names, then either resets the counters or
 * rolls the live MetricSet back to the last SetCheckpoint snapshot. OnLevelComplete folds the
 * MetricSet into the save data and game-wide totals, then feeds each configured TrophyRequirement
 * through SetTrophyValue (absolute values that only rise) or IncrementTrophyProgress (added
 * deltas), uploading stats when anything moved. The other entry points (purchase counting, dialog
 * RP, unlocks by name, special enemy kills) reuse the same two trophy helpers, and every analytics
 * event goes out through SendMetricsEvent.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class MetricsManager : Singleton<MetricsManager> {

    /// <summary>
    /// Configured trophy rules, each pairing an achievement with a statName and a requiredStat; the
    /// switch statements below pick entries by statName, so several entries can share one stat.
    /// </summary>
    public List<TrophyRequirement> trophyRequirements;

    /// <summary>
    /// Live counters for the current attempt at the current level; it is replaced on every new
    /// level, retry or return to title, so a reference held across those calls goes stale.
    /// </summary>
    public MetricSet metricSet;

    /// <summary>
    /// Raised by OnLevelComplete only when the saved LevelMetrics for the level were created or
    /// improved.
    /// </summary>
    public event Action LevelMetricsChangedEvent;

    public int currentRetryCount {
        get { return retryCount; }
    }
    
    /// <summary>
    /// Level being tracked, starting at (-1, -1); AreaLevelID.None is stored for bonus levels, and
    /// OnLevelComplete uses it to skip saving.
    /// </summary>
    private AreaLevelID currLevelID = new AreaLevelID(-1, -1);
    /// <summary>
    /// A value of -1 means no session is running; OnEndGame sends session.end only when this is
    /// non-negative.
    /// </summary>
    private float sessionStartTime = -1;
    /// <summary>
    /// Game time and frame count when the level scene first loaded. OnLevelComplete divides the
    /// frame delta by the time delta for avgFPS, e.g. 3000 frames over 50 seconds gives 60. Retries
    /// do not reset them, so the average spans all attempts.
    /// </summary>
    private float levelStartTime = -1;
    private int levelStartFrameCount = -1;

    // cache some values for metrics events
    private string levelSceneName;
    /// <summary>
    /// Snapshot taken by SetCheckpoint; it stays null until a checkpoint is reached in the current
    /// level, and in that case a retry starts from an empty MetricSet.
    /// </summary>
    private MetricSet lastCheckpointMetricSet;
    /// <summary>
    /// Deaths split by phase, counted in OnLoseLevel and reported in level.complete; they are reset
    /// only when a new level scene starts.
    /// </summary>
    private int expDeathCount;
    private int tdDeathCount;
    /// <summary>
    /// Number of reloads of the same scene since it first loaded.
    /// </summary>
    private int retryCount;
    /// <summary>
    /// Last values passed to SetDeathCauseAndLocation, sent with the next death event.
    /// </summary>
    private string causeOfDeath;
    private Vector2 locationOfDeath;

    /// <summary>
    /// A value of -1 means not yet computed; GetPurchaseCount and GetTotalShopItems run
    /// CheckPurchaseCount on demand, and OnEndGame resets both to force a recount.
    /// </summary>
    private int _purchaseCount = -1;
    private int _totalShopItems = -1;

    /// <summary>
    /// Local time followed by its UTC offset; the quoted GMT is a literal label and zzz renders the
    /// offset as sign, hours and minutes, e.g. +01:00.
    /// </summary>
    private const string kTimeFormat = "yyyy-MM-dd HH:mm:ss \"GMT\"zzz";
    private Dictionary<AchievementName, TrophyRequirement> _trophyAchievementMap;

    private void Start () {
        // Creates the first MetricSet and the achievement lookup, and subscribes OnExitLevel so
        // that returning to the title clears level state.
        metricSet = new MetricSet();
        _trophyAchievementMap = new Dictionary<AchievementName, TrophyRequirement>();
        foreach (TrophyRequirement req in trophyRequirements) {
            if (_trophyAchievementMap.ContainsKey(req.achievementName)) {
                Debug.LogError(name + " contains duplicate " + req.achievementName);
            }
            _trophyAchievementMap.Add(req.achievementName, req);
        }
        GameManager.S.exitLevelEvent += OnExitLevel;
    }

    /// <summary>
    /// Starts the session clock and sends session.start; the stored start time is what lets
    /// OnEndGame report a session length.
    /// </summary>
    public void OnStartGame(bool isNewGame, DifficultyMode difficulty) {
        sessionStartTime = Time.realtimeSinceStartup;

        const string eventName = "session.start";
        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "playerID", PlatformManager.Instance.playerID },
            { "time", DateTime.Now.ToString(kTimeFormat) },
            { "version", Application.version},
            { "platform", Application.platform.ToString()},
            { "inputDevice", InputManager.S.GetCurrentController(0).name },
            { "playerCount", InputManager.S.playerCount },
            { "isNewGame", isNewGame },
            { "difficulty", difficulty.ToString() }
        };

        SendMetricsEvent(eventName, eventData);
    }

    public void OnEndGame () {
        // No session is running, either because none was started or because OnExitLevel cleared it
        // on the way to the title screen, so no session.end is sent.
        if (sessionStartTime < 0) {
            return;
        }

        string currentScene = SceneManager.GetActiveScene().name;
        float sessionLength = Time.realtimeSinceStartup - sessionStartTime;
        
        // Cleared before sending, so a second OnEndGame call returns early.
        sessionStartTime = -1;
        
        const string eventName = "session.end";
        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "playerID", PlatformManager.Instance.playerID },
            { "time", DateTime.Now.ToString(kTimeFormat) },
            { "currentScene", currentScene },
            { "sessionLength", sessionLength }
        };

        SendMetricsEvent(eventName, eventData);

        // Forces the next GetPurchaseCount or GetTotalShopItems call to recount.
        _purchaseCount = -1;
        _totalShopItems = -1;
    }

    /// <summary>
    /// Runs on every level scene load. The active scene name, not the level ID, decides between a
    /// retry and a new level: loading scene A and then scene B resets everything, while loading B
    /// again increments retryCount and rolls metricSet back.
    /// </summary>
    public void OnLevelStart (Level level) {
        GameData gameData = DataManager.Instance.currentGameData;
        string newLevelSceneName = SceneManager.GetActiveScene().name;
        bool goingToNewLevel = levelSceneName != newLevelSceneName;
        
        if (goingToNewLevel) {

            levelSceneName = newLevelSceneName;
            // Timing and the scene name are recorded before the cutscene and caravan early return,
            // so those scenes still count as a new level for the next comparison, but they leave
            // the counters untouched.
            levelStartFrameCount = Time.frameCount;
            levelStartTime = Time.time;
            
            // no metrics events or data for these levels
            if (level is CutsceneLevel || level is CaravanLevel) {
                return;
            }
            
            const string eventName = "level.start";
            Dictionary<string, object> eventData = new Dictionary<string, object> {
                { "playerID", PlatformManager.Instance.playerID },
                { "time", DateTime.Now.ToString(kTimeFormat) },
                { "currentScene", levelSceneName },
                { "difficulty", gameData.gameDifficulty }
            };

            SendMetricsEvent(eventName, eventData);

            // track retries by assuming the same level is reloaded if its the first retry
            currLevelID = level is BonusLevel ? AreaLevelID.None : gameData.currentLevel;
        
            retryCount = 0;
            expDeathCount = 0;
            tdDeathCount = 0;
            metricSet = new MetricSet();
            lastCheckpointMetricSet = null;

            // Depends on currLevelID being set just above, because the subscription choice is made
            // from it.
            CheckUnlockedBartClu();
                    
        } else {
            // Same scene loaded again, so this is treated as a retry.
            retryCount++;

            // restore metricSet to last checkpoint
            if (lastCheckpointMetricSet != null) {
                // Resumes from the checkpoint's counts; lastCheckpointMetricSet is kept, so a
                // later retry can restore it again.
                metricSet = lastCheckpointMetricSet.Clone();
            } else {
                metricSet = new MetricSet();
            }
        }
    }

    /// <summary>
    /// Handler for GameManager's exitLevelEvent. A null or empty target, or one whose name contains
    /// TitleScreen, clears all level and session tracking; any other target leaves it in place so
    /// OnLevelStart can compare scene names.
    /// </summary>
    void OnExitLevel (string nextLevel) {
        // reset level stats if player is going back to the title menu
        if (String.IsNullOrEmpty(nextLevel) || nextLevel.Contains("TitleScreen")) {
            currLevelID = AreaLevelID.None;
            retryCount = 0;
            sessionStartTime = -1;
            levelStartTime = -1;
            levelStartFrameCount = -1;
            // A null name ensures the next OnLevelStart sees a new level, even if the same scene
            // is loaded.
            levelSceneName = null;
            metricSet = new MetricSet();
            lastCheckpointMetricSet = null;
        }
    }

    /// <summary>
    /// Subscribes OnHeroSwitched while the first level of the first area is tracked and
    /// unsubscribes for any other level; removing a handler that is not attached has no effect in
    /// C#.
    /// </summary>
    void CheckUnlockedBartClu () {
        // check if Bart or Clu are unlocked yet
        if (currLevelID.areaIndex == 0 && currLevelID.levelIndex == 0) {
            GameManager.S.heroSwitchedEvent += OnHeroSwitched;
        } else {
            GameManager.S.heroSwitchedEvent -= OnHeroSwitched;
        }
    }

    /// <summary>
    /// Switching to Bart or Clu completes the matching unlock trophy by setting its progress
    /// straight to requiredStat; other heroes, or a requirement missing from the list, do nothing.
    /// </summary>
    void OnHeroSwitched (Hero hero) {
        TrophyRequirement req = null;
        if (hero.GetHeroType() == HeroTypes.BART) {
            req = trophyRequirements.Find(r => r.achievementName == AchievementName.UNLOCK_CHARACTER_BART);
        } else if (hero.GetHeroType() == HeroTypes.CLU) {
            req = trophyRequirements.Find(r => r.achievementName == AchievementName.UNLOCK_CHARACTER_CLU);
        }

        if (req != null) {
            List<TrophyData> trophyProgress = DataManager.Instance.playerData.trophyProgress;
            bool trophyChanged = SetTrophyValue(trophyProgress, req, req.requiredStat);
            if (trophyChanged) {
                PlatformManager.Instance.UpdateStat(req.statName, req.requiredStat);
            }
        }
    }

    /// <summary>
    /// Called at checkpoints; stores a Clone of the live counts for OnLevelStart to restore on a
    /// retry, and each later checkpoint overwrites the earlier one.
    /// </summary>
    public void SetCheckpoint () {
        // remember current metric values from time of checkpoint
        if (metricSet != null) {
            lastCheckpointMetricSet = metricSet.Clone();
        }
    }

    /// <summary>
    /// Saves the level result, adds this level's counts to the game totals, updates trophies and
    /// then sends level.complete. Only the metricSet of the final attempt is used, since each retry
    /// replaces it from the last checkpoint or with an empty set.
    /// </summary>
    public void OnLevelComplete () {

        if (currLevelID == AreaLevelID.None) {
            GUIDebugMenuManager.LogColor("yellow", "Don't save LevelMetrics for bonus level");
            return;
        }

        DataManager dataManager = DataManager.Instance;
        GameData gameData = dataManager.currentGameData;
        LevelSaveData currLevelData = gameData.GetLevelSaveData(gameData.currentLevel);

        // add level metrics to save data
        LevelMetrics levelMetrics = new LevelMetrics();
        // LevelMetrics keeps the best result per level; MergeLevelMetrics keeps the lower retry
        // and fusion counts and a relic flag that stays set once true.
        levelMetrics.retryCount = retryCount;
        levelMetrics.fusionCount = metricSet.structuresFused;
        levelMetrics.collectedAllRelics = LevelManager.S.level.GetCollectedAllRelics();

        bool changed = false;
        if (currLevelData.levelMetrics == null) {
            currLevelData.levelMetrics = levelMetrics;
            changed = true;
        } else {
            changed = MergeLevelMetrics(currLevelData.levelMetrics, levelMetrics);
        }

        if (changed && LevelMetricsChangedEvent != null) {
            LevelMetricsChangedEvent();
        }

        // update and upload stats
        GameMetrics gameMetrics = gameData.gameMetrics;
        gameMetrics.enemyCount += metricSet.tdEnemiesDefeated + metricSet.explEnemiesDefeated;
        // The game-wide retry total feeds the deathless-game trophy below, which requires it to be
        // zero.
        gameMetrics.retryCount += retryCount;
        gameMetrics.resourceCount += metricSet.resourcesCollected;
        gameMetrics.buildCount += metricSet.structuresBuilt;
        gameMetrics.fusionCount += metricSet.structuresFused;

        // currArea becomes the number of fully completed areas, and finishing the last level of an
        // area counts that area. With 4 areas of 5 levels each, finishing level index 2 of area 1
        // gives 1, finishing level index 4 of area 1 gives 2, and finishing level index 4 of area
        // 3 gives 4, which equals areaDatas.Count, so isEndOfGame is true.
        int currArea = currLevelID.areaIndex;
        List<AreaLevelData.AreaData> areaDatas = dataManager.areaLevelData.areaDatas;
        AreaLevelData.AreaData currAreaData = areaDatas[currLevelID.areaIndex];
        int numLevelsInArea = currAreaData.levelDatas.Count;
        if (currLevelID.levelIndex == numLevelsInArea - 1) {
            currArea = currLevelID.areaIndex + 1;
        }
        bool isEndOfGame = currArea == areaDatas.Count;

        // check trophies
        bool somethingChanged = false;
        List<TrophyData> trophyProgress = DataManager.Instance.playerData.trophyProgress;
        foreach (TrophyRequirement req in trophyRequirements) {
            bool trophyChanged = false;
            
            // Counting stats add this level's delta through IncrementTrophyProgress. Stats that
            // describe state (areas, party size, relics, end-of-game flags) pass an absolute value
            // to SetTrophyValue, which only ever raises progress.
            switch (req.statName) {
                case StatName.stat_build_count:
                    trophyChanged = IncrementTrophyProgress(trophyProgress, req, metricSet.structuresBuilt);
                    break;

                case StatName.stat_complete_area:
                    trophyChanged = SetTrophyValue(trophyProgress, req, currArea);
                    break;

                case StatName.stat_complete_game_hard:
                    // Accepts any trophyDifficulty at or above Hard in enum order.
                    if (isEndOfGame && gameData.trophyDifficulty >= DifficultyMode.Hard) {
                        trophyChanged = SetTrophyValue(trophyProgress, req, 1);
                    }
                    break;

                case StatName.stat_complete_game_insane:
                    if (isEndOfGame && gameData.trophyDifficulty == DifficultyMode.Insane) {
                        trophyChanged = SetTrophyValue(trophyProgress, req, 1);
                    }
                    break;

                case StatName.stat_complete_area_deathless:
                    int numAreasWithoutDying = CountAreasCompletedWithoutDying(gameData);
                    trophyChanged = SetTrophyValue(trophyProgress, req, numAreasWithoutDying);
                    break;

                case StatName.stat_complete_game_deathless:
                    // Deathless here means zero retries summed over the whole game; SetTrophyValue
                    // ignores a 0, so an earlier success is never lowered.
                    int isDeathless = isEndOfGame && gameMetrics.retryCount == 0 ? 1 : 0;
                    trophyChanged = SetTrophyValue(trophyProgress, req, isDeathless);
                    break;

                case StatName.stat_character_count:
                    int characterCount = HeroManager.S.GetHeroesInParty(gameData).Count;
                    trophyChanged = SetTrophyValue(trophyProgress, req, characterCount);
                    break;

                case StatName.stat_chip_count:
                    trophyChanged = IncrementTrophyProgress(trophyProgress, req, metricSet.chipCollected);
                    break;

                case StatName.stat_fusion_count:
                    trophyChanged = IncrementTrophyProgress(trophyProgress, req, metricSet.structuresFused);
                    break;

                case StatName.stat_kill_count:
                    int enemiesDefeated = metricSet.tdEnemiesDefeated + metricSet.explEnemiesDefeated;
                    trophyChanged = IncrementTrophyProgress(trophyProgress, req, enemiesDefeated);
                    break;

                case StatName.stat_relic_count:
                    int relicCount = gameData.collectedRelics.Count;
                    trophyChanged = SetTrophyValue(trophyProgress, req, relicCount);
                    break;

                case StatName.stat_resource_count:
                    trophyChanged = IncrementTrophyProgress(trophyProgress, req, metricSet.resourcesCollected);
                    break;
            }

            if (trophyChanged) {
                somethingChanged = true;
            }
        }
        // Uploads once after all requirements have been checked, rather than once per trophy.
        if (somethingChanged) {
            PlatformManager.Instance.UploadUserStats();
        }

        float avgFPS = (Time.frameCount - levelStartFrameCount) / (Time.time - levelStartTime);

        // send metrics event
        string eventName = "level.complete";
        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "playerID", PlatformManager.Instance.playerID },
            { "time", DateTime.Now.ToString(kTimeFormat) },
            { "currentScene", levelSceneName },
            { "difficulty", gameData.gameDifficulty },
            { "avgFPS", avgFPS },
            { "deathsExploration", expDeathCount },
            { "deathsTD", tdDeathCount },
        };

        SendMetricsEvent(eventName, eventData);
    }

    /// <summary>
    /// Sets the matching kill trophy to 1 for one of the three listed stats and returns at the
    /// first requirement with that stat. Reaching the end of the loop means no listed stat was
    /// matched by a requirement, and that is logged as an error.
    /// </summary>
    public void OnKickstarterEnemyDefeated (StatName statName) {
        List<TrophyData> trophyProgress = DataManager.Instance.playerData.trophyProgress;
        foreach (TrophyRequirement req in trophyRequirements) {
            if (statName != req.statName) {
                continue;
            }
            switch (statName) {
                case StatName.stat_kill_ks_dragon:
                case StatName.stat_kill_ks_samurai:
                case StatName.stat_kill_ks_spider:
                    bool trophyChanged = SetTrophyValue(trophyProgress, req, 1);
                    if (trophyChanged) {
                        PlatformManager.Instance.UploadUserStats();
                    }
                    return;
            }
        }
        Debug.LogError("StatName " + statName + " is not a valid kickstarter enemy stat");
    }

    /// <summary>
    /// Stores the cause and position for the next OnLoseLevel call; they are not cleared after
    /// being sent.
    /// </summary>
    public void SetDeathCauseAndLocation (string cause, Vector2 position) {
        causeOfDeath = cause;
        locationOfDeath = position;
    }

    public void OnLoseLevel (EnemyLevel enemyLevel) {

        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "playerID", PlatformManager.Instance.playerID },
            { "time", DateTime.Now.ToString(kTimeFormat) },
            { "currentScene", levelSceneName },
            { "difficulty", DataManager.Instance.currentGameData.gameDifficulty },
            { "retryCount", retryCount },
            { "causeOfDeath", causeOfDeath },
            { "locationOfDeath", locationOfDeath.ToString() },
        };

        // A null enemyLevel, or one whose tower defense has not started, counts as an exploration
        // death; only tower defense deaths carry waveIndex.
        if (enemyLevel != null && enemyLevel.isTowerDefenseStarted) {

            // tower defense death
            tdDeathCount++;
            eventData.Add("waveIndex", enemyLevel.waveIndex);
            SendMetricsEvent("level.tdDeath", eventData);

        } else {
            
            // exploration death
            expDeathCount++;
            SendMetricsEvent("level.explorationDeath", eventData);
        }
    }

    /// <summary>
    /// Computed lazily: a cached count of -1 triggers CheckPurchaseCount, which fills both cached
    /// values.
    /// </summary>
    public int GetPurchaseCount () {
        if (_purchaseCount < 0) {
            CheckPurchaseCount();
        }
        return _purchaseCount;
    }

    public int GetTotalShopItems () {
        if (_totalShopItems < 0) {
            CheckPurchaseCount();
        }
        return _totalShopItems;
    }

    /// <summary>
    /// Counts the purchasable shop items and how many of them the current save owns, caches both
    /// numbers, and raises the purchase trophy to the owned count. Items unlocked in the initial
    /// game data are left out of both counts. For example, 30 listed items with 6 default unlocks
    /// and 10 owned gives 10 of 24.
    /// </summary>
    public void CheckPurchaseCount () {

        bool somethingChanged = false;
        
        DataManager dataManager = DataManager.Instance;
        GameData initialGameData = GameDataObject.LoadInitialGameData();
        GameData currGameData = dataManager.currentGameData;

        int purchasedItems = 0;
        int totalItems = 0;

        // count how many unique items have been purchased
        ShopData shopData = dataManager.shopData;
        for (int s = 0, shopsCount = shopData.shops.Count; s < shopsCount; s++) {
            Shop shop = shopData.shops[s];
          
            // ignore developer shop  
            if (shop.id == 3) {
                continue;
            }

            for (int i = 0, itemsCount = shop.itemsForSale.Count; i < itemsCount; i++) {
                ShopItem item = shop.itemsForSale[i];

                // ignore weapons and skills that were unlocked by default
                if (item is ShopWeapon && initialGameData.unlockedWeapons.Contains((item as ShopWeapon).weaponID)) {
                    continue;
                }
                if (item is ShopSkill && initialGameData.unlockedSkills.Contains((item as ShopSkill).skillID)) {
                    continue;
                }

                totalItems++;

                if (currGameData.IsShopItemAlreadyOwned(item, false)) {
                    purchasedItems++;
                }
            }
        }
        
        _purchaseCount = purchasedItems;
        _totalShopItems = totalItems;

        GUIDebugMenuManager.LogColor("green", "CheckPurchaseCount: purchased " + purchasedItems + ", total " + totalItems);

        // update trophy
        List<TrophyData> trophyProgress = dataManager.playerData.trophyProgress;
        foreach (TrophyRequirement req in trophyRequirements) {
            if (req.statName != StatName.stat_purchase_count) {
                continue;
            }
            
            if (SetTrophyValue(trophyProgress, req, purchasedItems)) {
                somethingChanged = true;
            }
        }

        if (somethingChanged) {
            PlatformManager.Instance.UploadUserStats();
        }
    }

    /// <summary>
    /// Sets the dialog RP trophy to the given running total, not an increment, so a value lower
    /// than the stored one has no effect.
    /// </summary>
    public void OnRpEarnedFromDialog (int currentRP) {
        bool somethingChanged = false;
        DataManager dataManager = DataManager.Instance;
        List<TrophyData> trophyProgress = dataManager.playerData.trophyProgress;
        foreach (TrophyRequirement req in trophyRequirements) {
            if (req.statName != StatName.stat_dialog_rp_count) {
                continue;
            }
            
            if (SetTrophyValue(trophyProgress, req, currentRP)) {
                somethingChanged = true;
            }
        }

        if (somethingChanged) {
            PlatformManager.Instance.UploadUserStats();
        }
    }

    /// <summary>
    /// Unlocks a trophy from its name as text; the string must match an AchievementName member
    /// exactly, because Enum.IsDefined compares names case-sensitively. Completion works by setting
    /// progress to requiredStat.
    /// </summary>
    public void TryUnlockTrophy (string achievementStr) {
        Type enumType = typeof(AchievementName);
        if (!Enum.IsDefined(enumType, achievementStr)) {
            Debug.LogWarning("No achievement named " + achievementStr);
            return;
        }
        AchievementName achievementName = (AchievementName) Enum.Parse(enumType, achievementStr);
        TrophyRequirement trophyReq = trophyRequirements.Find(r => r.achievementName == achievementName);
        if (trophyReq == null) {
            Debug.LogWarning("TrophyRequirement not found for " + achievementName);
            return;
        }
        DataManager dataManager = DataManager.Instance;
        var trophyProgress = dataManager.playerData.trophyProgress;
        if (SetTrophyValue(trophyProgress, trophyReq, trophyReq.requiredStat)) {
            PlatformManager.Instance.UploadUserStats();
        }
    }

    /// <summary>
    /// Raises progress to an absolute value, capped at requiredStat, and unlocks the trophy once
    /// newValue reaches it; lower or equal values and completed trophies are ignored. With required
    /// 5 and progress 2, newValue 4 stores 4, newValue 7 stores 5 and unlocks, and newValue 1 does
    /// nothing. Returns true when an entry was created or progress rose, and in that case pushes
    /// the stored value through UpdateStat.
    /// </summary>
    protected bool SetTrophyValue (List<TrophyData> trophyProgress, TrophyRequirement req, int newValue) {
        bool somethingChanged = false;

        TrophyData trophyData = trophyProgress.Find(t => t.achievementName == req.achievementName);
        // First time this achievement is seen, so a zero entry is added; this alone counts as a
        // change, so UpdateStat runs even when newValue is 0.
        if (trophyData == null) {
            trophyData = new TrophyData();
            trophyData.achievementName = req.achievementName;
            trophyData.statProgress = 0;
            trophyProgress.Add(trophyData);
            somethingChanged = true;
        }

        if (trophyData.statProgress < newValue && trophyData.statProgress < req.requiredStat) {
            if (newValue < req.requiredStat) {
                trophyData.statProgress = newValue;
                GUIDebugMenuManager.LogColor("yellow", "Updated trophy progress " + trophyData.achievementName + 
                    " (" + req.statName + ": " + newValue + ", required: " + req.requiredStat + ")"
                );
            } else {
                trophyData.statProgress = req.requiredStat;
                PlatformManager.Instance.UnlockTrophy(req);
                GUIDebugMenuManager.LogColor("green", "Earned new trophy! " + trophyData.achievementName + 
                    " (" + req.statName + ": " + req.requiredStat + ")"
                );
            }
            somethingChanged = true;
        }

        if (somethingChanged) {
            PlatformManager.Instance.UpdateStat(req.statName, trophyData.statProgress);
        }

        return somethingChanged;
    }

    /// <summary>
    /// Adds a delta to the stored progress while the trophy is incomplete and unlocks it once the
    /// sum reaches requiredStat. Unlike SetTrophyValue, the sum is stored uncapped: with required
    /// 100, progress 95 and increment 10, it stores 105 and unlocks. Once progress reaches
    /// requiredStat, further increments are ignored, and a zero increment on an incomplete trophy
    /// still reports a change.
    /// </summary>
    protected bool IncrementTrophyProgress (List<TrophyData> trophyProgress, TrophyRequirement req, int increment) {
        bool somethingChanged = false;
        TrophyData trophyData = trophyProgress.Find(t => t.achievementName == req.achievementName);
        if (trophyData == null) {
            trophyData = new TrophyData();
            trophyData.achievementName = req.achievementName;
            trophyData.statProgress = 0;
            trophyProgress.Add(trophyData);
            somethingChanged = true;
        }

        if (trophyData.statProgress < req.requiredStat) {
            int newValue = trophyData.statProgress + increment;
            if (newValue >= req.requiredStat) {
                PlatformManager.Instance.UnlockTrophy(req);
                GUIDebugMenuManager.LogColor("green", "Earned new trophy! " + trophyData.achievementName + 
                    " (" + req.statName + ": " + newValue + ", required: " + req.requiredStat + ")"
                );
            } else {
                GUIDebugMenuManager.LogColor("yellow", "Updated trophy progress " + trophyData.achievementName + 
                    " (" + req.statName + ": " + increment + ", required: " + req.requiredStat + ")"
                );
            }
            trophyData.statProgress = newValue;
            somethingChanged = true;
        }

        if (somethingChanged) {
            PlatformManager.Instance.UpdateStat(req.statName, trophyData.statProgress);
        }
        return somethingChanged;
    }

    /// <summary>
    /// Walks the save entries in stored order and counts the areas whose summed retryCount is zero.
    /// A levelIndex of 0 reads that area's level count, and the entry at the area's last index
    /// closes it: it adds one when the sum is zero and then clears the sum. For example, a
    /// three-level area with retries 0, 1 and 0 sums to 1 and is not counted.
    /// </summary>
    protected int CountAreasCompletedWithoutDying (GameData gameData) {
        List<AreaLevelData.AreaData> areaDatas = DataManager.Instance.areaLevelData.areaDatas;
        int totalPerfectAreaCount = 0;
        int numRetriesInThisArea = 0;
        int numLevelsInThisArea = -1;
        
        // count how many areas were finished without any lost levels
        foreach (LevelSaveData levelSaveData in gameData.levelSaveDatas) {
            // Entries without metrics add no retries but still take part in finding area
            // boundaries.
            if (levelSaveData.levelMetrics == null) {
                Debug.LogWarning(levelSaveData.levelID + " no levelMetrics (testing in editor?)");
            } else {
                numRetriesInThisArea += levelSaveData.levelMetrics.retryCount;
            }
            if (levelSaveData.levelID.levelIndex == 0) {
                numLevelsInThisArea = areaDatas[levelSaveData.levelID.areaIndex].levelDatas.Count;
            } else if (levelSaveData.levelID.levelIndex == numLevelsInThisArea - 1) {
                if (numRetriesInThisArea == 0) {
                    totalPerfectAreaCount++;
                }
                numRetriesInThisArea = 0;
            }
        }

        return totalPerfectAreaCount;
    }

    /// <summary>
    /// Keeps the best result per field in the stored metrics: lower retry and fusion counts replace
    /// higher ones, and collectedAllRelics stays true once set. With 3 stored retries, a new value
    /// of 1 stores 1 and a new value of 5 leaves 3. Returns true when any field improved.
    /// </summary>
    protected bool MergeLevelMetrics (LevelMetrics levelMetrics, LevelMetrics newValues) {
        bool somethingChanged = false;
        if (newValues.retryCount < levelMetrics.retryCount) {
            levelMetrics.retryCount = newValues.retryCount;
            somethingChanged = true;
        }
        if (newValues.fusionCount < levelMetrics.fusionCount) {
            levelMetrics.fusionCount = newValues.fusionCount;
            somethingChanged = true;
        }
        if (newValues.collectedAllRelics && !levelMetrics.collectedAllRelics) {
            levelMetrics.collectedAllRelics = true;
            somethingChanged = true;
        }
        return somethingChanged;
    }

    /// <summary>
    /// Writes a debug summary of the current attempt's live counts, plus the difficulty, retryCount
    /// and level time.
    /// </summary>
    public void LogMetrics () {
        // exploration stats
        MetricSet stats = metricSet;
        StringBuilder text = GUIDebugMenuManager.GetStringBuilder();
        text.Append(
            levelSceneName + " Metrics:\nMana Fruit Collected: " + 
            stats.manaCollect + "   Spent: " + stats.manaSpend + 
            "\nBloom Flowers Collected: " + stats.bloomCollect + "   Spent: " + stats.bloomSpend +
            "\nResources Collected: " + stats.resourcesCollected + 
            "\nHero's Health Lost: " + stats.heroHealth + "   Hearts Collected: " + stats.heartsCollected + 
            "\nStructures Built: " + stats.structuresBuilt + "   Structures Recycled: " + stats.structuresRecycled + 
            "\nBase Health Lost: " + stats.baseDamage + 
            "\nExploration Enemies Defeated: " + stats.explEnemiesDefeated + 
            "\nTD Enemies Defeated: " + stats.tdEnemiesDefeated + " of " + stats.tdEnemiesSpawned + " total"
        );

        string difficulty = DataManager.Instance.currentGameData.gameDifficulty.ToString();
        text.Append("\nDifficulty: " + difficulty + "   Num Retries: " + retryCount);

        int timeSecs = GameManager.S.GetLevelCompleteTime();
        // Formats minutes and seconds with two digits each, e.g. 125 seconds prints 02:05; more
        // than 99 minutes prints in full.
        string timeString = string.Format("{0:00}:{1:00}", timeSecs / 60, timeSecs % 60);
        text.Append("\nTime: " + timeString);

        Debug.Log(text.ToString());
    }

    /// <summary>
    /// Single exit point for analytics: sends through Unity Analytics CustomEvent, then logs the
    /// event name and each key/value pair; the result of CustomEvent is not checked.
    /// </summary>
    private void SendMetricsEvent (string eventName, Dictionary<string, object> eventData) {
        Analytics.CustomEvent(eventName, eventData);

        StringBuilder sb = GUIDebugMenuManager.GetStringBuilder();
        sb.AppendFormat("Sent metrics event <color=yellow>{0}</color>", eventName);
        foreach (var kvp in eventData) {
            sb.AppendFormat("\n{0}: {1}", kvp.Key, kvp.Value);
        }
        Debug.Log(sb.ToString());
    }
}
