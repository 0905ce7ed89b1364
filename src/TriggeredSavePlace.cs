/*
 * Runs a save point as a greeting, then the save/load menu, then a farewell; when no conversation
 * title is found for conversationID it opens the menu alone and re-arms the trigger at once.
 * DoTrigger takes over the dialogue UI's continue action and subscribes to the menu-closed event.
 * Continuing from the greeting opens the menu and hides the dialogue UI, and closing the menu
 * shows the UI again and jumps to the farewell. Continuing from the farewell stops the
 * conversation, removes the override and re-arms the trigger. currEntry is the shared state that
 * tells the continue handler which step it is on.
 */
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TriggeredSavePlace : TriggeredObject
{
    public string levelName;
    public int workshopNumber;

    [ConversationID]
    public int conversationID;

    public enum SavePointEntryID
    {
        None,
        Greeting,
        Farewell,
    }

    /// <summary>
    /// Set only after SetDialogueEntryID finds an entry and a live conversation model, so when
    /// either is missing it keeps its previous value.
    /// </summary>
    private SavePointEntryID currEntry;

    private Dictionary<SavePointEntryID, List<int>> _dialogueEntryVariations;

    public override void DoTrigger()
    {
        base.DoTrigger();

        var dialogController = DialogController.S;
        var conversationTitle = dialogController.TryGetConversationTitle(conversationID);
        if (conversationTitle != null)
        {
            // Installed before the conversation starts, and removed again only in the farewell
            // step.
            dialogController.dialogUI.OverrideContinueFunction(OnConversationContinue);
            MenuManager.S.onMenuClosed += OnMenuClosed;
            dialogController.TryStartConversation(conversationID, conversationTitle);
            // The conversation is started first because SetDialogueEntryID needs
            // DialogueManager.ConversationModel; without a model it only logs a warning.
            SetDialogueEntryID(SavePointEntryID.Greeting);
        }
        else
        {
            MenuManager.S.OpenMenu(MenuType.SaveLoadMenu);
            ResetTrigger();
        }
    }

    private void OnConversationContinue()
    {
        var dialogController = DialogController.S;
        if (currEntry == SavePointEntryID.Greeting)
        {
            MenuManager.S.OpenMenu(MenuType.SaveLoadMenu);
            // The conversation keeps running with its UI hidden while the menu is open, and
            // OnMenuClosed reveals it again.
            dialogController.dialogUI.gameObject.SetActive(false);
        }
        else if (currEntry == SavePointEntryID.Farewell)
        {
            dialogController.DialogSystemController.StopConversation();
            dialogController.dialogUI.ResetContinueOverride();
            ResetTrigger();
        }
    }

    private void OnMenuClosed()
    {
        var dialogController = DialogController.S;
        dialogController.dialogUI.gameObject.SetActive(true);
        SetDialogueEntryID(SavePointEntryID.Farewell);
        MenuManager.S.onMenuClosed -= OnMenuClosed;
        StartCoroutine(DelayEndConversation());
    }

    private IEnumerator DelayEndConversation()
    {
        var dialogController = DialogController.S;

        // disable continue before input delay ends
        dialogController.dialogUI.SetContinueEnabled(false);

        // Continue stays off for initialInputDelay seconds of unscaled time, so the delay still
        // elapses when Time.timeScale is zero; for example, 0.5 s lasts about 30 frames at 60 fps.
        var dialogueCloseDelay = dialogController.initialInputDelay;
        var timeElapsed = 0f;
        while (timeElapsed < dialogueCloseDelay)
        {
            yield return null;
            timeElapsed += Time.unscaledDeltaTime;
        }
        dialogController.dialogUI.SetContinueEnabled(true);
    }

    private void SetDialogueEntryID(SavePointEntryID entryID)
    {
        // With a negative ID nothing is jumped to and currEntry is left unchanged.
        if (conversationID < 0) return; // used for building select dialog

        InitDialogueEntryVariations();
        var entryIdx = GetDialogueEntryVariation(entryID);
        var entry = DialogueManager.MasterDatabase.GetDialogueEntry(conversationID, entryIdx);
        if (entry == null)
        {
            Debug.LogWarning("no dialogue entry for " + conversationID + " " + (int) entryID + ", variation " + entryIdx);
            return;
        }
        if (DialogueManager.ConversationModel == null)
        {
            Debug.LogWarning("ConversationModel is null");
            return;
        }

        currEntry = entryID;
        var state = DialogueManager.ConversationModel.GetState(entry);
        DialogueManager.ConversationController.GotoState(state);
    }

    private void InitDialogueEntryVariations()
    {
        if (_dialogueEntryVariations == null)
        {
            _dialogueEntryVariations = new Dictionary<SavePointEntryID, List<int>>();
        }
        InitDialogueEntryList(SavePointEntryID.Greeting);
        InitDialogueEntryList(SavePointEntryID.Farewell);
    }

    private void InitDialogueEntryList(SavePointEntryID entryID)
    {
        List<int> entries;
        if (!_dialogueEntryVariations.ContainsKey(entryID))
        {
            entries = new List<int>();
            _dialogueEntryVariations.Add(entryID, entries);
        }
        else
        {
            entries = _dialogueEntryVariations[entryID];
        }
        entries.Clear();
        // The enum value doubles as the starting dialogue entry ID: Greeting is 1 and Farewell is
        // 2.
        entries.Add((int)entryID);
        var entry = DialogueManager.MasterDatabase.GetDialogueEntry(conversationID, (int)entryID);
        // Follows only the first outgoing link of each entry; for example, a chain 1 → 7 → 8 → 1
        // yields [1, 7, 8] and stops when an ID repeats, so a looped chain still ends.
        while (entry.outgoingLinks.Count > 0)
        {
            var nextEntryID = entry.outgoingLinks[0].destinationDialogueID;
            if (entries.Contains(nextEntryID)) break;

            entries.Add(nextEntryID);
            entry = DialogueManager.MasterDatabase.GetDialogueEntry(conversationID, nextEntryID);
        };
    }

    private int GetDialogueEntryVariation(SavePointEntryID entryID)
    {
        var entries = _dialogueEntryVariations[entryID];
        // Random.Range with int arguments excludes the upper bound, so each index from 0 to
        // Count-1 can be picked; for [1, 7, 8], each entry has an equal chance.
        var entryIdx = UnityEngine.Random.Range(0, entries.Count);
        return entries[entryIdx];
    }
}
