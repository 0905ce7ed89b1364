/*
 * Decides from story progress whether caravan objects are shown. A range is open when nextLevel is
 * after showAfterLevel and, unless hideAfterLevel is None, at or before hideAfterLevel. An object
 * is active when any of its ranges is open. Matches and mismatches are logged for debugging.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class VisibilityRange
{
    [AreaLevelID]
    public AreaLevelID showAfterLevel;

    [AreaLevelID]
    public AreaLevelID hideAfterLevel;

    public bool IsVisible (GameData currentGameData)
    {
        // The lower bound is strict and the upper bound inclusive. If nextLevel equals
        // showAfterLevel the object stays hidden; if it equals hideAfterLevel the object is still
        // shown.
        return showAfterLevel < currentGameData.nextLevel && (
                   hideAfterLevel == AreaLevelID.None || currentGameData.nextLevel <= hideAfterLevel);
    }

    public bool IsVisible (AreaLevelID level)
    {
        return showAfterLevel < level && (
                   hideAfterLevel == AreaLevelID.None || level <= hideAfterLevel);
    }
}

public class CaravanObjectVisibility : MonoBehaviour
{
    public List<VisibilityRange> visibilityRanges;

    private void Start ()
    {
        var currentGameData = DataManager.Instance.currentGameData;
        UpdateVisibility(currentGameData);
    }

    public void UpdateVisibility (GameData currentGameData)
    {
        // The object's name is passed as the log prefix, so each update logs its outcome.
        var visible = IsInVisibilityRange(currentGameData, visibilityRanges, name);
        gameObject.SetActive(visible);
    }

    public static bool IsInVisibilityRange (GameData currentGameData, List<VisibilityRange> visibilityRanges, string logPrefix = null)
    {
        // A null or empty list means the object has no restrictions and is shown.
        if (visibilityRanges == null || visibilityRanges.Count == 0)
        {
            return true;
        }

        bool visible = false;
        // Mismatch lines are gathered here and logged only when no range matched.
        var sb = GUIDebugMenuManager.GetStringBuilder();
        foreach (var range in visibilityRanges)
        {
            if (range.IsVisible(currentGameData))
            {
                if (logPrefix != null)
                {
                    GUIDebugMenuManager.LogColor("green", $"{logPrefix}: Found matching visibility range {range.showAfterLevel} - {range.hideAfterLevel}, last unlocked level {currentGameData.nextLevel}");
                }
                visible = true;
                break;
            }

            sb.AppendFormat(
                "\n\trange mismatch: {0} {1} - {2} {3}",
                range.showAfterLevel,
                range.showAfterLevel < currentGameData.nextLevel,
                range.hideAfterLevel,
                currentGameData.nextLevel < range.hideAfterLevel);
        }


        if (!visible && logPrefix != null)
        {
            Debug.Log($"{logPrefix}: Not visible in caravan at this time, last unlocked level {currentGameData.nextLevel}{sb.ToString()}");
        }

        return visible;
    }
}
