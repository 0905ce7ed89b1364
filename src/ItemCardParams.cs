using System;
using UnityEngine;

/// <summary>
/// Colours of a shop item card's label and background in its default, selected and locked states.
/// </summary>
[Serializable]
public class ItemCardParams
{
    public Color defaultTextColor = Color.white;
    public Color defaultBgColor = Color.white;
    public Color selectedTextColor = Color.white;
    public Color selectedBgColor = Color.white;
    public Color lockedTextColor = Color.gray;
    public Color lockedBgColor = Color.gray;
}
