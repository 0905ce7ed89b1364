// Stand-in for the Dialogue System's scene components and text table (ConversationTrigger, DialogueTriggerEvent, Usable, ExtraDatabases, LocalizeUIText, LocalizedTextTable).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    public enum DialogueTriggerEvent
    {
        None = 0,
        OnTriggerEnter = 8,
        OnStart = 16,
        OnEnable = 64,
        OnTriggerExit = 128,
    }

    /// <summary>Starts its conversation on the chosen event, with this object as conversant.</summary>
    public class ConversationTrigger : MonoBehaviour
    {
        public DialogueTriggerEvent trigger = DialogueTriggerEvent.None;
        public string conversation;

        protected virtual void Start()
        {
            if (trigger == DialogueTriggerEvent.OnStart) TryStart(null);
        }

        protected virtual void OnEnable()
        {
            if (trigger == DialogueTriggerEvent.OnEnable) TryStart(null);
        }

        protected virtual void OnTriggerEnter2D(Collider2D other)
        {
            if (enabled && trigger == DialogueTriggerEvent.OnTriggerEnter) TryStart(other.transform);
        }

        protected virtual void OnTriggerExit2D(Collider2D other)
        {
            if (enabled && trigger == DialogueTriggerEvent.OnTriggerExit) TryStart(other.transform);
        }

        void TryStart(Transform actor)
        {
            DialogueSystemController controller = DialogueManager.instance;
            if (controller == null || string.IsNullOrEmpty(conversation)) return;
            controller.StartConversation(conversation, actor, transform);
        }
    }

    public class Usable : MonoBehaviour
    {
    }

    /// <summary>Adds its databases to the master database when it starts.</summary>
    public class ExtraDatabases : MonoBehaviour
    {
        public List<DialogueDatabase> databases = new List<DialogueDatabase>();

        void Start()
        {
            foreach (DialogueDatabase database in databases) DialogueManager.AddDatabase(database);
        }
    }

    /// <summary>
    /// Texts by field name and language; the first language is the default, used when the current
    /// language has no value.
    /// </summary>
    public class LocalizedTextTable : ScriptableObject
    {
        public List<string> languages = new List<string>();
        public List<Field> fields = new List<Field>();

        public class Field
        {
            public string name;
            public List<string> values = new List<string>();
        }

        public bool ContainsField(string fieldName)
        {
            return fields.Exists(f => f.name == fieldName);
        }

        public string this[string fieldName]
        {
            get
            {
                Field field = fields.Find(f => f.name == fieldName);
                if (field == null) return null;
                DialogueSystemController controller = DialogueManager.instance;
                string language = (controller != null) ? controller.displaySettings.localizationSettings.language : null;
                int index = languages.IndexOf(language);
                if (index >= 0 && index < field.values.Count && !string.IsNullOrEmpty(field.values[index])) return field.values[index];
                return (field.values.Count > 0) ? field.values[0] : null;
            }
        }
    }

    /// <summary>Sets the Text on its object to the localized text of fieldName (by default the Text's own first string).</summary>
    public class LocalizeUIText : MonoBehaviour
    {
        public LocalizedTextTable localizedTextTable;
        public string fieldName;

        protected virtual void Start()
        {
            LocalizeText();
        }

        public virtual void LocalizeText()
        {
            Text text = GetComponent<Text>();
            LocalizedTextTable table = (localizedTextTable != null) ? localizedTextTable : DialogueManager.DisplaySettings.localizationSettings.localizedText;
            if (text == null || table == null) return;
            if (string.IsNullOrEmpty(fieldName)) fieldName = text.text;
            if (table.ContainsField(fieldName)) text.text = table[fieldName];
        }
    }
}
