using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A level scene as its scene file would hold it: a room, the LevelManager with its Level and two
/// save points, and an end-level trigger. Booted from the title scene, whose HeroManager carries
/// the hero prefabs.
/// </summary>
public static class LevelScene {
    public const string Name = "Bonus_ShovelKnight";

    public static void Boot() {
        Program.RegisterScenes();   // the program's build list: splash, title, the levels
        TitleScene.SetUp();
        SceneManager.RegisterScene(Name, Scene());
    }

    /// <summary>The level scene's set-up: SetUp's objects, the level's DamageManager, then addObjects.</summary>
    public static Action Scene(Action addObjects = null) {
        return () => { SetUp(); DamageManagerObject(); if (addObjects != null) addObjects(); };
    }

    public static void SetUp() {
        LevelManagerObject<Level>("Level", level => {
            GameObject room = new GameObject("Room");
            room.SetActive(false);
            Room r = room.AddComponent<Room>();
            r.BGCube = new GameObject("BGCube").transform;
            r.BGCube.SetParent(room.transform);
            r.BGCube.position = new Vector3(-5, -5, 0);
            r.BGCube.localScale = new Vector3(30, 20, 1);
            r.leftBottom = new GameObject("LeftBottom").transform;
            r.rightTop = new GameObject("RightTop").transform;
            room.SetActive(true);
            GameObject points = new GameObject("SavePoints");
            points.transform.SetParent(level.transform);
            for (int i = 0; i < 2; i++) {
                GameObject p = new GameObject("SavePoint" + i);
                p.transform.SetParent(points.transform);
                p.transform.position = new Vector3(10 * i, 1, 0);
            }
            GameObject end = new GameObject("EndLevelTrigger");
            end.transform.SetParent(level.transform);
            end.AddComponent<BoxCollider2D>().isTrigger = true;
            EndLevelTrigger trigger = end.AddComponent<EndLevelTrigger>();
            trigger.acceptedLayers = 1 << Layers.Player;
        });
    }

    /// <summary>
    /// A level scene's RoomManager and LevelManager (for Clu) with its level of type T on a child
    /// named name; fill adds to the scene before the LevelManager wakes.
    /// </summary>
    public static T LevelManagerObject<T>(string name, Action<T> fill) where T : Level {
        new GameObject("RoomManager").AddComponent<RoomManager>();
        GameObject lm = new GameObject("LevelManager");
        lm.SetActive(false);
        LevelManager levelManager = lm.AddComponent<LevelManager>();
        levelManager.selectedHero = new[] { HeroTypes.CLU };
        levelManager.initialSpawnPointOverrides = new Transform[0];
        levelManager.temporarySkills = new List<short>();
        GameObject levelGO = new GameObject(name);
        levelGO.transform.SetParent(lm.transform);
        T level = levelGO.AddComponent<T>();
        level.savePoints = new List<Transform>();
        level.areaOneTimeObject = new GameObject[0];
        level.charactersWalkIn = false;
        fill(level);
        lm.SetActive(true);
        return level;
    }

    /// <summary>A level's DamageManager: the four status effects and the enemies' health bar prefab; fill adds to it before it wakes.</summary>
    public static DamageManager DamageManagerObject(Action<DamageManager> fill = null) {
        GameObject go = new GameObject("DamageManager");
        go.SetActive(false);
        DamageManager damage = AddDamageManager(go);
        if (fill != null) fill(damage);
        go.SetActive(true);
        return damage;
    }

    /// <summary>The DamageManager on go: the four status effects and the enemies' health bar prefab.</summary>
    public static DamageManager AddDamageManager(GameObject go) {
        DamageManager damage = go.AddComponent<DamageManager>();
        damage.fireEffectParams = new FireStatusEffect { element = DamageElements.FIRE, triggerTag = "Fire" };
        damage.iceEffectParams = new BaseStatusEffect { element = DamageElements.ICE, triggerTag = "Ice" };
        damage.slowEffectParams = new SlowStatusEffect { element = DamageElements.SLOW, triggerTag = "Slow" };
        damage.poisonEffectParams = new BaseStatusEffect { element = DamageElements.POISON, triggerTag = "Poison" };
        damage.equipmentColorTintMappings = new List<EquipmentColor.TintMapping>();
        GameObject bar = new GameObject("HealthBar", typeof(SpriteRenderer));
        bar.transform.SetParent(MenuManager.S.loadingScreenPrefab.transform.parent, false);   // a prefab
        ProgressBar progress = bar.AddComponent<ProgressBar>();
        progress.barSprite = bar.GetComponent<SpriteRenderer>();
        progress.fillSprite = new GameObject("Fill", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        progress.fillTransform = progress.fillSprite.transform;
        progress.fillTransform.SetParent(bar.transform, false);
        damage.enemyHealthBarPrefab = bar;
        return damage;
    }

    /// <summary>A new game in the first slot, as the save menu starts it, going into the level as its quest giver sends it.</summary>
    public static void StartLevel(int savePoint = 0) {
        DataManager.Instance.ResetToInitialData(0);
        DataManager.Instance.currentGameData.levelSavePoint = savePoint;
        GameManager.S.LoadBonusLevel(DataManager.Instance.areaLevelData.GetBonusLevelData(Name));
    }

    /// <summary>The title screen, then the level (with addObjects' objects) loaded and started; newGame sets up the new game first.</summary>
    public static void Play(Action addObjects = null, Action<GameData> newGame = null) {
        Boot();
        SceneManager.RegisterScene(Name, Scene(addObjects));
        Engine.RunFrames(2);
        StartLevel();
        if (newGame != null) newGame(DataManager.Instance.currentGameData);
        Engine.RunFrames(120);
    }
}

/// <summary>Player one's pad: a button tapped or pressed, or the stick pushed, for a frame.</summary>
public static class Pad {
    public static Rewired.Player P1 { get { return Rewired.ReInput.players.GetPlayer(0); } }
    public static void Press(InputActionID button) { Set(button, 1f); Engine.RunFrames(30); }
    public static void Push(InputActionID axis, float value) { Set(axis, value); Engine.RunFrames(1); }
    public static void Down() { Push(InputActionID.MoveVertical, -1f); }

    /// <summary>Holds a button for one frame, then lets it go for one frame.</summary>
    public static void Tap(InputActionID button) {
        P1.SetButton((int)button, true);
        Engine.RunFrames(1);
        P1.SetButton((int)button, false);
        Engine.RunFrames(1);
    }

    static void Set(InputActionID action, float value) {
        P1.SetAxis((int)action, value);
        Engine.RunFrames(1);
        P1.SetAxis((int)action, 0f);
    }
}

/// <summary>Level flow from the title scene through a level scene, its checkpoints and its end screens.</summary>
public class LevelFlowTests : GameTest {
    static Collider2D HeroCollider() { return HeroManager.S.heroes[0].GetComponent<Collider2D>(); }

    [Fact]
    public void LevelLoadsBehindLoadingScreenRestartsFromCheckpointAndWinsWithRewards() {
        LevelScene.Boot();
        Engine.RunFrames(2);
        LevelScene.StartLevel();
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LoadingScreenUI>());
        Assert.Equal(GameStatuses.MENU, GameManager.S.currentGameStatus);
        Engine.RunFrames(120);
        Assert.Equal(LevelScene.Name, SceneManager.GetActiveScene().name);
        Assert.Null(UnityEngine.Object.FindObjectOfType<LoadingScreenUI>());
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Assert.Equal(new Vector3(0, 1, 0), HeroManager.S.heroes[0].transform.position);
        Assert.Same(GameObject.Find("Room").GetComponent<Room>(), RoomManager.S.currentRoom);

        GameObject.Find("SavePoint1").SendMessage("OnTriggerEnter2D", HeroCollider());
        Assert.Equal(1, DataManager.Instance.currentGameData.levelSavePoint);
        GameManager.S.RestartFromCheckpoint();
        Engine.RunFrames(120);
        Assert.Equal(new Vector3(10, 1, 0), HeroManager.S.heroes[0].transform.position);
        Assert.Same(GameObject.Find("Room").GetComponent<Room>(), RoomManager.S.currentRoom);

        int chips = DataManager.Instance.GetResourceAmount(ResourceTypes.Chip);
        int rp = DataManager.Instance.GetResourceAmount(ResourceTypes.RP);
        GameObject.Find("EndLevelTrigger").SendMessage("OnTriggerEnter2D", HeroCollider());
        Engine.RunFrames(180);              // the curtain closes over two seconds
        WinScreen win = MenuManager.S.currentMenuGO.GetComponent<WinScreen>();
        Assert.Equal("+100 chips", win.rewardPanels[0].description.text);
        Assert.Equal(win.newColorTitle, win.rewardPanels[0].title.color);   // a new reward, shown
        Assert.Equal(1f, win.rewardPanels[0].title.color.a);
        Assert.False(win.rewardPanels[2].gameObject.activeSelf);   // the level has two rewards
        Assert.Equal(chips + 100, DataManager.Instance.GetResourceAmount(ResourceTypes.Chip));
        Assert.Equal(rp + 30, DataManager.Instance.GetResourceAmount(ResourceTypes.RP));   // its second reward too
        Pad.Press(InputActionID.UISubmit);      // a bonus level goes on to the caravan
        Engine.RunFrames(60);
        Assert.Equal("Caravan", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData(1, 10f)]
    [InlineData(5, 0f)]                             // a save point the level does not have: the first
    [InlineData(-1, 0f)]
    public void HeroesSpawnAtTheSavedSavePoint(int savePoint, float x) {
        LevelScene.Boot();
        Engine.RunFrames(2);
        LevelScene.StartLevel(savePoint);
        Engine.RunFrames(120);
        Assert.Equal(new Vector3(x, 1, 0), HeroManager.S.heroes[0].transform.position);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
    }

    [Theory]
    [InlineData(false, false, EndGameType.Win)]
    [InlineData(true, false, EndGameType.None)]     // an NPC hero does not end the level
    [InlineData(false, true, EndGameType.None)]     // nor does anything outside the accepted layers
    public void EndLevelTriggerIsTouchedOnlyByAPlayerHeroOnItsLayers(bool npc, bool otherLayer, EndGameType result) {
        LevelScene.Play();
        Hero hero = HeroManager.S.heroes[0];
        hero.SetIsNPC(npc);
        if (otherLayer) hero.gameObject.layer = Layers.Enemy;
        GameObject.Find("EndLevelTrigger").SendMessage("OnTriggerEnter2D", HeroCollider());
        Assert.Equal(result, GameManager.S.endGameType);
    }

    [Theory]
    [InlineData(false, false, 1)]
    [InlineData(true, false, 0)]                    // an NPC hero saves nothing
    [InlineData(false, true, 0)]                    // nor does a hero during a cutscene
    public void CheckpointIsSavedOnlyByAPlayerHeroOutsideCutscenes(bool npc, bool cutscene, int savePoint) {
        LevelScene.Play();
        HeroManager.S.heroes[0].SetIsNPC(npc);
        if (cutscene) GameManager.S.StartCutScene();
        GameObject.Find("SavePoint1").SendMessage("OnTriggerEnter2D", HeroCollider());
        Assert.Equal(savePoint, DataManager.Instance.currentGameData.levelSavePoint);
    }

    [Theory]
    [InlineData(0, LevelScene.Name)]        // Retry reloads the level
    [InlineData(1, "Caravan")]              // no saved slot to go back to: the caravan scene
    [InlineData(2, "TitleScreen")]
    public void LossScreenChoiceLeadsToItsScene(int downs, string scene) {
        LevelScene.Play();
        GameObject oldLevel = GameObject.Find("LevelManager");
        GameManager.S.EndGame("Base destroyed");
        Engine.RunFrames(180);              // the curtain closes over two seconds
        LossScreen loss = MenuManager.S.currentMenuGO.GetComponent<LossScreen>();
        for (int i = 0; i < downs; i++) Pad.Down();
        Text[] shown = Array.ConvertAll(Array.FindAll(loss.buttonChoices, b => b.buttonText.gameObject.activeSelf), b => b.buttonText);
        Assert.All(shown, t => Assert.Equal(1f, t.color.a));                // every choice shows,
        Assert.Single(shown, t => t.color == loss.selectedColor);           // the chosen one highlighted
        Pad.Press(InputActionID.UISubmit);
        Engine.RunFrames(120);
        Assert.True(oldLevel == null);
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        Assert.Equal(EndGameType.None, GameManager.S.endGameType);
        Assert.Equal(scene == "TitleScreen", TitleScreen.isTitleScreenActive);
    }

    // DifficultyMode's order as the loss screen's "retry easier" uses it: on every third attempt
    // one mode less is offered, and nothing is offered below Easy.
    [Theory]
    [InlineData(DifficultyMode.Insane, DifficultyMode.Hard)]
    [InlineData(DifficultyMode.Easy, DifficultyMode.Easy)]
    public void EveryThirdLossOffersRetryOnTheNextEasierDifficulty(DifficultyMode mode, DifficultyMode after) {
        LevelScene.Play(null, game => game.SetDifficulty(mode));
        for (int attempt = 1; attempt <= 3; attempt++) {
            GameManager.S.EndGame("Base destroyed");
            Engine.RunFrames(180);
            Text easier = MenuManager.S.currentMenuGO.GetComponent<LossScreen>().buttonChoices[1].buttonText;
            bool offered = attempt == 3 && mode != after;
            Assert.Equal(offered, easier.gameObject.activeSelf);
            if (offered) {
                Assert.Contains(DataManager.Instance.GetDifficultyDisplayName(after), easier.text);
                Pad.Down();   // Retry easier sits under Retry
            }
            Pad.Press(InputActionID.UISubmit);
            Engine.RunFrames(120);
        }
        Assert.Equal(after, DataManager.Instance.currentGameData.gameDifficulty);
        Assert.Equal(LevelScene.Name, SceneManager.GetActiveScene().name);
    }
}
