/*
 * A base asset for inventory entries that holds an id, localization keys, a sprite and a hidden
 * flag. GetDisplayName looks up nameTextID through DialogController when it is set and otherwise
 * falls back to displayName. GetEditorName falls back to the concrete type's name.
 */
using UnityEngine;

public abstract class InventoryItem : ScriptableObject
{
    /// <summary>
    /// The reserved id value that means no item.
    /// </summary>
    public const short noID = 0;
    [ValidateID]
    public short id;
    [HideInInspector]
    public string displayName;
    [LocalizedTextID]
    public string nameTextID;
    [LocalizedTextID]
    public string descriptionTextID;
    public Sprite sprite;
    public bool hidden = false;

    public virtual string GetEditorName()
    {
        if (string.IsNullOrEmpty(displayName))
        {
            return this.GetType().ToString();
        }
        return displayName;
    }

    public string GetDisplayName()
    {
        if (string.IsNullOrEmpty(nameTextID))
        {
            return displayName;
        }
        return DialogController.S.GetLocalizedText(nameTextID);
    }

    public string GetDescription()
    {
        return DialogController.S.GetLocalizedText(descriptionTextID);
    }
}
