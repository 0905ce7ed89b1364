using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Localizes several Text components at once, each with its own text ID. An entry with no text
/// ID uses its Text's own first string as the ID, as LocalizeUIText does; a text ID missing from
/// the table leaves the text as it is.
/// </summary>
public class LocalizeUITextMulti : MonoBehaviour
{
    [Serializable]
    public class Entry
    {
        public Text text;
        [LocalizedTextID]
        public string fieldName;
    }

    public LocalizedTextTable localizedTextTable;
    public List<Entry> entries = new List<Entry>();

    void Start()
    {
        LocalizeText();
    }

    public void LocalizeText()
    {
        LocalizedTextTable table = (localizedTextTable != null) ? localizedTextTable : DialogueManager.DisplaySettings.localizationSettings.localizedText;
        if (table == null) return;
        foreach (Entry entry in entries)
        {
            if (entry.text == null) continue;
            if (string.IsNullOrEmpty(entry.fieldName)) entry.fieldName = entry.text.text;
            entry.text.font = DialogController.S.GetFontForText(entry.text.font);
            if (table.ContainsField(entry.fieldName)) entry.text.text = table[entry.fieldName];
        }
    }
}
