// Stand-in for the Dialogue System's conversation classes (IDialogueUI, Subtitle, Response, ConversationModel, ConversationState, ConversationController): walks the entries of a conversation, follows links whose Lua conditions hold, drives the dialogue UI and sends the OnConversation* messages.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// The dialogue UI a conversation controller drives. The UI raises SelectedResponseHandler when
    /// the player picks a response (OnClick) or, with a null response, when the player continues
    /// past the subtitle being shown (OnContinue).
    /// </summary>
    public interface IDialogueUI
    {
        event EventHandler<SelectedResponseEventArgs> SelectedResponseHandler;
        void Open();
        void Close();
        void ShowSubtitle(Subtitle subtitle);
        void HideSubtitle(Subtitle subtitle);
        void ShowResponses(Subtitle subtitle, Response[] responses, float timeout);
        void HideResponses();
        void ShowAlert(string message);
    }

    public class SelectedResponseEventArgs : EventArgs
    {
        /// <summary>The chosen response, or null to continue past the current subtitle.</summary>
        public Response response;

        public SelectedResponseEventArgs(Response response)
        {
            this.response = response;
        }
    }

    public class CharacterInfo
    {
        /// <summary>The actor ID of the database.</summary>
        public int id;

        public CharacterInfo(int id)
        {
            this.id = id;
        }
    }

    public class FormattedText
    {
        public string text;

        static readonly Regex s_varTag = new Regex(@"\[var=([^\]]+)\]");

        /// <summary>Replaces each [var=name] tag with the value of Lua's Variable[name].</summary>
        public static FormattedText Parse(string rawText)
        {
            string text = s_varTag.Replace(rawText ?? string.Empty, m => DialogueLua.GetVariable(m.Groups[1].Value).AsString);
            return new FormattedText { text = text };
        }
    }

    /// <summary>One line of a conversation.</summary>
    public class Subtitle
    {
        public CharacterInfo speakerInfo;
        public CharacterInfo listenerInfo;
        public FormattedText formattedText;
        public string sequence;
        public DialogueEntry dialogueEntry;
    }

    /// <summary>A choice of the response menu, leading to a player entry.</summary>
    public class Response
    {
        public FormattedText formattedText;
        public DialogueEntry destinationEntry;
    }

    /// <summary>What follows an entry: its line, then the player's responses or the next NPC line.</summary>
    public class ConversationState
    {
        public Subtitle subtitle;
        public Response[] pcResponses;
        public Response[] npcResponses;
    }

    /// <summary>The entries of one conversation of the master database.</summary>
    public class ConversationModel
    {
        readonly DialogueDatabase _database;
        readonly Conversation _conversation;

        internal ConversationModel(DialogueDatabase database, Conversation conversation)
        {
            _database = database;
            _conversation = conversation;
        }

        internal ConversationState FirstState { get { return GetState(_conversation.GetFirstDialogueEntry()); } }

        /// <summary>Runs the entry's user script and collects the linked entries whose conditions hold.</summary>
        public ConversationState GetState(DialogueEntry entry)
        {
            if (entry == null) return null;
            Lua.Run(entry.userScript);
            List<Response> pc = new List<Response>();
            List<Response> npc = new List<Response>();
            foreach (Link link in entry.outgoingLinks)
            {
                DialogueEntry dest = _conversation.GetDialogueEntry(link.destinationDialogueID);
                if (dest == null || !Lua.IsTrue(dest.conditionsString)) continue;
                Response response = new Response { formattedText = FormattedText.Parse(dest.DialogueText), destinationEntry = dest };
                Actor actor = _database.GetActor(dest.ActorID);
                if (actor != null && actor.IsPlayer) pc.Add(response); else npc.Add(response);
            }
            Subtitle subtitle = new Subtitle
            {
                speakerInfo = new CharacterInfo(entry.ActorID),
                listenerInfo = new CharacterInfo(entry.ConversantID),
                formattedText = FormattedText.Parse(entry.DialogueText),
                sequence = entry.Sequence,
                dialogueEntry = entry,
            };
            return new ConversationState { subtitle = subtitle, pcResponses = pc.ToArray(), npcResponses = npc.ToArray() };
        }
    }

    /// <summary>
    /// Plays a conversation: each state's sequence runs while its subtitle is shown. A line with text
    /// waits for the UI to continue; a line without text ends when its sequence ends. Then the
    /// player's responses are offered, or the first NPC line is followed, or the conversation ends.
    /// </summary>
    public class ConversationController
    {
        readonly DialogueSystemController _owner;
        readonly IDialogueUI _ui;
        readonly Transform _actor;
        readonly Transform _conversant;
        ConversationState _state;
        Sequencer _sequencer;
        bool _waitingForContinue;
        bool _showingResponses;
        bool _closed;

        internal ConversationModel model;

        internal ConversationController(DialogueSystemController owner, ConversationModel model, Transform actor, Transform conversant)
        {
            _owner = owner;
            this.model = model;
            _ui = owner.DialogueUI;
            _actor = actor;
            _conversant = conversant;
        }

        internal void Start()
        {
            _ui.SelectedResponseHandler += OnSelectedResponse;
            _ui.Open();
            Send("OnConversationStart", _actor != null ? _actor : _owner.transform);
            if (_closed) return;
            GotoState(model.FirstState);
        }

        public void GotoState(ConversationState state)
        {
            if (_closed) return;
            EndCurrentState();
            _state = state;
            if (state == null)
            {
                Close();
                return;
            }
            Send("OnConversationLine", state.subtitle);
            if (_closed || _state != state) return;
            bool hasText = !string.IsNullOrEmpty(state.subtitle.formattedText.text);
            if (hasText)
            {
                _waitingForContinue = true;
                _ui.ShowSubtitle(state.subtitle);
            }
            _sequencer = _owner.PlaySequence(state.subtitle.sequence, () => OnSequenceEnd(state));
        }

        void OnSequenceEnd(ConversationState state)
        {
            _sequencer = null;
            if (_state == state && !_waitingForContinue && !_showingResponses) FollowResponses();
        }

        void OnSelectedResponse(object sender, SelectedResponseEventArgs e)
        {
            if (_closed || _state == null) return;
            if (e.response == null)
            {
                if (!_waitingForContinue) return;
                EndCurrentState();
                FollowResponses();
            }
            else if (_showingResponses)
            {
                GotoState(model.GetState(e.response.destinationEntry));
            }
        }

        void FollowResponses()
        {
            ConversationState state = _state;
            if (state.pcResponses.Length > 0)
            {
                _showingResponses = true;
                Send("OnConversationResponseMenu", state.pcResponses);
                if (_closed || _state != state) return;
                _ui.ShowResponses(state.subtitle, state.pcResponses, 0);
            }
            else if (state.npcResponses.Length > 0)
            {
                GotoState(model.GetState(state.npcResponses[0].destinationEntry));
            }
            else
            {
                GotoState(null);
            }
        }

        /// <summary>Stops the state's sequence and hides its subtitle or response menu.</summary>
        void EndCurrentState()
        {
            if (_sequencer != null)
            {
                Sequencer sequencer = _sequencer;
                _sequencer = null;
                sequencer.Stop();
            }
            if (_waitingForContinue)
            {
                _waitingForContinue = false;
                _ui.HideSubtitle(_state.subtitle);
            }
            if (_showingResponses)
            {
                _showingResponses = false;
                _ui.HideResponses();
            }
        }

        internal void Close()
        {
            if (_closed) return;
            EndCurrentState();
            _closed = true;
            _ui.SelectedResponseHandler -= OnSelectedResponse;
            _ui.Close();
            _owner.OnControllerClosed(this);
            Send("OnConversationEnd", _actor != null ? _actor : _owner.transform);
        }

        /// <summary>Sends a message to the dialogue manager's object and to the participants.</summary>
        void Send(string message, object arg)
        {
            List<GameObject> targets = new List<GameObject> { _owner.gameObject };
            if (_actor != null && !targets.Contains(_actor.gameObject)) targets.Add(_actor.gameObject);
            if (_conversant != null && !targets.Contains(_conversant.gameObject)) targets.Add(_conversant.gameObject);
            foreach (GameObject target in targets)
            {
                if (target != null) target.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
