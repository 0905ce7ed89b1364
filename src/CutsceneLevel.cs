/*
 * Plays a single dialogue conversation as a cutscene. After the base start, it stops the trigger
 * from firing by itself and hides tower health. A coroutine then runs either the setup sequence or
 * a hero walk-in, waits for loading, and starts the conversation. When a conversation ends, it
 * waits, fades in the end curtain, finishes the cutscene and loads the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class CutsceneLevel : Level
{
    public ConversationTrigger conversationTrigger;
    public PreConversationSetup setup;

    [EventRef]
    public string musicEvent;

    public float startDelay = .5f;
    public float endDelay = .5f;

    protected override void Start ()
    {
        base.Start();
        if (conversationTrigger == null)
        {
            Debug.LogError($"{this} is missing the conversationTrigger");
            return;
        }

        // With the trigger set to None, the coroutine below is the only thing that starts the
        // conversation.
        conversationTrigger.trigger = PixelCrushers.DialogueSystem.DialogueTriggerEvent.None;
        var rui = MenuManager.S.GetTopBarUI();
        rui.towerHealth.SetVisible(false);
        StartCoroutine(DelayStartConversation());
        // Removed in OnDestroy. Any conversation that ends while this level exists starts the
        // scene change.
        DialogController.S.conversationEndedEvent += HandleConversationEnded;
    }

    protected override string GetMusicEvent ()
    {
        if (!string.IsNullOrEmpty(musicEvent))
        {
            return musicEvent;
        }

        return base.GetMusicEvent();
    }

    private void OnDestroy ()
    {
        var dc = DialogController.S;
        // Guards against the dialog controller singleton being null when unsubscribing.
        if (dc != null)
        {
            dc.conversationEndedEvent -= HandleConversationEnded;
        }
    }

    private void HandleConversationEnded ()
    {
        StartCoroutine(DelayLoadNextScene());
    }

    private IEnumerator DelayStartConversation ()
    {
        gameManager.StartCutScene(null);
        Transform[] spawnPositions = null;

        if (setup != null)
        {
            yield return setup.PreConversationSequence();
        }
        else if (charactersWalkIn && LevelManager.S.selectedHero.Length > 0)
        {
            // wait for hero to spawn
            while (heroManager.heroes.Count == 0)
            {
                yield return null;
            }

            // spawnPositions is set only on this walk-in path. Below, that choice selects the
            // walk-in cutscene instead of a plain delay.
            spawnPositions = GetSpawnPositionsForSavePoint(0);
            heroManager.MoveToWalkInStartPositions(spawnPositions, walkInDirection);
            // Heroes are made invisible until the walk-in cutscene plays after loading.
            heroManager.SetColorAllHeroes(Color.clear);
        }

        while (GameManager.S.IsLoadingLevel())
        {
            yield return null;
        }

        if (spawnPositions != null)
        {
            yield return heroManager.DoWalkInCutscene(spawnPositions, walkInDirection);
        }
        else if (startDelay > 0)
        {
            yield return new WaitForSeconds(startDelay);
        }
        else
        {
            // When startDelay is zero or negative, a fixed one-second wait is used instead.
            yield return new WaitForSeconds(1f);
        }

        DialogController.S.DialogSystemController.StartConversation(conversationTrigger.conversation);
    }

    private IEnumerator DelayLoadNextScene ()
    {
        // With the default endDelay of 0.5, this waits 0.6 seconds before the curtain fades in.
        yield return new WaitForSeconds (0.1f + endDelay);
        yield return GUIDisplayManager.S.endCurtain.DefaultFadeIn();

        gameManager.FinishCutScene();
        bool success = GameManager.S.TryLoadNextScene();
        if (!success)
        {
            Debug.Log("failed to load next scene");
        }
    }
}
