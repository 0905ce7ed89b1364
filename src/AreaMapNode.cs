/*
 * Represents one area on the world map, built from its ordered level nodes. Awake takes the area
 * index from the first level node's ID and looks up that area's data, which supplies the localized
 * display name. Selecting tints the sprite. Confirm moves selection into the first level unless
 * the area is locked, and Cancel plays the back sound and returns null.
 */
using System.Collections.Generic;

public class AreaMapNode : MapNode
{
    public List<LevelMapNode> levelNodeOrder;

    protected AreaLevelData.AreaData _areaData;
    protected int _areaIndex = -1;

    public int areaIndex
    {
        get { return _areaIndex; }
    }

    void Awake()
    {
        // levelNodeOrder must hold at least one node, and its first entry decides which area this
        // node stands for.
        LevelMapNode levelNode = levelNodeOrder[0];
        _areaIndex = levelNode.levelID.areaIndex;

        List<AreaLevelData.AreaData> areaDatas = DataManager.Instance.areaLevelData.areaDatas;
        // An index past the end of areaDatas leaves _areaData null, so GetDisplayName then returns
        // null.
        _areaData = (_areaIndex < areaDatas.Count) ? areaDatas[_areaIndex] : null;
    }

    public override void SetIsSelected(WorldMapOverlay settings, bool isSelected)
    {
        if (settings.levelModeOnly)
        {
            return;
        }

        if (isSelected)
        {
            visual.color = settings.highlightAreaColor;
        }
        else
        {
            visual.color = settings.unlockedAreaColor;
        }
    }

    public override string GetDisplayName()
    {
        return _areaData != null ? DialogController.S.GetLocalizedText(_areaData.nameTextID) : null;
    }

    public override MapNode Confirm(WorldMapOverlay settings)
    {
        MusicManager musicManager = MusicManager.S;

        // Don't do anything if area is locked.
        if (_isLocked)
        {
            UnityEngine.Debug.Log("Area is locked");
            musicManager.PlayShot(musicManager.sfx_invalid);
            return this;
        }

        // Auto-select first level in age.
        musicManager.PlayShot(musicManager.sfx_confirm);
        return levelNodeOrder[0];
    }

    public override MapNode Cancel()
    {
        MusicManager musicManager = MusicManager.S;
        musicManager.PlayShot(musicManager.sfx_back);
        return null;
    }
}
