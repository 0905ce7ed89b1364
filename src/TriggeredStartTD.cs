/*
 * Starts tower defense with StartTowerDefense(0). It starts at once when conversationID is not
 * positive or dialogues are off; otherwise it waits for a conversation that leaves the Lua
 * response true, and any other response re-arms the trigger.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class TriggeredStartTD : TriggeredObject
{
    [ConversationID]
    public int conversationID;

    public override void DoTrigger()
    {
        base.DoTrigger();

        if (conversationID > 0 && DialogController.S.dialoguesEnabled)
        {
            DialogueLua.SetVariable("response", "none");
            DialogController.S.TryStartConversation(conversationID);
            DialogController.S.conversationEndedEvent += OnConversationEnded;
        }
        else
        {
            EnemyLevelManager.S.StartTowerDefense(0);
        }
    }

    private void OnConversationEnded()
    {
        DialogController.S.conversationEndedEvent -= OnConversationEnded;
        // The handler removes itself, so it runs once per conversation.
        if (DialogueLua.GetVariable("response").AsBool)
        {
            EnemyLevelManager.S.StartTowerDefense(0);
        }
        else
        {
            ResetTrigger();
        }
    }
}
