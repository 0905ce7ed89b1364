using System;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A tower-defence level, by default on the DialogueScene boot (the title scene's managers, the Clu
/// prefab): the prefabs it uses and its objects. Its waves are burst 1 of WaveSpawnerData each (two
/// enemies a second apart, so a wave lasts 3 s) from one spawn point.
/// </summary>
static class TdLevel {
    public const float SpawnX = 10f;
    public static Transform prefabs;

    public static T Boot<T>(TDModes mode, int waves, Action<T> setUp = null) where T : EnemyLevel {
        T level = null;
        DialogueScene.Boot("TdLevel", () => {
            Prefabs();
            level = Level(mode, waves, setUp);
        });
        return level;
    }

    /// <summary>LevelScene's level, with the TD level's objects, loaded from the title as a level is: the party (Clu) spawns.</summary>
    public static T Play<T>(TDModes mode, int waves, Action<T> setUp) where T : EnemyLevel {
        LevelScene.Boot();
        Prefabs();
        T level = null;
        SceneManager.RegisterScene(LevelScene.Name, () => {
            LevelScene.SetUp();
            level = Level(mode, waves, setUp);
        });
        Engine.RunFrames(2);
        LevelScene.StartLevel();
        Engine.RunFrames(120);
        return level;
    }

    /// <summary>The title scene's prefab holder, where the level's own prefabs go (the enemies, HUD, pools and chips are the title scene's).</summary>
    public static void Prefabs() {
        prefabs = MenuManager.S.loadingScreenPrefab.transform.parent;
    }

    /// <summary>
    /// The level's objects, woken together: its RoomManager (unless the scene has one) and room,
    /// DamageManager (with its vignette, edge arrow and health bar), SpawnManager with burst 1 and
    /// one spawn point at x = 10 facing left, and the EnemyLevel (2 s player phases) with its
    /// EnemyLevelManager; setUp adds to them before they wake.
    /// </summary>
    public static T Level<T>(TDModes mode, int waves, Action<T> setUp) where T : EnemyLevel {
        GameObject go = new GameObject("Level");
        go.SetActive(false);
        if (RoomManager.S == null) go.AddComponent<RoomManager>();
        DamageManager damage = LevelScene.AddDamageManager(go);
        damage.vignettePrefab = Prefab("Vignette");
        Part("Image", damage.vignettePrefab, typeof(Image));
        damage.offscreenIndicatorPrefab = HeroManager.S.offscreenIndicatorPrefab;   // the same prefab as the heroes' edge arrows
        GameObject room = Part("Room", go, typeof(BoxCollider2D));
        room.AddComponent<Room>().cameraBounds = room.GetComponent<BoxCollider2D>();
        room.GetComponent<BoxCollider2D>().size = new Vector2(40f, 20f);
        SpawnManager sm = go.AddComponent<SpawnManager>();
        sm.totalWaves = waves;
        sm.burstList = new List<BurstInfo> { new BurstInfo { burstID = 1 } };
        sm.overrideWaves = new List<SpawnManager.OverrideWave>();
        sm.baseWaveDifficulty = 0.5f;       // one burst a wave
        sm.waveDifficultyIncrement = 0f;
        GameObject sp = Part("SpawnPoint1", go);
        sp.transform.position = new Vector3(SpawnX, 0f, 0f);
        sp.transform.localScale = new Vector3(-1f, 1f, 1f);
        sp.AddComponent<SpawnPoint>();
        T level = go.AddComponent<T>();
        level.tdMode = mode;
        level.playerPhaseTime = 2f;
        go.AddComponent<EnemyLevelManager>().enemyLevel = level;
        if (setUp != null) setUp(level);
        go.SetActive(true);
        return level;
    }

    /// <summary>Puts a level's own enemies (a boss) in place of the first of burst 1's.</summary>
    public static void BurstEnemies(params GameObject[] enemies) {
        List<BurstData.EnemySpawnInfo> slots = WaveSpawnerData.GetReference().bursts.Find(b => b.id == 1).enemies;
        for (int i = 0; i < enemies.Length; i++) slots[i].enemyPrefab = enemies[i];
    }

    public static GameObject Prefab(string name, params Type[] types) {
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(prefabs, false);
        return go;
    }

    /// <summary>A question with a yes and a no, answering through the Lua variable response.</summary>
    public static DialogueDatabase YesNo(int id, string question) {
        DialogueDatabase db = ScriptableObject.CreateInstance<DialogueDatabase>();
        Conversation c = new Conversation { id = id, Title = "TD/" + id };
        c.dialogueEntries.Add(Entry(0, 0, "", null, 1));
        c.dialogueEntries.Add(Entry(1, 10, question, null, 2, 3));
        c.dialogueEntries.Add(Entry(2, 6, "Yes", "Variable[\"response\"] = true"));
        c.dialogueEntries.Add(Entry(3, 6, "No", "Variable[\"response\"] = false"));
        db.conversations.Add(c);
        return db;
    }

    /// <summary>Answers the open yes/no question: past the question, the answer, past the answer.</summary>
    public static void Answer(bool yes) {
        DialogueScene.Confirm();
        Engine.RunFrames(30);
        if (!yes) Pad.Down();
        DialogueScene.Confirm();
        Engine.RunFrames(30);
        DialogueScene.Confirm();
    }

    static DialogueEntry Entry(int id, int actor, string text, string script, params int[] links) {
        DialogueEntry e = new DialogueEntry { id = id, ActorID = actor, ConversantID = actor == 6 ? 10 : 6, DialogueText = text, Sequence = "", userScript = script };
        foreach (int link in links) e.outgoingLinks.Add(new Link { destinationDialogueID = link });
        return e;
    }

    public static GameObject Part(string name, GameObject parent, params Type[] types) {
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>The program's spear soldier, which the ground bursts name.</summary>
    public static GameObject Soldier() { return Resources.Load<GameObject>("Prefabs/Enemies/SpearSoldier"); }

    /// <summary>A tower base at x, woken as the scene wakes it.</summary>
    public static TowerDefenseBase Base(float x) {
        GameObject go = new GameObject("Base", typeof(BoxCollider2D));
        go.SetActive(false);
        go.transform.position = new Vector3(x, 0f, 0f);
        TowerDefenseBase tdBase = go.AddComponent<TowerDefenseBase>();
        tdBase.health = go.AddComponent<Health>();
        tdBase.explodeCollider = Part("Explode", go, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
        tdBase.explosionEffect = Prefab("BaseExplosion");
        go.SetActive(true);
        return tdBase;
    }

    /// <summary>Player 1's Clu, spawned from HeroManager's prefab.</summary>
    public static Hero Hero(float x) {
        GameObject prefab = HeroManager.S.heroPrefabs[0].heroPrefab;
        Hero hero = UnityEngine.Object.Instantiate(prefab, new Vector3(x, 0f, 0f), Quaternion.identity).GetComponent<Hero>();
        hero.SetPlayerIndex(0);
        return hero;
    }

    /// <summary>The TD enemies alive now.</summary>
    public static List<Enemy> Enemies() {
        return EnemyLevelManager.S.tdEnemies.FindAll(e => e != null && !e.isDead);
    }

    public static void KillAll() {
        foreach (Enemy e in Enemies()) e.destructible.KillEnemy();
    }
}

/// <summary>Tower defence from its trigger to the win; the rules its runs rest on.</summary>
public class TowerDefenseTests : GameTest {
    [Fact]
    public void TriggerStartsTimedWavesAtTheirSpawnPointBaseHitsCostHealthSkipAndWin() {
        EnemyLevel level = TdLevel.Boot<EnemyLevel>(TDModes.TIMED, 2);
        TowerDefenseBase tdBase = TdLevel.Base(-10f);
        TDTrigger trigger = new GameObject("TDTrigger", typeof(BoxCollider2D)).AddComponent<TDTrigger>();
        Hero hero = TdLevel.Hero(0f);
        Engine.RunFrames(2);

        trigger.SendMessage("OnTriggerEnter2D", hero.GetComponent<Collider2D>());
        Assert.True(level.IsInPlayerPhase());
        Assert.False(trigger.gameObject.activeSelf);
        Assert.Equal(2, level.currTowerHP);
        Engine.RunFrames(60);
        Assert.Equal("Wave 1/2 in 1", MenuManager.S.enemyLevelUI.waveLabel.text);
        Engine.RunFrames(65);                   // the 2 s player phase runs out: wave 0's first enemy
        Assert.False(level.IsInPlayerPhase());
        Assert.Equal(0, level.waveIndex);
        List<Enemy> enemies = TdLevel.Enemies();
        Assert.Single(enemies);
        Assert.Equal(TdLevel.SpawnX, enemies[0].transform.position.x);
        Assert.Equal(Directions.LEFT, enemies[0].direction);

        tdBase.SendMessage("OnTriggerEnter2D", enemies[0].GetComponent<Collider2D>());   // it reaches the base
        Assert.Equal(1, level.currTowerHP);
        Assert.True(enemies[0].isDead);
        Engine.RunFrames(60);
        Assert.Single(TdLevel.Enemies());
        Image[] hearts = Array.FindAll(MenuManager.S.topBar.towerHealth.GetComponentsInChildren<Image>(), i => i.name.StartsWith("Heart"));
        Assert.Equal(new[] { "TowerHeart", "TowerHeartEmpty" }, hearts.Take(2).Select(i => i.sprite.name));   // the lost heart, empty (its copy fades above it)
        TdLevel.KillAll();
        Engine.RunFrames(5);
        Assert.True(level.IsInPlayerPhase());
        Assert.False(level.isInBattle);

        // The skip offer at the base: 2 s left are worth 2 chips; yes drops them and starts wave 1.
        SkipPlayerPhaseTrigger skip = UnityEngine.Object.FindObjectOfType<SkipPlayerPhaseTrigger>();
        Assert.Equal(-10f, skip.transform.position.x);
        hero.heroTrigger.SendMessage("OnTriggerEnter2D", skip.GetComponent<Collider2D>());   // the hero walks up to it
        Pad.Press(InputManager.S.triggerAction);
        Assert.Equal("Skip ahead for 2 chips?", DialogueScene.ui.dialogue.npcSubtitle.line.text);
        Assert.Equal("Continue Return Skip", ShopWorld.Hints());   // Skip names the pause button, unbound on the keyboard
        Engine.RunFrames(30);
        Assert.True(level.IsInPlayerPhase());   // paused while asked
        TdLevel.Answer(true);
        Assert.Equal(1, level.waveIndex);
        Assert.Equal(2, Array.FindAll(UnityEngine.Object.FindObjectsOfType<Rigidbody2D>(), b => b.name == "Chip1").Length);
        Engine.RunFrames(70);
        TdLevel.KillAll();
        Engine.RunFrames(5);
        Assert.Equal(EndGameType.Win, GameManager.S.GetEndGameResult());
    }

    [Fact]
    public void ANewGamePlaysLevel1_1WhoseFirstWaveBringsTheProgramsSoldierThatClusShotKills() {
        AreaLevelData.LevelData first = Title.Boot().areaLevelData.areaDatas[0].levelDatas[0];
        TdLevel.Prefabs();
        SceneManager.RegisterScene(first.preLevelCutscenes[0].sceneName, CutsceneTests.IntroScene);
        SceneManager.RegisterScene(first.levelName, () => {
            LevelScene.SetUp();
            TdLevel.Level<EnemyLevel>(TDModes.TIMED, 1, null);
            new GameObject("TDTrigger", typeof(BoxCollider2D)).AddComponent<TDTrigger>();
        });
        Title.OpenStory();
        for (int i = 0; i < 4; i++) Title.Press(InputActionID.UISubmit);   // the empty slot, yes, one player, Normal: the intro
        Engine.RunFrames(30);
        Pad.Tap(InputActionID.Pause);                                       // skipped from its pause menu
        Pad.Down();
        DialogueScene.Confirm();
        Engine.RunFrames(300);
        Assert.Equal(first.levelName, SceneManager.GetActiveScene().name);

        Hero clu = HeroManager.S.heroes[0];
        UnityEngine.Object.FindObjectOfType<TDTrigger>().SendMessage("OnTriggerEnter2D", clu.GetComponent<Collider2D>());
        Engine.RunFrames(125);                                              // the player phase: then wave 0's first enemy
        Enemy soldier = Assert.Single(TdLevel.Enemies());
        Assert.Equal("SpearSoldier", soldier.name);
        Assert.Equal(TdLevel.SpawnX, soldier.transform.position.x);
        Pad.P1.SetButton((int)InputActionID.Attack, true);                 // a charged shot
        Engine.RunFrames(100);
        Pad.Tap(InputActionID.Attack);
        UnityEngine.Object.FindObjectOfType<Projectile>().SendMessage("OnTriggerEnter2D", soldier.bodyCollider);
        Assert.True(soldier.isDead);
    }
}

/// <summary>The rules the runs rest on: trigger-mode waves, the base's last heart, end-of-wave cinematics, tutorial popups, start prompts.</summary>
public class TowerDefenseRuleTests : GameTest {
    [Fact]
    public void TriggerModeWavesStartOnlyFromTriggersAndOneAskedForInBattleWaits() {
        EnemyLevel level = TdLevel.Boot<EnemyLevel>(TDModes.TRIGGER, 3);
        TDTrigger second = new GameObject("TDTrigger1", typeof(BoxCollider2D)).AddComponent<TDTrigger>();
        second.triggeredWave = 1;
        Hero hero = TdLevel.Hero(0f);
        Engine.RunFrames(2);

        EnemyLevelManager.S.StartTowerDefense(0);
        Assert.False(level.IsInPlayerPhase());
        Assert.Equal(0, level.waveIndex);
        second.SendMessage("OnTriggerEnter2D", hero.GetComponent<Collider2D>());
        Engine.RunFrames(70);
        Assert.Equal(0, level.waveIndex);       // queued until wave 0 is over
        TdLevel.KillAll();
        Engine.RunFrames(3);
        Assert.Equal(1, level.waveIndex);
        Assert.True(level.isInBattle);
        Engine.RunFrames(70);
        TdLevel.KillAll();
        Engine.RunFrames(300);
        Assert.Equal(1, level.waveIndex);       // wave 2 needs a trigger
        Assert.False(level.isInBattle);
        Assert.False(level.IsInPlayerPhase());
        Assert.Equal(EndGameType.None, GameManager.S.GetEndGameResult());
    }

    [Fact]
    public void AnEnemyReachingABaseWithOneHeartLeftLosesTheLevel() {
        EnemyLevel level = TdLevel.Boot<EnemyLevel>(TDModes.TRIGGER, 3);
        TowerDefenseBase tdBase = TdLevel.Base(-10f);
        Engine.RunFrames(60);
        EnemyLevelManager.S.StartTowerDefense(0);
        Engine.RunFrames(2);
        tdBase.SendMessage("OnTriggerEnter2D", TdLevel.Enemies()[0].GetComponent<Collider2D>());
        Assert.Equal(1, level.currTowerHP);
        Assert.Equal(EndGameType.None, GameManager.S.GetEndGameResult());
        Engine.RunFrames(65);                   // the second enemy, after the blast (which kills for free)
        tdBase.SendMessage("OnTriggerEnter2D", TdLevel.Enemies()[0].GetComponent<Collider2D>());
        Assert.Equal(0, level.currTowerHP);
        Assert.Equal(EndGameType.Loss, GameManager.S.GetEndGameResult());
    }

    [Fact]
    public void AnOverrideWaveOfRequiredBurstsOnlyBringsThemAll() {
        TdLevel.Boot<EnemyLevel>(TDModes.TRIGGER, 1, l => {
            SpawnManager sm = l.GetComponent<SpawnManager>();
            sm.baseWaveDifficulty = 3f;         // more than the required bursts make
            sm.overrideWaves.Add(new SpawnManager.OverrideWave { waveIndex = 0, burstList = new List<short>(),
                requiredBursts = new List<OverrideWaveBurstInfo> { new OverrideWaveBurstInfo { burstID = 1, minSpawn = 2, maxSpawn = 2 } },
                spawnPoints = new List<SpawnPoint> { l.GetComponentInChildren<SpawnPoint>(true) } });
        });
        Engine.RunFrames(2);
        EnemyLevelManager.S.StartTowerDefense(0);
        Engine.RunFrames(300);                  // burst 1 twice: soldiers at 0, 1, 3 and 4 s
        Assert.Equal(4, TdLevel.Enemies().Count);
    }

    [Fact]
    public void ACinematicCuedForAWavesEndShowsItsObjectBeforeThePlayerPhase() {
        EnemyLevel level = TdLevel.Boot<EnemyLevel>(TDModes.TIMED, 2);
        GameObject gate = new GameObject("Gate");
        gate.transform.position = new Vector3(5f, 0f, 0f);
        TowerDefenseCinematic cinematic = new GameObject("GateOpens").AddComponent<TowerDefenseCinematic>();
        cinematic.objectToActivate = gate;
        cinematic.cameraFocusDuration = 1f;
        cinematic.componentsToEnable = new List<Behaviour>();
        cinematic.componentsToDisable = new List<Behaviour>();
        Engine.RunFrames(2);
        Assert.False(gate.activeSelf);

        level.StartTowerDefense();
        level.SkipPlayerPhase();
        Engine.RunFrames(70);
        TdLevel.KillAll();
        Engine.RunFrames(3);
        Assert.False(level.IsInPlayerPhase());          // the camera pans to the gate first
        Engine.RunFrames(90);
        Assert.True(gate.activeSelf);
        Assert.True(CameraManager.S.GetActiveCamera().transform.position.x > 4f);
        Assert.False(level.IsInPlayerPhase());          // held there for a second
        Engine.RunFrames(60);
        Assert.True(level.IsInPlayerPhase());
    }

    [Fact]
    public void ATutorialPopupStopsTheRunAsItStartsAndPagesOnWithConfirm() {
        EnemyLevel level = TdLevel.Boot<EnemyLevel>(TDModes.TIMED, 1);
        TutorialPopup popup = new GameObject("TutorialPopup").AddComponent<TutorialPopup>();
        popup.canvasGO = TdLevel.Part("Canvas", popup.gameObject, typeof(Canvas));
        popup.pages = new List<GameObject>();
        popup.pageLabels = new List<Text>();
        for (int i = 0; i < 2; i++) {
            popup.pages.Add(TdLevel.Part("Page" + i, popup.canvasGO));
            popup.pageLabels.Add(TdLevel.Part("Label", popup.pages[i], typeof(Text)).GetComponent<Text>());
        }
        Engine.RunFrames(2);
        Assert.False(popup.canvasGO.activeSelf);

        EnemyLevelManager.S.StartTowerDefense(0);
        Assert.True(popup.pages[0].activeInHierarchy);
        Assert.Equal("1/2", popup.pageLabels[0].text);
        Engine.RunFrames(60);
        Assert.Equal(2f, level.GetPlayerPhaseTimeRemaining());   // time stands still while it is open
        Pad.Press(InputActionID.UISubmit);
        Assert.True(popup.pages[1].activeInHierarchy);
        Assert.False(popup.pages[0].activeSelf);
        Pad.Press(InputActionID.UISubmit);
        Assert.False(popup.canvasGO.activeSelf);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Engine.RunFrames(30);
        Assert.True(level.GetPlayerPhaseTimeRemaining() < 2f);
    }

    [Fact]
    public void TheSkipOfferPaysTheTimeLeftInTheBiggestChipsFirst() {
        TdLevel.Boot<EnemyLevel>(TDModes.TIMED, 1, l => l.playerPhaseTime = 37f);
        TdLevel.Base(-10f);
        Hero hero = TdLevel.Hero(0f);
        Engine.RunFrames(2);
        EnemyLevelManager.S.StartTowerDefense(0);
        Engine.RunFrames(1);

        SkipPlayerPhaseTrigger skip = UnityEngine.Object.FindObjectOfType<SkipPlayerPhaseTrigger>();
        hero.heroTrigger.SendMessage("OnTriggerEnter2D", skip.GetComponent<Collider2D>());
        Pad.Press(InputManager.S.triggerAction);
        Assert.Equal("Skip ahead for 37 chips?", DialogueScene.ui.dialogue.npcSubtitle.line.text);
        Engine.RunFrames(30);
        TdLevel.Answer(true);
        Resource[] chips = UnityEngine.Object.FindObjectsOfType<Resource>();
        Assert.Equal(new[] { "Chip1", "Chip1", "Chip10", "Chip25" }, Array.ConvertAll(chips, c => c.name).OrderBy(n => n));   // 25 + 10 + 1 + 1
        Assert.Equal(37, chips.Sum(c => c.resourceAmount));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]                         // no: the prompt can be used again
    public void AStartPromptAsksFirstAndStartsTheRunOnYes(bool yes) {
        EnemyLevel level = TdLevel.Boot<EnemyLevel>(TDModes.TIMED, 1);
        DialogController.S.TryAddDatabase(TdLevel.YesNo(901, "Ready for the first wave?"));
        TriggeredStartTD prompt = new GameObject("StartTD").AddComponent<TriggeredStartTD>();
        prompt.conversationID = 901;
        Hero hero = TdLevel.Hero(0f);
        Engine.RunFrames(2);

        prompt.HeroTriggerIn(hero);
        Pad.Press(InputManager.S.triggerAction);
        Assert.Equal("Ready for the first wave?", DialogueScene.ui.dialogue.npcSubtitle.line.text);
        Engine.RunFrames(30);
        TdLevel.Answer(yes);
        Assert.Equal(yes, level.isTowerDefenseStarted);
        Assert.Equal(yes, prompt.IsControlledByHero());
    }
}

