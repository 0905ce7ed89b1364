using System;
using System.Collections.Generic;
using System.Reflection;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A level with dialogue, in the objects its scenes and prefabs hold: the title scene's managers
/// (host TitleScene) with the title screen removed, as when a level is played on its own; the
/// level's PoolManager, EnemyLevel and dialogue anchor (focus points, conversation triggers), and
/// a HeroManager carrying the Clu prefab.
/// </summary>
static class DialogueScene {
    public static DialogController dialog;
    public static AegisDialogueUI ui;
    public static Rewired.Player player;
    public static Transform anchor;
    public static EnemyLevel enemyLevel;

    public static void Build(params string[] focusPoints) {
        TitleScene.SetUp();
        UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<TitleScreen>().gameObject);
        UnityEngine.Object.DestroyImmediate(HeroManager.S.gameObject);
        dialog = DialogController.S;
        ui = dialog.dialogUI;
        // The dialogue canvas prefab's bottom bar options (the title scene leaves them unset).
        ui.bottomBarDisplayOptions = ui.gameObject.AddComponent<BottomBarDisplayOptions>();
        ui.bottomBarDisplayOptions.enabled = false;

        GameObject prefabs = Inactive("LevelPrefabs", null);
        GameObject skip = Child("SkipPlayerPhaseTrigger", prefabs.transform);
        skip.AddComponent<SkipPlayerPhaseTrigger>().conversationID = 99;
        GameObject clu = Child("Clu", prefabs.transform);
        clu.AddComponent<Rigidbody2D>();
        clu.AddComponent<BoxCollider2D>();
        clu.AddComponent<Animator>();
        Child("RightSprite", clu.transform, typeof(SpriteRenderer));
        clu.AddComponent<HeroClu>().thisHeroType = HeroTypes.CLU;
        // The prefab parts a level uses that the title scene leaves empty: the enemy level HUD,
        // the tower hearts and the camera masks.
        GameObject enemyUI = Child("EnemyLevelUI", prefabs.transform, typeof(Canvas));
        EnemyLevelUI elui = enemyUI.AddComponent<EnemyLevelUI>();
        elui.enemyIndicator = Child("EnemyIndicator", enemyUI.transform);
        Child("Count", elui.enemyIndicator.transform, typeof(TextMesh));
        elui.timeBar = Child("TimeBar", enemyUI.transform);
        elui.countdownBar = elui.timeBar.AddComponent<ProgressBar>();
        elui.countdownBar.fillImage = Child("Fill", elui.timeBar.transform, typeof(Image)).GetComponent<Image>();
        elui.countdownBar.barImage = Child("Bar", elui.timeBar.transform, typeof(Image)).GetComponent<Image>();
        elui.waveLabel = Child("Wave", enemyUI.transform, typeof(Text)).GetComponent<Text>();
        elui.waveLabelTextID = "HUD/Wave";
        elui.enemyPhase = Child("EnemyPhase", enemyUI.transform);
        elui.playerPhase = Child("PlayerPhase", enemyUI.transform);
        MenuManager.S.enemyLevelUIPrefab = enemyUI;
        MenuManager.S.menuInfos.Add(new MenuManager.MenuInfo { menuType = MenuType.Shop, menuPrefab = Child("Shop", prefabs.transform) });
        TowerHealthUI tower = MenuManager.S.hudCanvas.GetComponentInChildren<TowerHealthUI>(true);
        tower.towerHeartsParent = tower.transform;
        tower.towerHealthHeart0 = Child("Heart", tower.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        tower.towerHealthPortrait = Child("Portrait", tower.transform, typeof(Image)).GetComponent<Image>();
        foreach (CameraMain cam in new[] { CameraManager.S.cameraMain, CameraManager.S.cameraDiagonal }) {
            cam.cameraMask = Child("Mask", cam.transform);
        }

        GameObject heroes = Inactive("HeroManager", null);
        HeroManager hm = heroes.AddComponent<HeroManager>();
        hm.npcInfos = new List<HeroManager.NpcInfo>();
        hm.koboVisibilityRanges = new List<VisibilityRange>();
        hm.heroPrefabs = new[] { new HeroManager.HeroPrefabInfo { heroType = HeroTypes.CLU, heroPrefab = clu } };

        GameObject levelGO = Inactive("Level", null);
        levelGO.AddComponent<PoolManager>().skipPlayerPhaseTrigger = skip;
        levelGO.AddComponent<EnemyLevelManager>().enemyLevel = enemyLevel = levelGO.AddComponent<EnemyLevel>();
        anchor = Child("DialogueAnchor", levelGO.transform).transform;
        for (int i = 0; i < focusPoints.Length; i++) {
            Child(focusPoints[i], anchor).transform.position = new Vector3(4 * i, 0, 0);
        }
        heroes.SetActive(true);
        levelGO.SetActive(true);
        player = Rewired.ReInput.players.GetPlayer(0);
        Engine.RunFrames(2);
    }

    /// <summary>A conversation trigger of the level, registered and enabled as Level does.</summary>
    public static ConversationTriggerPlus Trigger(int conversationID, DialogueTriggerEvent trigger) {
        GameObject go = Child("ConversationTrigger", anchor);
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        ConversationTriggerPlus ct = go.AddComponent<ConversationTriggerPlus>();
        ct.conversationID = conversationID;
        ct.trigger = trigger;
        dialog.RegisterFocusPoints(anchor);
        dialog.RegisterConversationTriggers(anchor);
        dialog.StartCoroutine(dialog.EnableConversationTriggers());
        return ct;
    }

    static GameObject Inactive(string name, Transform parent) {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static GameObject Child(string name, Transform parent, params Type[] components) {
        GameObject go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>Presses and releases confirm, one frame each.</summary>
    public static void Confirm() {
        player.SetButton((int)InputManager.S.confirmActionID, true);
        Engine.RunFrames(1);
        player.SetButton((int)InputManager.S.confirmActionID, false);
        Engine.RunFrames(1);
    }
}

/// <summary>J17: conversations started by their triggers, shown in the dialogue UI, running their sequences.</summary>
public class DialogueTests : GameTest {
    [Fact]
    public void TriggeredConversationShowsItsLinesRunsItsCommandsAndHandsTheGameBack() {
        DialogueScene.Build("Focus_Start", "Focus_Gate", "Focus_Ruin");
        AegisDialogueUI ui = DialogueScene.ui;
        ConversationTriggerPlus trigger = DialogueScene.Trigger(1, DialogueTriggerEvent.OnTriggerEnter);
        Engine.RunFrames(1);
        GameObject hero = new GameObject("Bart", typeof(BoxCollider2D));
        trigger.SendMessage("OnTriggerEnter2D", hero.GetComponent<Collider2D>());
        Engine.RunFrames(60);

        Assert.Equal(GameStatuses.CUT_SCENE, GameManager.S.currentGameStatus);
        Assert.Equal("Clu, is this the ruin the map showed?", ui.dialogue.npcSubtitle.line.text);
        Assert.Equal("BART", ui.dialogue.npcSubtitle.portraitName.text);
        Hero guide = HeroManager.S.GetHero("Guide");
        Assert.Equal(0f, guide.transform.position.x);

        DialogueScene.Confirm();                  // the silent HeroMove line holds until Guide arrives
        Engine.RunFrames(60);
        Assert.False(ui.dialogue.npcSubtitle.panel.activeSelf);
        Engine.RunFrames(120);
        Assert.Equal(4f, guide.transform.position.x);
        Assert.StartsWith("It is. Stay close", ui.dialogue.npcSubtitle.line.text);
        Engine.RunFrames(120);
        Assert.Equal(8f, CameraManager.S.GetActiveCamera().transform.position.x, 1);

        int rp = DataManager.Instance.GetResourceAmount(ResourceTypes.RP);
        DialogueScene.Confirm();
        Assert.Equal("Then let's wake it up.", ui.dialogue.npcSubtitle.line.text);
        Assert.Equal(rp + 5, DataManager.Instance.GetResourceAmount(ResourceTypes.RP));
        Assert.Equal("+5 RP", ui.alertText.text);

        Engine.RunFrames(60);
        DialogueScene.Confirm();                  // the last, silent line starts tower defence and ends
        Engine.RunFrames(2);
        Assert.True(DialogueScene.enemyLevel.isTowerDefenseStarted);
        Assert.False(DialogController.S.IsConversationActive());
        Assert.False(ui.dialogue.panel.activeSelf);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
    }
}
