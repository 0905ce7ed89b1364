using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The world map menu: locks the nodes past the save's next level, moves the selection with the UI
/// axis and shows the selected node's texts and reward images. Confirm and Cancel go to the
/// selected node, which returns the node to select next; null leaves the map. Its display settings
/// are handed to the area and level nodes when they are selected or confirmed.
/// </summary>
public class WorldMapOverlay : MonoBehaviour
{
    [Tooltip("Only level nodes are shown and selected; area nodes keep their colour.")]
    public bool levelModeOnly;

    [Header("Areas")]
    public Color unlockedAreaColor = Color.white;
    public Color highlightAreaColor = Color.yellow;

    [Header("Levels")]
    public Material defaultLevelMaterial;
    public Material highlightLevelMaterial;
    public Color unlockedLevelColor = Color.white;
    public Color beatLevelColor = Color.green;
    public Color earnedAllRewardsColor = Color.yellow;

    [Header("Rewards")]
    public Color rewardEarnedColor = Color.white;
    public Color rewardLockedColor = Color.gray;

    [FMODUnity.EventRef]
    public string startLevelSFX;

    [Header("Selected Node")]
    public Text prefixText;
    public Text nameText;
    // Holds at least one image; a level node clones the first for extra rewards.
    public List<Image> rewardImages;

    private AreaMapNode[] _areaNodes;
    private LevelMapNode[] _levelNodes;
    private MapNode _currNode;
    private bool _isStarted;

    void Start()
    {
        // The nodes read the save in their Awake, which runs after this object's first OnEnable.
        _isStarted = true;
        ShowMap();
    }

    void OnEnable()
    {
        if (_isStarted)
        {
            ShowMap();
        }
    }

    void ShowMap()
    {
        _areaNodes = GetComponentsInChildren<AreaMapNode>();
        _levelNodes = GetComponentsInChildren<LevelMapNode>();
        AreaLevelID nextLevel = DataManager.Instance.currentGameData.nextLevel;

        // Nodes past the next level are locked; the next level (its area, unless levels only) is
        // selected first.
        MapNode nextNode = levelModeOnly ? (MapNode)_levelNodes[0] : _areaNodes[0];
        foreach (AreaMapNode area in _areaNodes)
        {
            area.SetIsLocked(area.levelNodeOrder[0].levelID > nextLevel);
            area.SetIsSelected(this, false);
        }
        foreach (LevelMapNode level in _levelNodes)
        {
            level.SetIsLocked(level.levelID > nextLevel);
            level.SetIsSelected(this, false);
            if (level.levelID == nextLevel)
            {
                nextNode = levelModeOnly ? (MapNode)level : level.parentNode;
            }
        }

        _currNode = null;
        Select(nextNode);
    }

    void Update()
    {
        if (_currNode == null)
        {
            return;
        }

        InputManager input = InputManager.S;
        if (input.GetConfirmButtonAnyPlayer())
        {
            Select(_currNode.Confirm(this));
        }
        else if (input.GetCancelButtonAnyPlayer())
        {
            Select(_currNode.Cancel());
        }
        else
        {
            for (int i = 0; i < input.playerCount; i++)
            {
                float step = input.GetPlayerAxisOffset(i).x;
                if (step != 0f)
                {
                    Move(step > 0f ? 1 : -1);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Right steps to the next node, left to the one before, without wrapping: areas through the
    /// map's areas, levels through their area's level order (every level in level-only mode).
    /// </summary>
    void Move(int step)
    {
        MapNode[] nodes;
        if (_currNode is AreaMapNode)
        {
            nodes = _areaNodes;
        }
        else if (levelModeOnly)
        {
            nodes = _levelNodes;
        }
        else
        {
            nodes = ((LevelMapNode)_currNode).parentNode.levelNodeOrder.ToArray();
        }

        int index = System.Array.IndexOf(nodes, _currNode) + step;
        if (index < 0 || index >= nodes.Length)
        {
            return;
        }

        MusicManager ms = MusicManager.S;
        ms.PlayShot(step > 0 ? ms.sfx_cursorDownRight : ms.sfx_cursorUpLeft);
        Select(nodes[index]);
    }

    void Select(MapNode node)
    {
        // Null leaves the map (cancelled, or a level is loading); so does an area in level-only
        // mode, where areas are never selected.
        if (node == null || (levelModeOnly && node is AreaMapNode))
        {
            _currNode = null;
            MenuManager.S.CloseMenu(gameObject);
            return;
        }

        if (_currNode != null)
        {
            _currNode.SetIsSelected(this, false);
        }
        _currNode = node;
        node.SetIsSelected(this, true);

        prefixText.text = node.GetPrefixText();
        nameText.text = node.GetDisplayName();
        LevelMapNode level = node as LevelMapNode;
        if (level != null)
        {
            level.UpdateRewardImages(this, rewardImages);
        }
        else
        {
            foreach (Image image in rewardImages)
            {
                image.gameObject.SetActive(false);
            }
        }
    }
}
