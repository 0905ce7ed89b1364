// Stand-in for the Dialogue System's DialogueManager, DialogueSystemController, DatabaseManager and DisplaySettings: a master database, one active conversation, sequences and the language setting.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DisplaySettings
    {
        public LocalizationSettings localizationSettings = new LocalizationSettings();

        public class LocalizationSettings
        {
            public string language;
            public LocalizedTextTable localizedText;
        }
    }

    /// <summary>Merges the loaded databases into one master database.</summary>
    public class DatabaseManager
    {
        readonly List<DialogueDatabase> _loaded = new List<DialogueDatabase>();

        public DialogueDatabase MasterDatabase { get; private set; }

        public DatabaseManager()
        {
            MasterDatabase = ScriptableObject.CreateInstance<DialogueDatabase>();
        }

        /// <summary>A database already added is not added again.</summary>
        public void Add(DialogueDatabase database)
        {
            if (database == null || _loaded.Contains(database)) return;
            _loaded.Add(database);
            MasterDatabase.actors.AddRange(database.actors);
            MasterDatabase.conversations.AddRange(database.conversations);
        }
    }

    /// <summary>The component on the dialogue manager object; conversation messages go to its object.</summary>
    public class DialogueSystemController : MonoBehaviour
    {
        public DialogueDatabase initialDatabase;
        public DisplaySettings displaySettings = new DisplaySettings();

        DatabaseManager _databaseManager;
        ConversationController _conversationController;

        public IDialogueUI DialogueUI { get; set; }
        public string LastConversationStarted { get; private set; }
        public int LastConversationID { get; private set; }
        public bool IsConversationActive { get { return _conversationController != null; } }
        public ConversationController ConversationController { get { return _conversationController; } }
        public ConversationModel ConversationModel { get { return (_conversationController != null) ? _conversationController.model : null; } }

        /// <summary>Created on first use with the initial database in it.</summary>
        public DatabaseManager DatabaseManager
        {
            get
            {
                if (_databaseManager == null)
                {
                    _databaseManager = new DatabaseManager();
                    _databaseManager.Add(initialDatabase);
                }
                return _databaseManager;
            }
        }

        public DialogueDatabase MasterDatabase { get { return DatabaseManager.MasterDatabase; } }

        /// <summary>Only one dialogue manager lives: a later one destroys its own object.</summary>
        void Awake()
        {
            // Here a later controller always destroys its own object; the Dialogue System does so
            // only when its allowOnlyOneInstance option is set.
            if (DialogueManager.s_instance != null && DialogueManager.s_instance != this)
            {
                Destroy(gameObject);
                return;
            }
            DialogueManager.s_instance = this;
            Lua.Reset();
        }

        public void AddDatabase(DialogueDatabase database)
        {
            DatabaseManager.Add(database);
        }

        public void SetLanguage(string language)
        {
            // This only stores the name. The Dialogue System also makes it the current
            // localization language, so localized text switches to it.
            displaySettings.localizationSettings.language = language;
        }

        /// <summary>Only one conversation plays at a time; a second start is refused with a warning.</summary>
        public void StartConversation(string title, Transform actor = null, Transform conversant = null)
        {
            if (IsConversationActive)
            {
                Debug.LogWarning("Dialogue System: another conversation is active; not starting '" + title + "'");
                return;
            }
            Conversation conversation = MasterDatabase.GetConversation(title);
            if (conversation == null)
            {
                Debug.LogWarning("Dialogue System: conversation '" + title + "' not found in the master database");
                return;
            }
            LastConversationStarted = title;
            LastConversationID = conversation.id;
            _conversationController = new ConversationController(this, new ConversationModel(MasterDatabase, conversation), actor, conversant);
            _conversationController.Start();
        }

        public void StopConversation()
        {
            if (_conversationController != null) _conversationController.Close();
        }

        internal void OnControllerClosed(ConversationController controller)
        {
            if (_conversationController == controller) _conversationController = null;
        }

        /// <summary>
        /// This returns nothing, while the Dialogue System's PlaySequence returns the Sequencer it
        /// starts.
        /// </summary>
        public void PlaySequence(string sequence)
        {
            PlaySequence(sequence, null);
        }

        /// <summary>Each sequence gets its own Sequencer component, removed when the sequence ends.</summary>
        internal Sequencer PlaySequence(string sequence, Action onFinished)
        {
            Sequencer sequencer = gameObject.AddComponent<Sequencer>();
            sequencer.Play(sequence, onFinished);
            return sequencer;
        }

        public void ShowAlert(string message)
        {
            DialogueUI.ShowAlert(message);
        }
    }

    /// <summary>Static access to the scene's DialogueSystemController.</summary>
    public static class DialogueManager
    {
        internal static DialogueSystemController s_instance;

        public static DialogueSystemController instance
        {
            get
            {
                if (s_instance == null) s_instance = UnityEngine.Object.FindObjectOfType<DialogueSystemController>();
                return s_instance;
            }
        }

        public static DisplaySettings DisplaySettings { get { return instance.displaySettings; } }
        public static DatabaseManager DatabaseManager { get { return instance.DatabaseManager; } }
        public static DialogueDatabase MasterDatabase { get { return instance.MasterDatabase; } }
        public static bool IsConversationActive { get { return instance != null && instance.IsConversationActive; } }
        public static ConversationModel ConversationModel { get { return instance.ConversationModel; } }
        public static ConversationController ConversationController { get { return instance.ConversationController; } }

        public static void AddDatabase(DialogueDatabase database) { instance.AddDatabase(database); }
        public static void SetLanguage(string language) { instance.SetLanguage(language); }
        public static void PlaySequence(string sequence) { instance.PlaySequence(sequence); }
        public static void ShowAlert(string message) { instance.ShowAlert(message); }
    }
}
