// Stand-in for the Dialogue System's database classes (DialogueDatabase, Conversation, DialogueEntry, Link, Actor): plain data read from JSON.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>A set of actors and conversations; served by Resources.Load from JSON.</summary>
    public class DialogueDatabase : ScriptableObject
    {
        public List<Actor> actors = new List<Actor>();
        public List<Conversation> conversations = new List<Conversation>();

        public Conversation GetConversation(int conversationID)
        {
            return conversations.Find(c => c.id == conversationID);
        }

        public Conversation GetConversation(string conversationTitle)
        {
            return conversations.Find(c => c.Title == conversationTitle);
        }

        public DialogueEntry GetDialogueEntry(int conversationID, int dialogueEntryID)
        {
            Conversation conversation = GetConversation(conversationID);
            return (conversation != null) ? conversation.GetDialogueEntry(dialogueEntryID) : null;
        }

        public Actor GetActor(int actorID)
        {
            return actors.Find(a => a.id == actorID);
        }
    }

    public class Actor
    {
        public int id;
        public bool IsPlayer;
    }

    public class Conversation
    {
        public int id;
        public string Title;
        /// <summary>The first entry is the START entry, which has no text.</summary>
        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();

        public DialogueEntry GetFirstDialogueEntry()
        {
            return (dialogueEntries.Count > 0) ? dialogueEntries[0] : null;
        }

        public DialogueEntry GetDialogueEntry(int dialogueEntryID)
        {
            return dialogueEntries.Find(e => e.id == dialogueEntryID);
        }
    }

    public class DialogueEntry
    {
        public int id;
        public int ActorID;
        public int ConversantID;
        public string DialogueText;
        public string Sequence;
        /// <summary>Lua expression; the entry is only reachable when it is true (empty is true).</summary>
        public string conditionsString;
        /// <summary>Lua code run when the entry is reached.</summary>
        public string userScript;
        public List<Link> outgoingLinks = new List<Link>();
    }

    /// <summary>A link to another entry of the same conversation.</summary>
    public class Link
    {
        public int destinationDialogueID;
    }
}
