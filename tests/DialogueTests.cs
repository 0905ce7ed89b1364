/*
 * Dialogue tests that boot the title scene's managers, load a level scene built by a callback, and
 * drive conversations by sending trigger messages, running frames and tapping confirm.
 * DialogueScene.Boot registers and loads the scene and caches the dialog controller, its UI and
 * Rewired player 0. The setUp callback calls Level, which builds the level root, the DamageManager
 * and an anchor of focus points. Tests then add conversation triggers with Trigger and call
 * StartLevel, which registers and enables them. The order is therefore Boot, Trigger, StartLevel.
 * Assertions read subtitle text, game status, hero and camera positions and RP amounts.
 */
using System;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TitleScene;

/// <summary>
/// A scene played on its own after the title scene's managers (host TitleScene) have woken; for
/// levels, the level's EnemyLevel, DamageManager and dialogue anchor (focus points and conversation
/// triggers, registered by a LevelDialogueManager).
/// </summary>
static class DialogueScene {
    /// <summary>
    /// Shared static state across the helpers: Boot sets dialog, ui and player, and Level sets
    /// anchor and enemyLevel, so each later Boot or Level call overwrites what the previous test
    /// left.
    /// </summary>
    public static DialogController dialog;
    public static AegisDialogueUI ui;
    public static Rewired.Player player;
    public static Transform anchor;
    public static EnemyLevel enemyLevel;

    /// <summary>
    /// Boots the title scene's managers, then loads sceneName (built by setUp) in place of the
    /// title screen, as when that scene is played on its own.
    /// </summary>
    public static void Boot(string sceneName, Action setUp) {
        Program.RegisterScenes();
        TitleScene.SetUp();
        dialog = DialogController.S;
        ui = dialog.dialogUI;
        // The scene is registered with its setUp callback before it is loaded, so the callback
        // builds the scene's objects during the load.
        SceneManager.RegisterScene(sceneName, setUp);
        SceneManager.LoadScene(sceneName);
        player = Rewired.ReInput.players.GetPlayer(0);
        // Two frames run so the loaded scene's components have started before the caller adds
        // triggers or starts the level.
        Engine.RunFrames(2);
    }

    /// <summary>A level's objects: the EnemyLevel, the DamageManager and the dialogue anchor with its focus points.</summary>
    public static void Level(params string[] focusPoints) {
        GameObject levelGO = Root("Level");
        // The chained assignment puts the same EnemyLevel into the manager's field and into the
        // static enemyLevel, which tests read for isTowerDefenseStarted.
        levelGO.AddComponent<EnemyLevelManager>().enemyLevel = enemyLevel = levelGO.AddComponent<EnemyLevel>();
        anchor = Child("DialogueAnchor", levelGO.transform).transform;
        // No configuring action is passed, so the DamageManager keeps its default parameters.
        LevelScene.DamageManagerObject();
        for (int i = 0; i < focusPoints.Length; i++) {
            // Focus point i sits at x = 4 * i: with Focus_Start, Focus_Gate and Focus_Ruin they
            // are at 0, 4 and 8, the positions the tests later expect for Guide and the camera.
            Child(focusPoints[i], anchor).transform.position = new Vector3(4 * i, 0, 0);
        }
        // Activated only after every child is in place, so the level's components wake with the
        // anchor and focus points already present.
        levelGO.SetActive(true);
    }

    /// <summary>A conversation trigger of the level.</summary>
    public static ConversationTriggerPlus Trigger(int conversationID, DialogueTriggerEvent trigger, string alwaysRunSequence = "") {
        // The first call creates the ConversationTriggers container and later calls reuse it, so
        // all triggers share the one parent that StartLevel registers.
        Transform triggers = anchor.Find("ConversationTriggers") ?? Child("ConversationTriggers", anchor).transform;
        GameObject go = Child("ConversationTrigger", triggers);
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        ConversationTriggerPlus ct = go.AddComponent<ConversationTriggerPlus>();
        ct.conversationID = conversationID;
        ct.trigger = trigger;
        // The default empty string leaves the trigger with no always-run sequence; the tests pass
        // "AddRP(5)" to see one run.
        ct.alwaysRunSequence = alwaysRunSequence;
        return ct;
    }

    /// <summary>
    /// The level's LevelDialogueManager registers the anchor's triggers and focus points; the
    /// triggers are then enabled as Level does once the level has started.
    /// </summary>
    public static void StartLevel() {
        LevelDialogueManager ldm = anchor.GetComponent<LevelDialogueManager>();
        // On the first call the LevelDialogueManager is added with its focus point anchor, and one
        // frame lets it register. On a later call it already exists, so its trigger anchor is
        // registered again directly.
        if (ldm == null) {
            ldm = anchor.gameObject.AddComponent<LevelDialogueManager>();
            ldm.focusPointAnchor = anchor;
            Engine.RunFrames(1);
        } else {
            dialog.RegisterConversationTriggers(ldm.conversationTriggerAnchor);
        }
        // EnableConversationTriggers runs as a coroutine on the controller, so triggers become
        // live over the following frames; callers run frames before firing them.
        dialog.StartCoroutine(dialog.EnableConversationTriggers());
    }

    /// <summary>Presses and releases confirm, one frame each.</summary>
    public static void Confirm() { Pad.Tap(InputManager.S.confirmActionID); }
}

/// <summary>Conversations started by their triggers, shown in the dialogue UI, running their sequences.</summary>
public class DialogueTests : GameTest {
    [Fact]
    public void TriggeredConversationShowsItsLinesRunsItsCommandsAndHandsTheGameBack() {
        DialogueScene.Boot("Area1_Level1", () => DialogueScene.Level("Focus_Start", "Focus_Gate", "Focus_Ruin"));
        AegisDialogueUI ui = DialogueScene.ui;
        ConversationTriggerPlus trigger = DialogueScene.Trigger(1, DialogueTriggerEvent.OnTriggerEnter);
        DialogueScene.StartLevel();
        Engine.RunFrames(1);
        GameObject hero = new GameObject("Bart", typeof(BoxCollider2D));
        // The message is sent straight to the trigger with the hero's collider, so no physics step
        // is needed to start the conversation.
        trigger.SendMessage("OnTriggerEnter2D", hero.GetComponent<Collider2D>());
        Engine.RunFrames(2);
        DialogueScene.Confirm();                  // too early: the input delays have not passed
        Engine.RunFrames(60);

        Assert.Equal(GameStatuses.CUT_SCENE, GameManager.S.currentGameStatus);
        Assert.Equal("Clu, is this the ruin the map showed?", ui.dialogue.npcSubtitle.line.text);
        Hero guide = HeroManager.S.GetHero("Guide");
        // Guide starts at Focus_Start, x 0.
        Assert.Equal(0f, guide.transform.position.x);

        DialogueScene.Confirm();                  // the silent HeroMove line holds until Guide arrives
        Engine.RunFrames(60);
        Assert.False(ui.dialogue.npcSubtitle.panel.activeSelf);
        Engine.RunFrames(120);
        // After the HeroMove line Guide stands at Focus_Gate, x 4.
        Assert.Equal(4f, guide.transform.position.x);
        Assert.StartsWith("It is. Stay close", ui.dialogue.npcSubtitle.line.text);
        Engine.RunFrames(120);
        // The camera ends on Focus_Ruin at x 8, compared to one decimal place.
        Assert.Equal(8f, CameraManager.S.GetActiveCamera().transform.position.x, 1);

        // RP is read before the line, so the check is on the +5 change whatever amount the loaded
        // data starts with.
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

    /// <summary>
    /// Same three focus points as the first test, passed to Boot as the scene's setUp.
    /// </summary>
    static void Level() {
        DialogueScene.Level("Focus_Start", "Focus_Gate", "Focus_Ruin");
    }

    [Fact]
    public void ResponseMenuPicksTheChoiceUnderTheCursorAndFollowsItsBranch() {
        DialogueScene.Boot("Area1_Level1", Level);
        AegisDialogueUI ui = DialogueScene.ui;
        int selected = 0;
        // Counts ResponseSelectedEvent calls; exactly one pick must raise it once.
        DialogController.S.ResponseSelectedEvent += () => selected++;
        DialogController.S.TryStartConversation(2);
        Engine.RunFrames(60);
        DialogueScene.Confirm();
        Assert.True(ui.dialogue.responseMenu.panel.activeSelf);
        Assert.Equal("Yes, please.", ui.dialogue.responseMenu.buttons[0].text);
        Assert.Equal("No, let's move.", ui.dialogue.responseMenu.buttons[1].text);

        Engine.RunFrames(60);
        // The axis is held at -1 for one frame and then released, moving the cursor one step down
        // from "Yes, please." to "No, let's move.".
        DialogueScene.player.SetAxis((int)InputActionID.MoveVertical, -1f);
        Engine.RunFrames(1);
        DialogueScene.player.SetAxis((int)InputActionID.MoveVertical, 0f);
        DialogueScene.Confirm();
        Assert.Equal(1, selected);
        // The chosen branch leaves heardPlan false.
        Assert.False(DialogueLua.GetVariable("heardPlan").AsBool);
        Assert.Equal("No, let's move.", ui.dialogue.npcSubtitle.line.text);
        Engine.RunFrames(60);
        DialogueScene.Confirm();
        Assert.Equal("Go, I'll keep watch.", ui.dialogue.npcSubtitle.line.text);
    }

    [Fact]
    public void WithDialoguesOffATriggerOnlyRunsItsAlwaysRunSequenceAndARunningConversationEnds() {
        DialogueScene.Boot("Area1_Level1", Level);
        ConversationTriggerPlus trigger = DialogueScene.Trigger(3, DialogueTriggerEvent.OnTriggerEnter, "AddRP(5)");
        DialogueScene.StartLevel();
        Engine.RunFrames(1);
        Collider2D hero = new GameObject("Bart", typeof(BoxCollider2D)).GetComponent<Collider2D>();
        trigger.SendMessage("OnTriggerEnter2D", hero);
        Engine.RunFrames(2);
        Assert.True(DialogController.S.IsConversationActive());

        // Turning dialogues off ends the running conversation, and its always-run AddRP(5) still
        // runs, taking RP from 0 to 5.
        DialogController.S.SetDialoguesEnabled(false);   // as the settings do
        Engine.RunFrames(2);
        Assert.False(DialogController.S.IsConversationActive());
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Assert.Equal(5, DataManager.Instance.GetResourceAmount(ResourceTypes.RP));

        // With dialogues off the trigger starts no conversation but still runs AddRP(5), so RP
        // goes from 5 to 10.
        trigger.SendMessage("OnTriggerEnter2D", hero);
        Engine.RunFrames(2);
        Assert.False(DialogController.S.IsConversationActive());
        Assert.Equal(10, DataManager.Instance.GetResourceAmount(ResourceTypes.RP));
    }

    [Fact]
    public void IntroConversationsPlayInTurnAfterTheDelayAndAreNotReplayed() {
        DialogueScene.Boot("Area1_Level1", Level);
        DialogueScene.Trigger(31, DialogueTriggerEvent.OnStart);
        DialogueScene.Trigger(20, DialogueTriggerEvent.OnStart, "AddRP(5)");
        DialogueScene.StartLevel();
        // At 60 frames a second, 20 frames is about 0.33 s, short of the delay; 20 more reach
        // about 0.67 s, past it.
        Engine.RunFrames(20);                               // introConversationDelay is 0.5 s
        Assert.False(DialogController.S.IsConversationActive());
        Engine.RunFrames(20);
        // Conversation 31 plays first, in the order its trigger was added.
        Assert.Equal(31, DialogController.S.GetLastConversationID());
        Engine.RunFrames(40);
        DialogueScene.Confirm();
        Engine.RunFrames(40);
        DialogueScene.Confirm();                            // the first one ends; the second follows
        Engine.RunFrames(2);
        Assert.Equal(20, DialogController.S.GetLastConversationID());
        Assert.True(DialogController.S.IsPlayingIntroConversations());
        // Three more confirm taps step through conversation 20 to its end.
        for (int i = 0; i < 3; i++) { Engine.RunFrames(40); DialogueScene.Confirm(); }
        Engine.RunFrames(2);
        Assert.False(DialogController.S.IsPlayingIntroConversations());
        Assert.Equal(5, DataManager.Instance.GetResourceAmount(ResourceTypes.RP));   // its alwaysRunSequence, at its end

        DialogueScene.StartLevel();                           // the level again: both were played
        Engine.RunFrames(60);
        Assert.False(DialogController.S.IsConversationActive());
    }

    /// <summary>
    /// A level opening on a conversation its setup stages: the conversation waits behind the
    /// curtain until the setup has put the hero at its mark, and the setup runs only once.
    /// </summary>
    [Fact]
    public void AStagedIntroConversationStartsOnceTheHeroStandsAtTheMark() {
        // LevelScene.Boot is used here instead of DialogueScene.Boot, and the scene is registered
        // under LevelScene.Name with its own builder.
        LevelScene.Boot();
        SceneManager.RegisterScene(LevelScene.Name, LevelScene.Scene(() => {
            GameObject anchor = Root("DialogueAnchor");
            Add<LevelDialogueManager>(anchor);
            ConversationTriggerPlus trigger = Add<ConversationTriggerPlus>(Child("ConversationTrigger", Child("ConversationTriggers", anchor.transform).transform, typeof(BoxCollider2D)));
            trigger.conversationID = 20;
            trigger.trigger = DialogueTriggerEvent.OnStart;
            PreConversationSetup setup = Add<PreConversationSetup>(Child("Staging", anchor.transform));
            setup.conversationID = 20;
            Transform mark = Child("CluMark", anchor.transform).transform;
            mark.position = new Vector3(6, 1, 0);
            setup.characterSetups.Add(new PreConversationSetup.CharacterSetup { type = HeroTypes.CLU, anchor = mark });
            setup.postConvoSequencerCommands = "AddRP(5)";
            anchor.SetActive(true);
        }));
        Engine.RunFrames(2);
        LevelScene.StartLevel();
        // The loop polls for up to 600 frames (10 s at 60 fps) and stops as soon as the
        // conversation is active, so the test does not depend on how long the staging takes.
        for (int i = 0; i < 600 && !DialogController.S.IsConversationActive(); i++) Engine.RunFrames(1);
        Assert.True(DialogController.S.IsConversationActive());
        // The setup placed Clu exactly on CluMark, at (6, 1, 0).
        Assert.Equal(new Vector3(6, 1, 0), HeroManager.S.GetHero(HeroTypes.CLU).transform.position);
        int rp = DataManager.Instance.GetResourceAmount(ResourceTypes.RP);
        for (int i = 0; i < 3; i++) { Engine.RunFrames(40); DialogueScene.Confirm(); }
        Engine.RunFrames(2);
        Assert.False(DialogController.S.IsConversationActive());
        Assert.Equal(rp + 5, DataManager.Instance.GetResourceAmount(ResourceTypes.RP));   // the setup ran once: one post sequence
    }

    [Theory]
    [InlineData(HeroTypes.NONE, true, true)]
    [InlineData(HeroTypes.NONE, false, false)]      // not on the Player layer
    [InlineData(HeroTypes.BART, true, false)]       // not the hero it waits for
    public void DialogEnableTriggerStartsItsConversationForAPlayerHeroOnly(HeroTypes focusHero, bool onPlayerLayer, bool starts) {
        DialogueScene.Boot("Area1_Level1", Level);
        ConversationTriggerPlus trigger = DialogueScene.Trigger(31, DialogueTriggerEvent.OnEnable);
        // The trigger component is disabled, so only the DialogEnableTrigger can start its
        // conversation.
        trigger.enabled = false;
        trigger.gameObject.AddComponent<DialogEnableTrigger>().focusHero = focusHero;
        Hero clu = (Hero)HeroManager.S.SpawnHero(HeroTypes.CLU, Vector3.zero, "Guide");
        // Layer 0 is Unity's Default layer, which keeps the hero off the Player layer for the
        // negative case.
        clu.gameObject.layer = onPlayerLayer ? LayerMask.NameToLayer("Player") : 0;
        Engine.RunFrames(1);
        trigger.SendMessage("OnTriggerEnter2D", clu.GetComponent<Collider2D>());
        Engine.RunFrames(2);
        Assert.Equal(starts, DialogController.S.IsConversationActive());
    }

    [Fact]
    public void AStartTDPromptPutOnACharacterAsksItsConversationWhichStartsTowerDefenceAndPutsItAway() {
        DialogueScene.Boot("Area1_Level1", Level);
        DialogueScene.StartLevel();
        Hero clu = TdLevel.Hero(0f);
        // Bart is spawned at Focus_Start under the name Guide, facing left, and the StartTD prompt
        // is added to him 0.1 s later; 20 frames (about 0.33 s) cover that delay.
        DialogController.S.TryPlaySequence("HeroSpawn(BART, Focus_Start, Guide, LEFT); AddStartTDTrigger(Guide, Tutorial/StartTD)@0.1");
        Engine.RunFrames(20);
        TriggeredStartTD prompt = HeroManager.S.GetHero("Guide").GetComponentInChildren<TriggeredStartTD>();
        // Clu's own hero trigger receives the prompt's collider, as if he had walked into it.
        clu.heroTrigger.SendMessage("OnTriggerEnter2D", prompt.GetComponent<Collider2D>());

        Pad.Press(InputManager.S.triggerAction);
        Assert.Equal("Kobo ready! Here they come!", DialogueScene.ui.dialogue.npcSubtitle.line.text);
        Engine.RunFrames(30);
        DialogueScene.Confirm();
        Engine.RunFrames(2);
        Assert.True(DialogueScene.enemyLevel.isTowerDefenseStarted);
        Assert.False(prompt.gameObject.activeSelf);
    }

    [Fact]
    public void SequencesRunTheProjectsCommandsByNameAtTheirTimesAndEnd() {
        DialogueScene.Boot("Area1_Level1", Level);
        DialogueScene.StartLevel();
        Collider2D gate = new GameObject("Gate", typeof(BoxCollider2D)).GetComponent<Collider2D>();
        DialogController.S.TryPlaySequence("HeroSpawn(CLU, Focus_Start, Guide, RIGHT)");
        Engine.RunFrames(2);
        // Every command except HeroDestroy runs at once; its @1 delays it by one second.
        DialogController.S.TryPlaySequence("HeroTeleport(Guide, Focus_Gate); HeroTurn(Guide, LEFT); " +
            "DisableComponent(Gate, BoxCollider2D); PlaySFX(event:/sfx/gate_open); HeroDestroy(Guide)@1");
        Engine.RunFrames(2);
        Hero guide = HeroManager.S.GetHero("Guide");
        // HeroTeleport put Guide on Focus_Gate, x 4.
        Assert.Equal(4f, guide.transform.position.x);
        Assert.Equal(Directions.LEFT, guide.direction);
        Assert.False(gate.enabled);
        Assert.Contains(FMODUnity.RuntimeManager.Instances, i => i.Path == "event:/sfx/gate_open");
        Assert.NotNull(DialogController.S.GetComponent<Sequencer>());   // HeroDestroy waits for its time
        // Sixty frames, one second, pass the @1 time; the Sequencer component is gone once the
        // sequence has ended.
        Engine.RunFrames(60);
        Assert.True(guide == null);
        Assert.Null(DialogController.S.GetComponent<Sequencer>());
    }
}
