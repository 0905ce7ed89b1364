using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using PixelCrushers.DialogueSystem;

//Helper for ShopUI. Handles dialogue entry selection and displaying.
public class ShopDialogueHelper
{

    private ShopUI _shopUI;

    private int _conversationID = -1;
    private bool _isDatabaseAdded = false;
    private ShopDialogueEntryID _entryID = ShopDialogueEntryID.None;

    private string _textHighlightColorHex;
    private Dictionary<ShopDialogueEntryID, List<int>> _dialogueEntryVariations;


    public ShopDialogueHelper(ShopUI shopUI, Color textHighlightColor)
    {
        _shopUI = shopUI;
        // Each channel is scaled to 0-255 and truncated, e.g. r=1, g=0.5, b=0 gives "#FF7F00".
        string colorHex = string.Format("#{0:X2}{1:X2}{2:X2}",
           (int)(255 * textHighlightColor.r),
           (int)(255 * textHighlightColor.g),
           (int)(255 * textHighlightColor.b));

        _textHighlightColorHex = colorHex;
    }

    public ShopDialogueEntryID entryID
    {
        get { return _entryID; }
    }


    public IEnumerator StartConversation(DialogueDatabase dialogueDatabase, int conversationID)
    {
        _conversationID = conversationID;
        _entryID = ShopDialogueEntryID.None;

        while (DialogController.S == null)
        {
            // Waits for DialogController to exist before any dialogue call.
            yield return null;
        }

        if (!_isDatabaseAdded)
        {
            // The database is added only once per helper; the extra frame lets it register before
            // the conversation starts.
            DialogueManager.AddDatabase(dialogueDatabase);
            _isDatabaseAdded = true;
            yield return null;
        }

        //Start conversation.
        DialogController dialogController = DialogController.S;
        dialogController.TryStartConversation(conversationID);

        //Don't allow skipping to the end of the greeting.
        dialogController.dialogUI.SetContinueEnabled(false);
    
        // One frame passes so the conversation is running before entries are read from the master
        // database.
        yield return null;

        //Pre-generate shuffled variations list for each entry.
        InitDialogueEntryVariations();

        SetDialogueEntryID(ShopDialogueEntryID.Greeting);

        // Bottom bar options turn on only after the greeting has been set.
        _shopUI.bottomBarOptions.enabled = true;
    }

    public void EndConversation()
    {
        DialogController dCont = DialogController.S;

        if (dCont != null)
        {
            dCont.DialogSystemController.StopConversation();
            dCont.dialogUI.SetContinueEnabled(true);
        }
    }

    private void InitDialogueEntryVariations()
    {
        if (_dialogueEntryVariations == null)
        {
            _dialogueEntryVariations = new Dictionary<ShopDialogueEntryID, List<int>>();
        }

        InitDialogueEntryList(ShopDialogueEntryID.Greeting);

        InitDialogueEntryList(ShopDialogueEntryID.PurchaseConfirm);

        InitDialogueEntryList(ShopDialogueEntryID.Thanks);

        InitDialogueEntryList(ShopDialogueEntryID.Goodbye);

        InitDialogueEntryList(ShopDialogueEntryID.NotEnoughChip);

        InitDialogueEntryList(ShopDialogueEntryID.Locked);

        InitDialogueEntryList(ShopDialogueEntryID.AlreadyOwned);
    }

    private void InitDialogueEntryList(ShopDialogueEntryID entryID)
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

        // Rebuilt on every conversation start so a changed database is not mixed with old ids.
        entries.Clear();
        entries.Add((int)entryID);

        DialogueEntry entry = DialogueManager.MasterDatabase.GetDialogueEntry(_conversationID, (int)entryID);

        // Follows only the first outgoing link of each entry, e.g. 5 -> 12 -> 13 gives variations
        // [5, 12, 13].
        while (entry != null && entry.outgoingLinks.Count > 0)
        {
            int linkID = entry.outgoingLinks[0].destinationDialogueID;
            
            //If the text chain starts looping, break.
            if (entries.Contains(linkID))
            {
                break;
            }

            entries.Add(linkID);

            entry = DialogueManager.MasterDatabase.GetDialogueEntry(_conversationID, linkID);
        }
    }

    private int GetDialogueEntryVariation(ShopDialogueEntryID entryID)
    {
        List<int> entries = _dialogueEntryVariations[entryID];

        // Picks each variation with equal chance; the upper bound of Range is exclusive.
        int randomIndex = UnityEngine.Random.Range(0, entries.Count);
        return entries[randomIndex];
    }

    //Useful for hiding dialogue when displaying bottom item description.
    public void SetDialogueVisible(bool visible)
    {
        // A negative id means no conversation is running, including after Goodbye.
        if (_conversationID < 0)
        {
            return;
        }

        if (!visible)
        {
            //Having something called after this might mean we want to show speechbubble anyway; if not, initial greeting won't play
            _entryID = ShopDialogueEntryID.None;
        }

        AegisDialogueUI dialogUI = DialogController.S.dialogUI;
        dialogUI.SetSpeechBubbleVisible(visible);
    }

    public void SetDialogueText(string name, string line)
    {
        if (_conversationID < 0)
        {
            return;
        }

        // Reset so the next SetDialogueEntryID is not skipped as a repeat.
        _entryID = ShopDialogueEntryID.None;

        AegisDialogueUI dialogUI = DialogController.S.dialogUI;
        dialogUI.dialogue.npcSubtitle.portraitName.text = name;
        dialogUI.dialogue.npcSubtitle.line.text = line;

        //Hacky and recalcs every time, but can change highlight hexstring in the future
        dialogUI.ApplySubtitleTextFormatting(dialogUI.dialogue.npcSubtitle);
    }

    //WARNING:
    //  Make sure setting up dynamic lua string replacements (item name etc) BEFORE calling this
    public void SetDialogueEntryID(ShopDialogueEntryID entryID)
    {
        if (_conversationID < 0)
        {
            return;
        }

        //Don't repeat other ShopDialogueEntries. Suspect this may also help prevent the sfx from being weird-looped.
        if (_entryID == entryID)
        {
            return;
        }

        int variationID = GetDialogueEntryVariation(entryID);
        DialogueEntry nextEntry = DialogueManager.MasterDatabase.GetDialogueEntry(_conversationID, variationID);

        if (nextEntry == null)
        {
            Debug.LogWarning("no dialogue entry for " + _conversationID + " " + (int)entryID + ", variation " + variationID);
            return;
        }

        if (DialogueManager.ConversationModel == null)
        {
            Debug.LogWarning("ConversationModel is null");
            return;
        }

        // Set only after both lookups succeed, so a failed attempt can be retried.
        _entryID = entryID;

        // Hiding the description also makes the speech bubble visible again.
        _shopUI.shopItemMenu.HideItemDescription();

        //Moves to that corresponding node
        ConversationState state = DialogueManager.ConversationModel.GetState(nextEntry);
        DialogueManager.ConversationController.GotoState(state);

        //Don't let player skip through dialogue tree
        DialogController.S.dialogUI.SetContinueEnabled(false);

        //Not waiting or returning until conversation is "over" in practice
        if (entryID == ShopDialogueEntryID.Goodbye)
        {
            // Later calls do nothing until StartConversation sets a new id.
            _conversationID = -1;
        }
    }

    //Convenience method for when you have substring replacements
    public void SetDialogueEntryID(ShopDialogueEntryID entryID, Dictionary<string, string> stringReplacements)
    {
        // The Lua variables are only set while a conversation is active.
        if (!DialogueManager.IsConversationActive || _conversationID < 0)
        {
            Debug.LogWarning("SetDialogueEntryID: conversation not active");
            return;
        }

        foreach (string s in stringReplacements.Keys)
        {
            // Each value is wrapped in the highlight color before the line that uses it is shown.
            DialogueLua.SetVariable(s,
                "<color=" + _textHighlightColorHex + ">" + stringReplacements[s] + "</color>"
            );
        }

        SetDialogueEntryID(entryID);
    }

} //end ShopDialogueHelper
