/*
 * Holds one save slot's progress: level position, difficulty, resources, unlocks, per-level and
 * per-hero saves, and flags. It advances that progress as scenes change and levels are beaten.
 * CopyFrom gives the copy its own lists, with the resource, level, hero and upgraded-item entries
 * rebuilt one by one, so edits to one instance's lists don't reach the other's. GetNextScene steps
 * through the current level's pre-level cutscenes, the level, its post-level cutscenes, and then
 * the caravan or credits. OnBeatLevel moves nextLevel forward the first time a level is beaten,
 * and OnLoadLevel clears that first-beat marker once the caravan loads. Level lookups go through
 * DataManager's area level data, and GameManager's bonus level data takes precedence whenever it
 * is set.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Pairs a skill ID with a level; CopyFrom builds a fresh instance of each entry in upgradedItems.
/// </summary>
[Serializable]
public class ItemSkillData
{
    [SkillID]
    public short skillID;
    public int level;
}

[Serializable]
public class GameData
{
    /// <summary>
    /// True only from the parameterless constructor; the copy constructor sets it false and then
    /// CopyFrom overwrites it with the source's value.
    /// </summary>
    public bool isEmpty;

    public int fileNumber; // Which save file this data is attached to

    /// <summary>
    /// Reset to 0 by both GetNextScene and OnBeatLevel.
    /// </summary>
    public int levelSavePoint;

    public float gameTime;

    public DifficultyMode gameDifficulty;
    /// <summary>
    /// SetDifficulty only ever lowers this, so it keeps the lowest difficulty value chosen so far.
    /// </summary>
    public DifficultyMode trophyDifficulty;

    /// <summary>
    /// No initializer, so it stays null until set; CopyFrom reads the source's Count, so the source
    /// must have this list.
    /// </summary>
    public List<HeroSaveData> heroSaveDatas;
    /// <summary>
    /// Grown by UpgradeWalletSize rewards, by that reward's amount.
    /// </summary>
    public int walletSize = 10;
    public int dialogRP;

    public List<ResourceSaveData> resourceDatas = new List<ResourceSaveData>();

    /// <summary>
    /// totalHearts and tdBaseHearts each grow by one per matching reward in TryUnlockReward.
    /// </summary>
    public int totalHearts = 3;
    public int tdBaseHearts = 2;
    public int minigameHighScore = -1;

    [SkillID]
    public List<short> unlockedSkills = new List<short>();
    [WeaponID]
    public List<short> unlockedWeapons = new List<short>();
    [ShopItemID]
    public List<short> unlockedShopItems = new List<short>();
    [ShopItemID]
    public List<short> purchasedShopItems = new List<short>();
    [RelicID]
    public List<short> collectedRelics = new List<short>();

    public List<ItemSkillData> upgradedItems = new List<ItemSkillData>();

    public List<LevelSaveData> levelSaveDatas = new List<LevelSaveData>();

    public GameMetrics gameMetrics = new GameMetrics();

    public List<GameDataFlag> flags = new List<GameDataFlag>();

    /// <summary>
    /// The level being played, or the one the player is heading to; GetNextScene advances it when
    /// returning to the caravan.
    /// </summary>
    [AreaLevelID]
    public AreaLevelID currentLevel;
    /// <summary>
    /// The furthest unlocked level; levels ordered after it count as locked, and OnBeatLevel moves
    /// it forward on a first beat.
    /// </summary>
    [AreaLevelID]
    public AreaLevelID nextLevel;

    /// <summary>
    /// CopyFrom also reads the source's Count here, so this list must not be null in the source.
    /// </summary>
    [ConversationID]
    public List<int> unlockedCaravanConversations;

    /// <summary>
    /// Caches lookups into heroSaveDatas; CopyFrom clears it along with the list it replaces.
    /// </summary>
    private Dictionary<HeroTypes, HeroSaveData> _heroSaveDataMap = new Dictionary<HeroTypes, HeroSaveData>();

    public GameData()
    {
        isEmpty = true;
        gameTime = 0f;
    }

    /// <summary>
    /// CopyFrom sets isEmpty last from the source, so the false set just before it never survives.
    /// </summary>
    public GameData(GameData sourceData)
    {
        isEmpty = false;
        CopyFrom(sourceData);
    }

    public void CopyFrom(GameData sourceData)
    {
        isEmpty = sourceData.isEmpty;
        fileNumber = sourceData.fileNumber;
        currentLevel = sourceData.currentLevel;
        nextLevel = sourceData.nextLevel;
        levelSavePoint = sourceData.levelSavePoint;
        gameTime = sourceData.gameTime;
        gameDifficulty = sourceData.gameDifficulty;
        trophyDifficulty = sourceData.trophyDifficulty;
        walletSize = sourceData.walletSize;
        totalHearts = sourceData.totalHearts;
        tdBaseHearts = sourceData.tdBaseHearts;
        dialogRP = sourceData.dialogRP;
        minigameHighScore = sourceData.minigameHighScore;

        // Each resource entry goes through ResourceSaveData's copy constructor rather than sharing
        // the source's objects.
        int resourceCount = sourceData.resourceDatas.Count;
        resourceDatas = new List<ResourceSaveData>(resourceCount);
        for (int i = 0; i < resourceCount; ++i)
        {
            ResourceSaveData sourceResourceData = sourceData.resourceDatas[i];
            ResourceSaveData resourceData = new ResourceSaveData(sourceResourceData);
            resourceDatas.Add(resourceData);
        }

        int levelSavesCount = sourceData.levelSaveDatas.Count;
        levelSaveDatas = new List<LevelSaveData>(levelSavesCount);
        for (int i = 0; i < levelSavesCount; ++i)
        {
            LevelSaveData sourceLevelSave = sourceData.levelSaveDatas[i];
            LevelSaveData levelSave = new LevelSaveData(sourceLevelSave);
            levelSaveDatas.Add(levelSave);
        }

        // Hero saves are rebuilt the same way, which leaves the cache pointing at objects no
        // longer in the list.
        int heroSaveCount = sourceData.heroSaveDatas.Count;
        heroSaveDatas = new List<HeroSaveData>(heroSaveCount);
        for (int i = 0; i < heroSaveCount; ++i)
        {
            HeroSaveData sourceHeroSave = sourceData.heroSaveDatas[i];
            HeroSaveData heroSave = new HeroSaveData(sourceHeroSave);
            heroSaveDatas.Add(heroSave);
        }
        // Clearing the cache makes TryGetHeroSaveData look up the new hero objects instead of
        // returning the ones just replaced.
        _heroSaveDataMap.Clear();

        unlockedSkills = new List<short>(sourceData.unlockedSkills);
        unlockedWeapons = new List<short>(sourceData.unlockedWeapons);
        unlockedShopItems = new List<short>(sourceData.unlockedShopItems);
        purchasedShopItems = new List<short>(sourceData.purchasedShopItems);
        collectedRelics = new List<short>(sourceData.collectedRelics);
        // Each entry is copied too, so changing a level through one save leaves the other alone.
        upgradedItems = sourceData.upgradedItems.ConvertAll(item => new ItemSkillData { skillID = item.skillID, level = item.level });
        unlockedCaravanConversations = new List<int>(sourceData.unlockedCaravanConversations);

        // Metrics come from the source's Clone rather than sharing its object.
        gameMetrics = sourceData.gameMetrics.Clone();
        flags = new List<GameDataFlag>(sourceData.flags);
    }

    // User-facing level name, ex. "1.1: Aboveground"
    public string GetLevelDisplayName()
    {
        var areaLevelData = DataManager.Instance.areaLevelData;
        // Uses nextLevel, the furthest unlocked level, not currentLevel.
        var levelData = areaLevelData.GetLevelDataFromAreaLevelID(nextLevel);
        var dialogSystem = DialogController.S;
        // Indices are zero-based, so each is shown plus one; for example, area 0 level 1 becomes
        // "1.2: " followed by the localized level name.
        string displayName = (nextLevel.areaIndex + 1) + "." + (nextLevel.levelIndex + 1) + ": " + dialogSystem.GetLocalizedText(levelData.nameTextID);
        return displayName;
    }

    // Returns whether the area is locked (all the levels in it have not been unlocked)
    public bool IsAreaLocked(int areaIndex)
    {
        // With nextLevel in area 1, area 2 counts as locked while areas 0 and 1 do not.
        return areaIndex > nextLevel.areaIndex;
    }

    public bool IsAreaLevelLocked(AreaLevelID level)
    {
        return level > nextLevel;
    }

    /// <summary>
    /// Normally true when currentLevel is behind the furthest unlocked level. Right after a
    /// first-time beat, while one of that level's post-level cutscenes is active, it returns false.
    /// currentLevel only advances when GetNextScene heads back to the caravan, so it still names
    /// the beaten level during those cutscenes.
    /// </summary>
    public bool IsReplayingCurrentLevel()
    {
        if (_beatPrevLevelFirstTime)
        {
            // Check for postlevel cutscenes
            var levelData = GetCurrentLevelData();
            string currentSceneName = SceneManager.GetActiveScene().name;
            int postCutsceneIndex = levelData.postLevelCutscenes.FindIndex(plc => plc.sceneName == currentSceneName);
            if (postCutsceneIndex > -1)
            {
                return false;
            }
        }
        return currentLevel < nextLevel;
    }

    public string GetNextScene(string currentSceneName, out bool showSkipCaravanPopup)
    {
        showSkipCaravanPopup = false;
        // Any scene change restarts the next level from its first save point.
        levelSavePoint = 0;

        var areaLevelData = DataManager.Instance.areaLevelData;
        // A bonus level always returns to the caravan and skips the cutscene chain.
        if (GameManager.S.bonusLevelData != null)
        {
            return areaLevelData.caravanSceneName;
        }

        bool isPlayingLevel = true;

        var levelData = GetCurrentLevelData();
        // If the level has no post-level cutscenes, control falls through to the caravan branch
        // below.
        if (currentSceneName == levelData.levelName)
        {
            // Coming from the level into the postcutscene
            if (isPlayingLevel && levelData.postLevelCutscenes.Count > 0)
            {
                // Play the first cutscene
                return levelData.postLevelCutscenes[0].sceneName;
            }
        }
        else
        {
            // Check for prelevel cutscenes
            int preCutsceneIndex = levelData.preLevelCutscenes.FindIndex(c => c.sceneName == currentSceneName);
            // With three pre-level cutscenes, index 1 leads to index 2, and index 2 leads into the
            // level itself.
            if (preCutsceneIndex > -1)
            {
                // Go to the next of the cutscenes
                int lastCutsceneIndex = levelData.preLevelCutscenes.Count - 1;
                if (isPlayingLevel && preCutsceneIndex < lastCutsceneIndex)
                {
                    return levelData.preLevelCutscenes[preCutsceneIndex + 1].sceneName;
                }
                else
                {
                    // Go to the level now
                    return levelData.levelName;
                }
            }
            else
            {
                // Check for postlevel cutscenes
                int postCutsceneIndex = levelData.postLevelCutscenes.FindIndex(c => c.sceneName == currentSceneName);
                // The last post-level cutscene returns nothing here and falls through, so it leads
                // back to the caravan.
                if (isPlayingLevel && postCutsceneIndex > -1)
                {
                    // Go to the next of the cutscenes
                    int lastCutsceneIndex = levelData.postLevelCutscenes.Count - 1;
                    if (postCutsceneIndex < lastCutsceneIndex)
                    {
                        return levelData.postLevelCutscenes[postCutsceneIndex + 1].sceneName;
                    }
                }
            }
        }
        // Back to caravan from level
        var nextLevelID = areaLevelData.GetNextLevel(currentLevel);
        // A levelIndex of -1 from GetNextLevel means there is no following level.
        bool moreLevelsToGo = nextLevelID.levelIndex > -1;
        if (isPlayingLevel && moreLevelsToGo)
        {
            // True when the following level is at or beyond the unlocked frontier. Together with
            // the level's skipCaravan setting, this asks the caller to show the skip-caravan
            // popup.
            bool goingIntoCutscene = nextLevelID >= nextLevel;

            if (levelData.skipCaravan && goingIntoCutscene)
            {
                showSkipCaravanPopup = true;
            }
            // This is the only place in this code that advances currentLevel.
            currentLevel = nextLevelID;
            return areaLevelData.caravanSceneName;
        }
        else if (unlockedCaravanConversations.Count > 0 && currentSceneName != areaLevelData.caravanSceneName)
        {
            return areaLevelData.caravanSceneName;
        }
        else if (currentSceneName != areaLevelData.creditsSceneName)
        {
            // Nothing here, back to credits
            return areaLevelData.creditsSceneName;
        }
        else
        {
            // Starting the game from another scene in editor, stay here, don't send anywhere
            return null;
        }
    }

    /// <summary>
    /// Set by OnBeatLevel and cleared by OnLoadLevel when a caravan loads; IsReplayingCurrentLevel
    /// reads it.
    /// </summary>
    private bool _beatPrevLevelFirstTime;

    public void OnLoadLevel()
    {
        if (LevelManager.S != null)
        {
            // Only a CaravanLevel clears the marker, so post-level cutscene scenes keep it set.
            CaravanLevel caravan = LevelManager.S.level as CaravanLevel;
            if (caravan != null)
            {
                _beatPrevLevelFirstTime = false;
            }
        }
    }

    public void OnBeatLevel(AreaLevelData.BonusLevelData bonusLevelData)
    {
        // A bonus level sets its completion flag by name and may unlock a conversation, but never
        // moves nextLevel.
        if (bonusLevelData != null)
        {
            SetGameDataFlag(bonusLevelData.levelCompleteFlag);
            int unlockedCaravanConversation = bonusLevelData.levelData.unlockedCaravanConversation;
            if (unlockedCaravanConversation > 0)
            {
                Debug.Log("Unlocked caravan conversation " + DialogController.S.TryGetConversationTitle(unlockedCaravanConversation) + ", id " + unlockedCaravanConversation);
                unlockedCaravanConversations.Add(unlockedCaravanConversation);
            }
        }
        else
        {
            var areaLevelData = DataManager.Instance.areaLevelData;
            // Assume that beatng a level means the player has moved on to the next level.
            // This will also move on after beating a challenge level made to otherwise have the
            // player replay a level, unless it's the very first time ever beating that level
            var nextLevelID = areaLevelData.GetNextLevel(currentLevel);
            // Example: playing (0,0) with nextLevel (0,0) gives a following level of (0,1), which
            // is new, so nextLevel becomes (0,1). On a replay with nextLevel already at (0,1),
            // nothing moves.
            bool isNextLevelNew = nextLevelID > nextLevel;
            bool isGameComplete = (nextLevelID == AreaLevelID.None);
            if (isNextLevelNew || isGameComplete)
            {
                if (isGameComplete)
                {
                    Debug.Log("Beat game/last level!");
                }
                else
                {
                    nextLevel = nextLevelID;
                    Debug.Log("First time beating level " + currentLevel.ToString() + "! Unlocked next level " + nextLevel.ToString());
                }
                // The level's caravan conversation is granted only on a first beat or on
                // completing the game, not on replays.
                var levelData = GetCurrentLevelData();
                int unlockedCaravanConversation = levelData.unlockedCaravanConversation;
                if (unlockedCaravanConversation > 0)
                {
                    Debug.Log("Unlocked caravan conversation " + DialogController.S.TryGetConversationTitle(unlockedCaravanConversation) + ", id " + unlockedCaravanConversation);
                    unlockedCaravanConversations.Add(unlockedCaravanConversation);
                }
            }
            // Stays false after beating the last level, because only isNextLevelNew is stored.
            _beatPrevLevelFirstTime = isNextLevelNew;
        }

        levelSavePoint = 0;
        // Runs for bonus and normal levels alike.
        Singleton<MetricsManager>.Instance.OnLevelComplete();
    }

    public void OnRelicCollected(short relicID)
    {
        // Duplicate relic IDs are ignored.
        if (!collectedRelics.Contains(relicID))
        {
            collectedRelics.Add(relicID);
        }
    }

    public AreaLevelData.LevelData GetLevelData(AreaLevelID id)
    {
        // Indexes the area and level lists directly, so an ID outside them fails here instead of
        // returning null.
        return DataManager.Instance.areaLevelData.areaDatas[id.areaIndex].levelDatas[id.levelIndex];
    }

    public AreaLevelData.LevelData GetCurrentLevelData()
    {
        // While a bonus level is active, its data replaces the current level's data for every
        // caller.
        var bonusLevelData = GameManager.S.bonusLevelData;
        if (bonusLevelData != null)
        {
            return bonusLevelData.levelData;
        }

        return GetLevelData(currentLevel);
    }

    public AreaLevelData.AreaData GetCurrentAreaData()
    {
        return DataManager.Instance.areaLevelData.areaDatas[currentLevel.areaIndex];
    }

    public void UnlockRewardsForLevelData(LevelSaveData saveData, AreaLevelData.LevelData levelData)
    {
        // Creates the earned list on first use, so rewards can be recorded on a fresh level save.
        if (saveData.rewardsEarned == null)
        {
            saveData.rewardsEarned = new List<RewardMetric>();
        }

        foreach (var rewardData in levelData.rewards)
        {
            TryUnlockReward(saveData.rewardsEarned, rewardData);
        }
    }

    // Note: This captures the per-hero and global unlocks, as well as currency rewards
    public void TryUnlockReward(List<RewardMetric> rewardsEarned, RewardData rewardData)
    {
        // The reward's metric is the once-only key: a reward whose metric is already in the list
        // grants nothing. The metric is recorded before the grant, and reward types not listed in
        // the switch are recorded but give nothing.
        if (!rewardsEarned.Contains(rewardData.metric))
        {
            rewardsEarned.Add(rewardData.metric);

            var dataManager = DataManager.Instance;
            switch (rewardData.type)
            {
                case RewardType.UnlockWeaponBart:
                case RewardType.UnlockWeaponClu:
                case RewardType.UnlockWeaponKaiim:
                case RewardType.UnlockWeaponZula:
                    TryUnlockWeapon(rewardData.rewardID);
                    break;
                case RewardType.UnlockSkillTurret:
                case RewardType.UnlockSkillTrap:
                    InventoryManager.UnlockSkill(rewardData.rewardID);
                    break;
                case RewardType.UnlockShopItem:
                    UnlockShopItem(rewardData.rewardID);
                    break;

                case RewardType.BagOfChips:
                    int currentChipAmount = dataManager.GetResourceAmount(ResourceTypes.Chip);
                    // Read, add, then write back through DataManager; for example, 40 chips plus a
                    // bag of 25 stores 65.
                    dataManager.SetResourceAmount(ResourceTypes.Chip, currentChipAmount + rewardData.amount);
                    break;
                case RewardType.RuinhunterPoints:
                    int currentRPAmount = dataManager.GetResourceAmount(ResourceTypes.RP);
                    dataManager.SetResourceAmount(ResourceTypes.RP, currentRPAmount + rewardData.amount);
                    break;
                case RewardType.UnlockHeartIncrease:
                    // Hearts and wallet rewards change DataManager's current game data, not
                    // necessarily this instance.
                    dataManager.currentGameData.totalHearts++;
                    break;
                case RewardType.UnlockTDBaseHeartIncrease:
                    dataManager.currentGameData.tdBaseHearts++;
                    break;
                case RewardType.UpgradeWalletSize:
                    dataManager.currentGameData.walletSize += rewardData.amount;
                    break;
            }
        }
    }

    /// <summary>
    /// Only the first hero whose weapon list contains the ID is tried; if that unlock fails, no
    /// other hero is tried. The purchase-count check runs only on success.
    /// </summary>
    public bool TryUnlockWeapon(short weaponID)
    {
        bool unlocked = false;
        foreach (var heroSaveData in heroSaveDatas)
        {
            var heroData = HeroManager.S.GetHeroData(heroSaveData.heroType);
            if (heroData.unlockableWeapons.Contains(weaponID))
            {
                unlocked = InventoryManager.UnlockWeapon(heroSaveData, weaponID);
                break;
            }
        }
        if (unlocked)
        {
            Singleton<MetricsManager>.Instance.CheckPurchaseCount();
        }
        return unlocked;
    }

    public void UnlockShopItem(short itemID)
    {
        // Duplicate IDs are ignored.
        if (!unlockedShopItems.Contains(itemID))
        {
            unlockedShopItems.Add(itemID);
        }
    }

    public bool IsShopItemLocked(ShopItem shopItem)
    {
        // Locked only if the item was never unlocked directly and DataManager still reports its
        // unlock level as locked.
        return !unlockedShopItems.Contains(shopItem.id)
            && DataManager.Instance.IsAreaLevelLocked(shopItem.unlockLevel);
    }

    public bool IsShopItemPurchaseable(short itemID)
    {
        return unlockedShopItems.Contains(itemID) && !purchasedShopItems.Contains(itemID);
    }

    public bool IsShopItemAlreadyOwned(ShopItem shopItem, bool includeUpgrades = true)
    {
        // A skill with an upgrade available counts as not owned even after purchase, so it stays
        // offered; weapons ignore upgrades.
        bool isUpgradeAvailable = includeUpgrades && (shopItem is ShopSkill) && (shopItem as ShopSkill).IsUpgradeAvailable();
        // Add an extra check for purchaseable shop items, since all skills/weapons are basically automatically unlocked now
        if (!isUpgradeAvailable 
            && purchasedShopItems.Contains(shopItem.id))
        {
            return true;
        }
        if (shopItem is ShopSkill)
        {
            if (!isUpgradeAvailable && unlockedSkills.Contains(shopItem.GetItemData().id))
            {
                return true;
            }
        }
        else if (shopItem is ShopWeapon)
        {
            if (unlockedWeapons.Contains(shopItem.GetItemData().id))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Hits are cached, but a missing hero is not, so every call for it searches the list again and
    /// returns null.
    /// </summary>
    public HeroSaveData TryGetHeroSaveData(HeroTypes heroType)
    {
        // If we haven't cached the result, search and cache the result
        if (!_heroSaveDataMap.ContainsKey(heroType))
        {
            HeroSaveData heroSave = heroSaveDatas.Find(h => h.heroType == heroType);
            if (heroSave != null)
            {
                _heroSaveDataMap.Add(heroType, heroSave);
                return heroSave;
            }

            return null;
        }
        // else, the cached result is the right return
        else
        {
            return _heroSaveDataMap[heroType];
        }
    }

    public ResourceSaveData GetResourceSaveData(ResourceTypes resourceType)
    {
        // Returns null when this save has no entry for the resource type.
        return resourceDatas.Find(rd => rd.resourceType == resourceType);
    }

    public LevelSaveData GetLevelSaveData(AreaLevelID levelID)
    {
        // Get-or-create: a missing level gets a new save entry, appended to this save with the ID
        // set.
        var saveData = levelSaveDatas.Find(lsd => lsd.levelID == levelID);
        if (saveData == null)
        {
            saveData = new LevelSaveData();
            saveData.levelID = levelID;
            levelSaveDatas.Add(saveData);
        }
        return saveData;
    }

    public void SetGameDataFlag(string flagName)
    {
        var type = typeof(GameDataFlag);
        // Names that are not GameDataFlag members are ignored; Enum.IsDefined matches names
        // case-sensitively.
        if (Enum.IsDefined(type, flagName))
        {
            var flag = (GameDataFlag)Enum.Parse(type, flagName);
            SetGameDataFlag(flag);
        }
    }

    public void SetGameDataFlag(GameDataFlag flag)
    {
        // Setting a flag that is already set adds nothing and logs nothing.
        if (!flags.Contains(flag))
        {
            flags.Add(flag);
            GUIDebugMenuManager.LogColor("green", "Set flag: " + flag);
        }
    }

    public bool GetGameDataFlag(GameDataFlag flag)
    {
        return flags.Contains(flag);
    }

    public void SetDifficulty(DifficultyMode newDifficulty)
    {
        // The chosen difficulty always applies; switching to a higher value later leaves
        // trophyDifficulty at the earlier, lower one.
        gameDifficulty = newDifficulty;

        // If the new game difficulty is better, use it as the new trophy difficulty
        if (newDifficulty < trophyDifficulty)
        {
            trophyDifficulty = newDifficulty;
        }
    }
}
