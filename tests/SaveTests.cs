using System;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The program started as the host starts it: its title scene, whose managers saving, metrics and DLC rest on.</summary>
static class Title {
    /// <summary>Starts the program; fill sets up the scene's objects once they are woken, before they start. Returns once the player data is loaded.</summary>
    public static DataManager Boot(Action fill = null) {
        UnityAction<Scene, LoadSceneMode> loaded = (scene, mode) => { if (fill != null) fill(); };
        SceneManager.sceneLoaded += loaded;
        Program.Start();
        SceneManager.sceneLoaded -= loaded;
        Engine.RunFrames(2);
        return DataManager.Instance;
    }

    /// <summary>Player one holds the button (or axis) for a frame and lets go.</summary>
    public static void Press(InputActionID action, float value = 1f) {
        Pad.Push(action, value);
        Engine.RunFrames(1);
    }

    /// <summary>Past the logos, Start, then the Story option: the save slots menu.</summary>
    public static void OpenStory() {
        Engine.RunFrames(400);
        Press(InputActionID.UISubmit);
        Engine.RunFrames(40);
        Press(InputActionID.UISubmit);
        Engine.RunFrames(30);
        Assert.True(MenuManager.S.GetMenuGO(MenuType.SaveLoadMenu).activeSelf);
    }
}

/// <summary>Save slots, through DataManager and the title's save slots menu; a restart is a new start of the program over the same save folder.</summary>
public class SaveTests : GameTest {
    [Fact]
    public void ANewGameSavedToASlotIsReadBackFromDiskByAFreshDataManager() {
        DataManager data = Title.Boot();
        data.ResetToInitialData(1);                  // as the new-game flow does once a difficulty is chosen
        GameData game = data.currentGameData;
        game.gameDifficulty = DifficultyMode.Hard;
        data.SetResourceAmount(ResourceTypes.Chip, 7);
        game.nextLevel = new AreaLevelID(1, 0);
        LevelSaveData level = game.GetLevelSaveData(new AreaLevelID(0, 1));
        level.areaObjectLog = new[] { false, true };
        level.rewardsEarned = new List<RewardMetric> { RewardMetric.BaseHealth };
        level.levelMetrics = new LevelMetrics { retryCount = 2, collectedAllRelics = true };
        game.SetGameDataFlag(GameDataFlag.WeaponSwitchTutorial);
        game.OnRelicCollected(4);
        Engine.RunFrames(60);
        data.Save(1, game);
        string saved = Xml(data.savedGames[1]);

        Engine.Reset();                              // the program ends; the save folder stays
        DataManager fresh = Title.Boot();
        Assert.True(fresh.savedGames[0].isEmpty);    // the slot before it is an empty placeholder
        Assert.Equal(saved, Xml(fresh.savedGames[1]));
        Title.OpenStory();
        Title.Press(InputActionID.MoveVertical, -1f);               // the second slot: load it
        Title.Press(InputActionID.UISubmit);
        Title.Press(InputActionID.UISubmit);
        Assert.Equal(saved, Xml(fresh.currentGameData));
        Assert.Equal(1f, fresh.currentGameData.gameTime, 2);
        Engine.RunFrames(3);
        Assert.Equal(fresh.areaLevelData.caravanSceneName, SceneManager.GetActiveScene().name);   // past the first level: the caravan
    }

    static string Xml(GameData game) {
        System.IO.StringWriter text = new System.IO.StringWriter();
        new System.Xml.Serialization.XmlSerializer(typeof(GameData)).Serialize(text, game);
        return text.ToString();
    }

    /// <summary>Saves the initial game with the difficulty to the slot, as the new-game flow does.</summary>
    static void NewGame(DataManager data, int slot, DifficultyMode difficulty) {
        data.ResetToInitialData(slot);
        data.currentGameData.gameDifficulty = difficulty;
        data.Save(slot, data.currentGameData);
    }

    [Fact]
    public void EraseAndCopyActOnTheirOwnSlotsAndTheCopyIsIndependent() {
        DataManager data = Title.Boot();
        NewGame(data, 0, DifficultyMode.Normal);
        NewGame(data, 1, DifficultyMode.Insane);
        data.CopySlotTo(1, 2);
        data.EraseSlot(0);
        data.savedGames[2].resourceDatas[0].amount = 99;   // the copy shares nothing with its source

        Engine.Reset();
        data = Title.Boot();
        Assert.True(data.savedGames[0].isEmpty);
        Assert.False(data.TryLoadLevelFromSlot(0));        // an erased slot does not load
        Assert.Null(data.currentGameData);
        Assert.Equal(new[] { 1, 2 }, new[] { data.savedGames[1].fileNumber, data.savedGames[2].fileNumber });
        Assert.Equal(DifficultyMode.Insane, data.savedGames[2].gameDifficulty);
        Assert.False(data.savedGames[2].isEmpty);
        Assert.Equal(0, data.savedGames[1].resourceDatas[0].amount);
    }

    [Fact]
    public void PreferencesSurviveARestart() {
        DataManager data = Title.Boot();
        data.SetAutoSaveEnabled(false);
        data.SetRumbleEnabled(false);
        data.SetCameraMode(CameraMode.MiddlePoint);
        DialogController.S.SetLanguage("jp");

        Engine.Reset();
        data = Title.Boot();
        Assert.False(data.autoSaveOnLevelComplete);
        Assert.False(InputManager.S.isRumbleEnabled);
        Assert.Equal(CameraMode.MiddlePoint, CameraManager.S.currentCameraMode);
        Assert.Equal("jp", DialogueManager.DisplaySettings.localizationSettings.language);
    }

    [Fact]
    public void AutoSaveWritesTheLoadedSlotButNeverEndlessModeData() {
        DataManager data = Title.Boot();
        NewGame(data, 0, DifficultyMode.Normal);
        data.SetResourceAmount(ResourceTypes.Chip, 5);
        Assert.Equal(0, data.savedGames[0].resourceDatas[0].amount);   // the slot holds a copy until the next save
        data.SaveCurrentGame();
        Assert.Equal(5, data.savedGames[0].resourceDatas[0].amount);

        data.LoadEndlessModeData();                                     // endless mode's data has no slot
        data.SetResourceAmount(ResourceTypes.Chip, 50);
        data.SaveCurrentGame();
        Assert.Equal(5, data.savedGames[0].resourceDatas[0].amount);
        Assert.Single(data.savedGames);
    }

    [Fact]
    public void RetryingFromACheckpointGivesBackItsEquipmentAndSavesWhatIsEquippedNext() {
        DataManager data = Title.Boot();
        NewGame(data, 0, DifficultyMode.Normal);
        short start = InventoryManager.GetEquippedWeaponID(HeroTypes.BART);
        data.SetTmpData();                                          // a checkpoint
        InventoryManager.SetEquippedWeapon(HeroTypes.BART, 40);
        data.ResetToTmpData();                                      // retry from it
        Assert.Equal(start, InventoryManager.GetEquippedWeaponID(HeroTypes.BART));
        InventoryManager.SetEquippedWeapon(HeroTypes.BART, 41);
        data.SaveCurrentGame();
        Assert.Equal(41, data.savedGames[0].heroSaveDatas.Find(h => h.heroType == HeroTypes.BART).equippedWeapon);
    }

    /// <summary>A retry from a checkpoint puts a skill back at the level it had there, taking back an upgrade bought since, as it gives back the chips.</summary>
    [Fact]
    public void RetryingFromACheckpointTakesBackAShopUpgradeBoughtAfterIt() {
        TriggeredShop shop = ShopWorld.Play(100);
        void BuyTurretUpgrade() {                                   // the Workshop's first item
            ShopWorld.Enter(shop);
            Pad.Tap(InputActionID.UISubmit);                        // its description
            Pad.Tap(InputActionID.UISubmit);                        // asks to confirm
            Pad.Tap(InputActionID.UISubmit);                        // buys
            Pad.Tap(InputActionID.UICancel);                        // leaves the shop
            Engine.RunFrames(60);
        }
        BuyTurretUpgrade();                                         // level 2, for 20 chips
        GameObject.Find("SavePoint1").SendMessage("OnTriggerEnter2D", ShopWorld.Clu.GetComponent<Collider2D>());
        BuyTurretUpgrade();                                         // level 3, for 25 chips
        Assert.Equal(3, DataManager.Instance.currentGameData.upgradedItems.Find(i => i.skillID == 1).level);
        GameManager.S.EndGame("Base destroyed");
        Engine.RunFrames(180);
        Pad.Press(InputActionID.UISubmit);                          // the loss screen's Retry
        Engine.RunFrames(120);
        Assert.Equal(80, DataManager.Instance.GetResourceAmount(ResourceTypes.Chip));
        Assert.Equal(2, DataManager.Instance.currentGameData.upgradedItems.Find(i => i.skillID == 1).level);
    }

    [Fact]
    public void PlayTimeCountsFromTheLoadSoRepeatedSavesDoNotAddItTwice() {
        DataManager data = Title.Boot();
        NewGame(data, 0, DifficultyMode.Normal);
        Engine.RunFrames(60);
        data.SaveCurrentGame();
        Engine.RunFrames(60);
        data.SaveCurrentGame();
        Assert.Equal(2f, data.savedGames[0].gameTime, 2);
        Assert.Equal("25:01", DataManager.GetFormattedTimeString(90061f));   // hours do not wrap at a day
    }

    [Fact]
    public void AnUnreadableSaveFileStartsNewPlayerData() {
        System.IO.File.WriteAllText(System.IO.Path.Combine(dataPath, SaveLoad.kPlayerDataFileName), "not a save");
        DataManager data = Title.Boot();
        Assert.Empty(data.savedGames);
        Assert.True(data.playerData.prefAutoSave);
    }

    [Fact]
    public void TheStoryMenuStartsANewGameInAnEmptySlotThroughTheCoOpAndDifficultyPopups() {
        DataManager data = Title.Boot();
        int sent = Analytics.StandInSentEvents.Count;
        Title.OpenStory();
        Title.Press(InputActionID.UISubmit);                          // the first slot, empty: "start a new game?"
        Title.Press(InputActionID.UISubmit);                          // yes: the co-op popup (one player)
        Assert.True(MenuManager.S.GetMenuGO(MenuType.CoOpPopup).activeSelf);
        Title.Press(InputActionID.UISubmit);                          // continue: the difficulty popup
        Title.Press(InputActionID.MoveVertical, -1f);                 // down to Hard
        Title.Press(InputActionID.UISubmit);

        Assert.False(data.savedGames[0].isEmpty);
        Assert.Equal(DifficultyMode.Hard, data.savedGames[0].gameDifficulty);
        KeyValuePair<string, Dictionary<string, object>> start = Analytics.StandInSentEvents[sent];   // metrics: the session starts
        Assert.Equal("session.start", start.Key);
        Assert.Equal("Hard", start.Value["difficulty"]);
        Engine.RunFrames(3);
        string intro = data.areaLevelData.areaDatas[0].levelDatas[0].preLevelCutscenes[0].sceneName;
        Assert.Equal(intro, SceneManager.GetActiveScene().name);   // the game begins with the first level's intro
    }

    /// <summary>The first level's scenes (its intro, then the level) as LevelScene builds them, with a conversation its hero walks into.</summary>
    static void RegisterFirstLevel(DataManager data) {
        AreaLevelData.LevelData first = data.areaLevelData.areaDatas[0].levelDatas[0];
        Action level = LevelScene.Scene(() => {
            Transform anchor = new GameObject("DialogueAnchor").transform;
            anchor.gameObject.AddComponent<LevelDialogueManager>();
            GameObject go = new GameObject("ConversationTriggers");
            go.transform.SetParent(anchor);
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            ConversationTriggerPlus trigger = go.AddComponent<ConversationTriggerPlus>();
            trigger.conversationID = 20;
            trigger.trigger = DialogueTriggerEvent.OnTriggerEnter;
        });
        SceneManager.RegisterScene(first.preLevelCutscenes[0].sceneName, level);
        SceneManager.RegisterScene(first.levelName, level);
    }

    /// <summary>The game is in play: no menu is open, Start opens the pause menu, and a conversation advances on confirm.</summary>
    static void AssertInPlay() {
        Engine.RunFrames(120);
        Assert.False(MenuManager.S.isMenuOpen);
        Pad.Press(InputActionID.Start);
        Assert.NotNull(MenuManager.S.currentMenuGO.GetComponent<SettingsUI>());
        Pad.Press(InputActionID.UICancel);
        Assert.False(MenuManager.S.isMenuOpen);
        GameObject.Find("ConversationTriggers").SendMessage("OnTriggerEnter2D", HeroManager.S.heroes[0].GetComponent<Collider2D>());
        Engine.RunFrames(60);
        Text line = DialogController.S.dialogUI.dialogue.npcSubtitle.line;
        Assert.Equal("Long ago, the ruins slept.", line.text);
        DialogueScene.Confirm();
        Assert.Equal("Their guardians waited for someone to return.", line.text);
    }

    [Fact]
    public void AfterTheSaveMenuStartsANewGameOrLoadsASlotNoMenuStaysOpen() {
        DataManager data = Title.Boot();
        RegisterFirstLevel(data);
        Title.OpenStory();
        for (int i = 0; i < 4; i++) Title.Press(InputActionID.UISubmit);   // the empty slot, yes, one player, Normal
        AssertInPlay();

        Engine.Reset();                                                     // a new start of the program: load the slot
        data = Title.Boot();
        RegisterFirstLevel(data);
        Title.OpenStory();
        Title.Press(InputActionID.UISubmit);
        Title.Press(InputActionID.UISubmit);
        Assert.Equal(data.areaLevelData.areaDatas[0].levelDatas[0].levelName, SceneManager.GetActiveScene().name);
        AssertInPlay();
    }

    [Fact]
    public void AfterReturningToTheTitleTheNextGameStillHasItsPool() {
        LevelScene.Play();
        GameManager.S.EndGame("Base destroyed");
        Engine.RunFrames(180);
        Pad.Down();
        Pad.Down();
        Pad.Press(InputActionID.UISubmit);                                   // the loss screen's Title Screen
        Engine.RunFrames(120);
        Assert.True(TitleScreen.isTitleScreenActive);
        LevelScene.StartLevel();
        Engine.RunFrames(120);
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(new Vector2(20, 1), 12);
        GameObject sword = new GameObject("Sword", typeof(BoxCollider2D));
        sword.layer = Layers.PlayerWeapon;
        sword.AddComponent<DestructibleWeapon>().attackDamage = 8;
        Engine.RunFrames(10);
        sword.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);
        Assert.True(GameObject.Find("BattleText").activeSelf);                // the damage, shown by a pooled text
    }

    [Fact]
    public void InTheMenuACopyFillsTheFirstEmptySlot() {
        DataManager data = Title.Boot();
        NewGame(data, 0, DifficultyMode.Normal);
        NewGame(data, 1, DifficultyMode.Insane);
        Engine.Reset();
        data = Title.Boot();
        Title.OpenStory();
        Title.Press(InputActionID.Move);                               // the options: Erase, Copy, Difficulty
        Title.Press(InputActionID.UISubmit);                           // the slot to erase: the first
        Title.Press(InputActionID.UISubmit);
        Title.Press(InputActionID.UISubmit);                           // confirmed
        Assert.True(data.savedGames[0].isEmpty);
        Assert.False(data.savedGames[1].isEmpty);
        Title.Press(InputActionID.MoveVertical, -1f);
        Title.Press(InputActionID.Move);                               // Copy, level with the second slot
        Title.Press(InputActionID.UISubmit);                           // the slot to copy: the second
        Title.Press(InputActionID.UISubmit);
        Title.Press(InputActionID.UISubmit);                           // confirmed

        Assert.False(data.savedGames[0].isEmpty);
        Assert.Equal(DifficultyMode.Insane, data.savedGames[0].gameDifficulty);
        Assert.Equal(2, data.savedGames.Count);
        GameDataSlotUI first = MenuManager.S.GetMenuGO(MenuType.SaveLoadMenu).GetComponent<MenuLoadGame>().saveSlots[0];
        Assert.Equal("Insane", first.difficultyLabel.text);            // the slot shows the copy
    }
}
