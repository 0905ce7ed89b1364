/*
 * Represents one playable level on the world map. Awake resolves the level's data from levelID and
 * reads the current save to decide whether the level is beaten and whether every reward was
 * earned. Those two flags drive the sprite color in SetIsSelected and the reward icons in
 * UpdateRewardImages. Confirm starts the level through GameManager unless it is locked, and Cancel
 * returns the parent area node so selection climbs back up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelMapNode : MapNode
{
    [AreaLevelID]
    public AreaLevelID levelID;
    public AreaMapNode parentNode;

    private AreaLevelData.LevelData _levelData;
    private bool _isBeaten;
    private bool _earnedAllRewards;

    void Awake()
    {
        AreaLevelData areaData = DataManager.Instance.areaLevelData;

        _levelData = areaData.GetLevelDataFromAreaLevelID(levelID);

        // Initial display.
        GameData gameData = DataManager.Instance.currentGameData;
        // A level counts as beaten when its ID compares below the save's nextLevel. Both flags are
        // read only once, here, so later changes to the save are not reflected.
        _isBeaten = (levelID < gameData.nextLevel);

        if (_isBeaten && _levelData.rewards != null)
        {
            LevelSaveData levelData = gameData.GetLevelSaveData(levelID);
            if (levelData != null && levelData.rewardsEarned != null)
            {
                // All rewards count as earned only when the saved earned list is as long as the
                // level's reward list, for example 3 of 3. With no save entry the flag stays
                // false.
                _earnedAllRewards = levelData.rewardsEarned.Count == _levelData.rewards.Count;
            }
        }
    }

    public override void SetIsSelected(WorldMapOverlay settings, bool isSelected)
    {
        // Locked levels keep whatever material and color they already have.
        if (_isLocked)
        {
            return;
        }

        visual.sharedMaterial = isSelected ? settings.highlightLevelMaterial : settings.defaultLevelMaterial;
        if (_isBeaten)
        {
            visual.color = _earnedAllRewards ? settings.earnedAllRewardsColor : settings.beatLevelColor;
        }
        else
        {
            visual.color = settings.unlockedLevelColor;
        }
    }

    public override string GetDisplayName()
    {
        if (_levelData != null)
        {
            // Falls back to the raw levelName when no text ID is set.
            return string.IsNullOrEmpty(_levelData.nameTextID) ? _levelData.levelName : DialogController.S.GetLocalizedText(_levelData.nameTextID);
        }

        return null;
    }

    public override string GetPrefixText()
    {
        if (parentNode != null)
        {
            // IDs are zero-based, so areaIndex 0 and levelIndex 2 give the area name followed by "
            // 1.3".
            return parentNode.GetDisplayName() + " " + (levelID.areaIndex + 1) + "." + (levelID.levelIndex + 1);
        }

        return null;
    }

    /// <summary>
    /// Shows one icon per reward of a beaten level and hides every other icon. Each icon is colored
    /// by whether that reward's metric is in the saved earned list. When there are fewer images
    /// than rewards, images[0] is cloned under the same parent and the clone is appended to the
    /// caller's list, so the list grows and is reused on later calls; in that case the list must
    /// hold at least one image.
    /// </summary>
    public void UpdateRewardImages(WorldMapOverlay settings, List<Image> images)
    {
        if (_isBeaten && _levelData.rewards != null)
        {
            LevelSaveData levelData = DataManager.Instance.currentGameData.GetLevelSaveData(levelID);

            int numRewards = _levelData.rewards.Count;
            for (int i = 0; i < numRewards; i++)
            {
                Image image;

                // Initial display.
                if (i < images.Count)
                {
                    image = images[i];
                }
                else
                {
                    // Duplicate icons.
                    GameObject copy = images[0].gameObject;
                    GameObject instance = Instantiate(copy);
                    instance.transform.SetParent(copy.transform.parent, false);
                    image = instance.GetComponent<Image>();

                    images.Add(image);
                }

                RewardData reward = _levelData.rewards[i];
                bool earned = levelData != null && levelData.rewardsEarned != null && levelData.rewardsEarned.Contains(reward.metric);
                image.color = earned ? settings.rewardEarnedColor : settings.rewardLockedColor;
                image.gameObject.SetActive(true);
            }

            // Hide images that are not used anymore.
            for (int i = numRewards; i < images.Count; i++)
            {
                Image image = images[i];
                image.gameObject.SetActive(false);
            }
        }
        else
        {
            // Hide all reward images if level is locked.
            foreach (Image image in images)
            {
                image.gameObject.SetActive(false);
            }
        }
    }

    public override MapNode Confirm(WorldMapOverlay settings)
    {
        MusicManager musicManager = MusicManager.S;

        // Don't do anything if level is locked.
        if (_isLocked)
        {
            UnityEngine.Debug.Log("Can't load: level is locked");
            musicManager.PlayShot(musicManager.sfx_invalid);
            return this;
        }

        // Play the level.
        UnityEngine.Debug.Log("Load scene " + _levelData.levelName);
        musicManager.PlayShot(settings.startLevelSFX);
        GameManager gm = GameManager.S;
        if (gm != null)
        {
            gm.LoadNextLevelFromCaravan(levelID, _levelData);
        }
        else
        {
            UnityEngine.Debug.LogWarning("GameManager is null; can't load " + _levelData.levelName);
        }

        return null;
    }

    public override MapNode Cancel()
    {
        MusicManager musicManager = MusicManager.S;

        // Move back to the parent (area) node.
        musicManager.PlayShot(musicManager.sfx_subBack);
        return parentNode;
    }
}
