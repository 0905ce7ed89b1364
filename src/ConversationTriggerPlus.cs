using UnityEngine;
using PixelCrushers.DialogueSystem;

/// <summary>
/// A conversation trigger that names its conversation by ID and carries a sequence that runs
/// whether or not the conversation is shown: DialogController plays it when the conversation ends
/// or when an intro conversation is skipped, and an enter or exit trigger plays it in place of the
/// conversation while dialogues are disabled.
/// OnStart triggers do not start by themselves: DialogController plays them as the level's intro
/// conversations (RegisterConversationTriggers).
/// </summary>
public class ConversationTriggerPlus : ConversationTrigger
{
    [ConversationID]
    public int conversationID;
    [TextArea(2, 5)]
    public string alwaysRunSequence;

    protected override void Start()
    {
        ResolveConversationTitle();
    }

    protected override void OnEnable()
    {
        ResolveConversationTitle();
        base.OnEnable();
    }

    protected override void OnTriggerEnter2D(Collider2D other)
    {
        if (enabled && trigger == DialogueTriggerEvent.OnTriggerEnter) Fire(other);
    }

    protected override void OnTriggerExit2D(Collider2D other)
    {
        if (enabled && trigger == DialogueTriggerEvent.OnTriggerExit) Fire(other);
    }

    private void Fire(Collider2D other)
    {
        DialogController dialogController = DialogController.S;
        if (dialogController != null && !dialogController.dialoguesEnabled)
        {
            dialogController.TryPlaySequence(alwaysRunSequence);
            return;
        }
        ResolveConversationTitle();
        if (trigger == DialogueTriggerEvent.OnTriggerEnter) base.OnTriggerEnter2D(other);
        else base.OnTriggerExit2D(other);
    }

    /// <summary>
    /// The title is taken from conversationID when it is not set; the ID's database must be loaded
    /// by then.
    /// </summary>
    private void ResolveConversationTitle()
    {
        if (!string.IsNullOrEmpty(conversation) || conversationID <= 0 || DialogueManager.instance == null) return;
        Conversation c = DialogueManager.MasterDatabase.GetConversation(conversationID);
        if (c != null) conversation = c.Title;
    }
}
