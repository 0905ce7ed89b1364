/*
 * Builds cutscene scenes in code and drives them through DialogueScene's input player. One is an
 * animated intro whose controller waits for confirm between shots. One has objects with clip-only
 * animator controllers that a conversation plays as cutscenes and emotes. One is a CutsceneLevel
 * that stages a hero, plays its conversation on start and then runs a post-conversation sequence.
 * The static cutscene field is how the intro's builder hands its controller to the first test.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Animated cutscenes play, wait for confirm between shots and can be skipped from their pause
/// menu; conversation cutscenes (levels, and clips played inside a conversation).
/// </summary>
public class CutsceneTests : GameTest {
    /// <summary>
    /// Set each time IntroScene builds the scene; the first test reads it after booting.
    /// </summary>
    static CutsceneController cutscene;

    /// <summary>The Cutscene_Intro scene: an animated cutscene whose animator starts on its first shot.</summary>
    internal static void IntroScene() {
        GameObject go = new GameObject("Cutscene");
        // Fields are set while the object is inactive, so CutsceneController's Awake, which Unity
        // defers until activation, already sees its animator.
        go.SetActive(false);
        cutscene = go.AddComponent<CutsceneController>();
        cutscene.animator = go.AddComponent<Animator>();
        cutscene.confirmToContinue = true;
        go.SetActive(true);
        cutscene.animator.Play("Shot1");
    }

    [Fact]
    public void CutscenePlaysAdvancesOnConfirmAndSkipsToTheLevelFromItsPauseMenu() {
        DialogueScene.Boot("Cutscene_Intro", IntroScene);
        Assert.Equal(GameStatuses.CUT_SCENE, GameManager.S.currentGameStatus);
        Assert.False(CameraManager.S.gameObject.activeSelf);

        // A confirm during the shot is ignored: the Next trigger stays unset.
        DialogueScene.Confirm();                         // the shot is still playing: no advance
        Assert.False(cutscene.animator.GetBool(CutsceneController.kAnimTrigger_Next));
        Engine.RunFrames(60);                            // the shot has ended: confirm advances
        // Confirm is held for one frame through SetButton and released only after the test has
        // moved the animator to Shot2.
        DialogueScene.player.SetButton((int)InputManager.S.confirmActionID, true);
        Engine.RunFrames(1);
        Assert.True(cutscene.animator.GetBool(CutsceneController.kAnimTrigger_Next));
        cutscene.animator.ResetTrigger(CutsceneController.kAnimTrigger_Next);  // the animator's transition
        cutscene.animator.Play("Shot2");
        DialogueScene.player.SetButton((int)InputManager.S.confirmActionID, false);
        Engine.RunFrames(1);

        DialogueScene.player.SetButton((int)InputActionID.Pause, true);
        Engine.RunFrames(1);
        DialogueScene.player.SetButton((int)InputActionID.Pause, false);
        Assert.True(MenuManager.S.isMenuOpen);
        // The axis is held for one frame and then released, moving the pause menu's selection one
        // step down.
        DialogueScene.player.SetAxis((int)InputActionID.MoveVertical, -1f);    // down to Skip
        Engine.RunFrames(1);
        DialogueScene.player.SetAxis((int)InputActionID.MoveVertical, 0f);
        Engine.RunFrames(1);
        DialogueScene.Confirm();
        Engine.RunFrames(300);

        // Skipping deactivates the cutscene, turns the camera manager back on and goes on to
        // Area1_Level1.
        Assert.False(cutscene.animator.gameObject.activeSelf);
        Assert.True(CameraManager.S.gameObject.activeSelf);
        Assert.Equal("Area1_Level1", SceneManager.GetActiveScene().name);
    }

    /// <summary>An object that plays clips (an Animator with a controller of clips of the given lengths), as the prefabs hold them.</summary>
    static T Animated<T>(string name, Transform parent, bool active, params float[] clipLengths) where T : Component {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        // SetParent with false keeps the local position, so the object sits at the parent's
        // origin.
        go.transform.SetParent(parent, false);
        go.AddComponent<SpriteRenderer>().material = new Material((Shader)null);   // the sprite material
        RuntimeAnimatorController controller = new RuntimeAnimatorController();
        // The controller holds only clips of the given lengths. The conversation test builds the
        // flashback from two 1-second clips.
        controller.animationClips = System.Array.ConvertAll(clipLengths, l => new AnimationClip { length = l });
        go.AddComponent<Animator>().runtimeAnimatorController = controller;
        T c = go.AddComponent<T>();
        // The object ends active or inactive as asked. The flashback starts inactive and the test
        // sees it switched on when its cutscene plays.
        go.SetActive(active);
        return c;
    }

    static int State(Component c) {
        // The short name hash of the base layer's current state. The tests compare it with
        // Animator.StringToHash of "Test", "0" and "1".
        return c.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).shortNameHash;
    }

    [Fact]
    public void ConversationCutsceneAndEmotePlayTheirClipsAndContinueAdvancesTheCutsceneFirst() {
        DialogueScene.Boot("Area1_Level1", () => DialogueScene.Level("Focus_Start"));
        DialogController dialog = DialogController.S;
        DialogCutsceneAnimator flashback = Animated<DialogCutsceneAnimator>("Flashback", DialogueScene.anchor, false, 1f, 1f);
        dialog.cutsceneAnimators.Add(flashback);
        AegisDialogueUI ui = DialogueScene.ui;
        DialogueScene.StartLevel();
        dialog.TryStartConversation(21);
        Engine.RunFrames(60);
        DialogueScene.Confirm();                         // "Too quiet." with Guide's emote
        EmoteObject emote = HeroManager.S.GetHero("Guide").GetComponentInChildren<EmoteObject>();
        Assert.Equal(Animator.StringToHash("Test"), State(emote));
        Engine.RunFrames(100);                          // the clip, then a one-second fade
        // Comparing with == uses Unity's overloaded equality, under which a destroyed component
        // equals null. So this checks that the emote removed itself.
        Assert.True(emote == null);

        DialogueScene.Confirm();                         // "Remember ..." plays cutscene 0
        Assert.True(flashback.gameObject.activeSelf);
        Assert.Equal(Animator.StringToHash("0"), State(flashback));
        Engine.RunFrames(30);
        // Thirty frames into clip 0, confirm is ignored and the state stays "0".
        DialogueScene.Confirm();                         // the clip is still playing
        Assert.Equal(Animator.StringToHash("0"), State(flashback));
        Engine.RunFrames(40);
        DialogueScene.Confirm();
        // After 40 more frames, confirm advances the cutscene to clip "1". The subtitle is
        // unchanged, so the conversation itself did not advance.
        Assert.Equal(Animator.StringToHash("1"), State(flashback));
        Assert.Equal("Remember the day we found it?", ui.dialogue.npcSubtitle.line.text);
        Engine.RunFrames(60);                           // the last clip ends; continue is the conversation's again
        // Once the last clip ends the flashback is switched off. The next confirm then goes to the
        // conversation.
        Assert.False(flashback.gameObject.activeSelf);
        DialogueScene.Confirm();
        Assert.Equal("Get some sleep. Tomorrow we climb.", ui.dialogue.npcSubtitle.line.text);
    }

    /// <summary>The Story_Area2Start scene: a conversation cutscene level holding its conversation trigger.</summary>
    static void StoryScene() {
        LevelScene.LevelManagerObject<CutsceneLevel>("Level", level => {
            // The level's own transform serves as its save point.
            level.savePoints.Add(level.transform);
            level.conversationTrigger = level.gameObject.AddComponent<ConversationTrigger>();
            level.conversationTrigger.conversation = "Cutscene/Opening";
            level.conversationTrigger.trigger = DialogueTriggerEvent.OnStart;
            level.setup = level.gameObject.AddComponent<PreConversationSetup>();
            GameObject anchor = new GameObject("CluMark");
            anchor.transform.position = new Vector3(6, 1, 0);
            // The setup places Clu at CluMark, (6, 1, 0). The test finds him there when the first
            // line shows.
            level.setup.characterSetups = new List<PreConversationSetup.CharacterSetup> {
                new PreConversationSetup.CharacterSetup { type = HeroTypes.CLU, anchor = anchor.transform } };
            // This sequence runs after the conversation ends. The test checks RP rose by exactly
            // 5.
            level.setup.postConvoSequencerCommands = "AddRP(5)";
        });
        LevelScene.DamageManagerObject();
    }

    [Fact]
    public void ConversationCutsceneLevelStagesItsHeroesPlaysItsConversationAndGoesOnToTheLevel() {
        DialogueScene.Boot("Story_Area2Start", StoryScene);
        Assert.Equal(GameStatuses.CUT_SCENE, GameManager.S.currentGameStatus);
        Engine.RunFrames(240);                           // behind the curtain: staging, then the fade out
        // After 240 frames of staging and fade-out the conversation has not started yet.
        Assert.False(DialogController.S.IsConversationActive());
        Engine.RunFrames(40);                            // startDelay
        Assert.Equal("Long ago, the ruins slept.", DialogueScene.ui.dialogue.npcSubtitle.line.text);
        Assert.Equal(new Vector3(6, 1, 0), HeroManager.S.GetHero(HeroTypes.CLU).transform.position);
        int rp = DataManager.Instance.GetResourceAmount(ResourceTypes.RP);
        // Three confirms, 40 frames apart, end the conversation.
        for (int i = 0; i < 3; i++) { Engine.RunFrames(40); DialogueScene.Confirm(); }
        Assert.False(DialogController.S.IsConversationActive());
        Assert.Equal(rp + 5, DataManager.Instance.GetResourceAmount(ResourceTypes.RP));   // the setup's post sequence
        // After the conversation ends, the level goes on to Area2_Level1.
        Engine.RunFrames(300);
        Assert.Equal("Area2_Level1", SceneManager.GetActiveScene().name);
    }
}
