/*
 * Stages the characters for a conversation. Start registers this object with DialogController when
 * the ID is positive, and PreConversationSequence then runs as a coroutine. The sequence covers
 * the screen and waits for heroes. It moves each configured hero or NPC to its anchor and turns it
 * toward its face target. It plays the sequencer commands, then uncovers the screen and sets
 * isReady. When the conversation ends, the characters are either put back under a fade or the
 * post-conversation commands are played directly, and the camera cutscene ends either way.
 */
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PreConversationSetup : MonoBehaviour
{
    [ConversationID]
    public int conversationID;
    public List<CharacterSetup> characterSetups;
    [TextArea(1, 10)]
    public string sequencerCommands;
    [TextArea(1, 10)]
    public string postConvoSequencerCommands;
    public bool resetCharactersAfterConversation = false;

    /// <summary>
    /// Filled only when resetCharactersAfterConversation is set, and only for setups with an
    /// anchor. Dictionary.Add throws if two setups resolve to the same character.
    /// </summary>
    private Dictionary<CutsceneCharacter, Vector3> _initialCharacterPositions;
    private Dictionary<CutsceneCharacter, Vector3> _initialCharacterScales;

    public bool fadeFromBlack = true;
    public float fadeDuration = 1f;

    // True once the pre-conversation sequence has finished staging.
    public bool isReady { get; private set; }

    [Serializable]
    public struct CharacterSetup
    {
        public HeroTypes type;
        public Transform anchor;
        public Transform faceTarget;
    }

    void Start()
    {
        // IDs of zero or less are not registered.
        if (conversationID > 0) DialogController.S.RegisterPreConversationSetup(this);
    }

    public IEnumerator PreConversationSequence()
    {
        isReady = false;
        GameManager.S.StartCameraCutScene(null);

        var curtain = GUIDisplayManager.S.endCurtain;
        if (fadeFromBlack)
        {
            while (curtain.isFading) yield return null;
            if (!curtain.IsVisible()) yield return GUIDisplayManager.S.endCurtain.DefaultFadeIn();
        }

        while (!HeroManager.S.IsInit()) yield return null;

        // Recreated on every run, so positions from an earlier run are dropped.
        if (resetCharactersAfterConversation)
        {
            _initialCharacterPositions = new Dictionary<CutsceneCharacter, Vector3>();
            _initialCharacterScales = new Dictionary<CutsceneCharacter, Vector3>();
        }

        // Subscribed on each run and removed in OnConversationEnded, so one conversation end
        // handles one run.
        DialogController.S.conversationEndedEvent += OnConversationEnded;

        // End game boss conversation
        if (GameManager.S.GetEndGameResult() == EndGameType.Win)
        {
            DestructWaitingList.S.ClearObject();
            var rm = Singleton<ResourceManager>.Instance;
            if (rm != null)
            {
                rm.DestroyActiveResources();
            }
        }

        foreach (var setup in characterSetups)
        {
            // Heroes are looked up first. NPCs are only tried when no hero matches.
            CutsceneCharacter character = HeroManager.S.GetHero(setup.type);
            if (character == null) character = HeroManager.S.TryGetNPC(setup.type);
            if (character == null)
            {
                Debug.LogWarning(this + ": Could not find " + setup.type);
            }
            else
            {
                if (setup.anchor != null)
                {
                    var monoBehaviour = character as MonoBehaviour;
                    if (resetCharactersAfterConversation)
                    {
                        _initialCharacterPositions.Add(character, monoBehaviour.transform.position);
                        _initialCharacterScales.Add(character, monoBehaviour.transform.localScale);
                    }
                    var hero = character as Hero;
                    if (hero != null)
                    {
                        // Deactivate all followers of the hero
                        hero.RemoveAllFollowers(false);
                        // Followers are removed before moving, so only the hero itself is placed
                        // at the anchor.
                        hero.SetPosition(setup.anchor.position);
                    }
                    else if (monoBehaviour != null)
                    {
                        monoBehaviour.transform.position = setup.anchor.position;
                    }
                }

                if (setup.faceTarget != null) character.FaceTarget(setup.faceTarget);
            }
        }

        // Played only after every character is placed, then the camera is snapped to wherever the
        // sequence left its target.
        DialogController.S.TryPlaySequence(sequencerCommands);

        // Snap camera to final position after applying Sequence.
        CameraManager.S.GetActiveCamera().SnapToPoiPos();

        if (fadeFromBlack) yield return curtain.DefaultFadeOut();
        else while (curtain.isFading) yield return null;
        isReady = true;
    }

    private void OnConversationEnded()
    {
        DialogController.S.conversationEndedEvent -= OnConversationEnded;
        if (resetCharactersAfterConversation)
        {
            // The reset path plays the post-conversation commands itself, after the screen is
            // covered.
            StartCoroutine(DoResetCharacters());
        }
        else
        {
            DialogController.S.TryPlaySequence(postConvoSequencerCommands);
            GameManager.S.FinishCameraCutScene();
        }
    }

    private IEnumerator DoResetCharacters()
    {
        // Covers the screen so that characters can jump back to their recorded positions and
        // scales out of sight.
        yield return GUIDisplayManager.S.endCurtain.DefaultFadeIn();
        DialogController.S.TryPlaySequence(postConvoSequencerCommands);
        foreach (var kvp in _initialCharacterPositions)
        {
            var monoBehaviour = kvp.Key as MonoBehaviour;
            monoBehaviour.transform.position = kvp.Value;
            monoBehaviour.transform.localScale = _initialCharacterScales[kvp.Key];
            if (monoBehaviour is NPC) (monoBehaviour as NPC).ResetAnimationsToStart();
            else if (monoBehaviour is Hero) (monoBehaviour as Hero).StopConvoAnimations();
        }
        _initialCharacterPositions.Clear();
        _initialCharacterScales.Clear();
        var level = LevelManager.S.level;
        foreach (var hero in HeroManager.S.heroes)
        {
            // Every hero, not only the staged ones, is turned to face the level's walk-in
            // direction.
            if (hero.direction != level.walkInDirection) hero.Flip();
        }
        GameManager.S.FinishCameraCutScene();
        // The camera is snapped after the cutscene ends, so the uncovered screen shows its final
        // position.
        CameraManager.S.GetActiveCamera().SnapToPoiPos();
        yield return GUIDisplayManager.S.endCurtain.DefaultFadeOut();
    }
}
