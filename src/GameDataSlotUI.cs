/*
 * Fills one save-slot card of the load menu from a GameData and recolours it for selection.
 * InitGameData first resets the card to the unselected look through SetSelected, then writes the
 * slot number, title, play time, difficulty and heart count, using placeholder text when the slot
 * has no data. SetSelected swaps the panel, backdrop, icon and label colours between the menu's
 * default and highlight values. Its first call records the backdrop's own colour so that
 * deselecting can restore it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI class for display a GameData in a slot of the LoadGameMenu.
/// </summary>
public class GameDataSlotUI : MonoBehaviour
{
    public Text titleLabel;
    public Text timeLabel;
    public Text difficultyLabel;
    public Text gameNumber;
    public Image panel;
    public Image cardIcon;
    public Image cardBackdrop;
    public Transform heartsParent;

    private bool _isEmpty;
    private bool _backdropColorCaptured;
    private Color _backdropColorDefault;

    public bool isEmpty
    {
        get { return _isEmpty; }
    }

    public void InitGameData(MenuLoadGame menu, GameData gameData, MenuLoadGame.Mode mode, int gameIndex)
    {
        SetSelected(menu, false);

        // Slots are shown 1-based, so gameIndex 0 displays "1".
        gameNumber.text = (gameIndex + 1).ToString();

        int heartCount = 1;

        // A null GameData and one flagged empty are treated alike, and isEmpty exposes the result
        // to callers.
        _isEmpty = gameData == null || gameData.isEmpty;

        if (_isEmpty)
        {
            // In Load mode an empty slot offers to start a new game; in any other mode it simply
            // reads Empty.
            titleLabel.text = mode == MenuLoadGame.Mode.Load ? "New Game" : "Empty";
            timeLabel.text = "--:--";
            difficultyLabel.text = string.Empty;
        }
        else
        {
            titleLabel.text = gameData.GetLevelDisplayName();
            timeLabel.text = DataManager.GetFormattedTimeString(gameData.gameTime);
            difficultyLabel.text = DataManager.Instance.GetDifficultyDisplayName(gameData.gameDifficulty);
            heartCount = gameData.totalHearts;
        }

        // Make the hearts.
        if (heartsParent != null && heartsParent.gameObject.activeSelf)
        {
            int childCount = heartsParent.childCount;
            // Child 0 is never toggled and is the template for new hearts, so at least one child
            // must exist and it always counts as the first heart. Example: 3 children and
            // heartCount 5 leave children 1 and 2 active and clone two more, giving 5; heartCount
            // 2 shows child 1 and hides child 2.
            var emptyObject = heartsParent.GetChild(0).gameObject;

            for (int curIndex = 1;
                curIndex < childCount;
                curIndex++)
            {
                var trans = heartsParent.GetChild(curIndex).gameObject;
                trans.SetActive(curIndex < heartCount);
            }

            for (int curIndex = childCount;
                curIndex < heartCount;
                curIndex++)
            {
                var obj = Instantiate(emptyObject);
                obj.transform.SetParent(heartsParent, false);
                obj.SetActive(true);
            }
        }

    }

    public void SetSelected(MenuLoadGame menu, bool isSelected)
    {
        // The colour is captured once, on the first call, which InitGameData makes before any
        // highlight is applied, so the stored value is the backdrop's own colour rather than a
        // highlight colour.
        if (!_backdropColorCaptured)
        {
            _backdropColorDefault = cardBackdrop.color;
            _backdropColorCaptured = true;
        }

        if (isSelected)
        {
            panel.color = menu.panelColorHighlight;
            cardBackdrop.sprite = menu.cardSpriteHighlight;
            cardBackdrop.color = menu.cardColorHighlight;
            cardIcon.color = menu.iconColorHighlight;

            titleLabel.color = menu.textColorHighlight;
        }
        else
        {
            panel.color = menu.panelColorDefault;
            cardBackdrop.sprite = menu.cardSpriteDefault;
            cardBackdrop.color = _backdropColorDefault;
            cardIcon.color = menu.iconColorDefault;

            titleLabel.color = menu.textColorDefault;
        }

        if (timeLabel != null) timeLabel.color = isSelected ? menu.textColorHighlight : menu.textColorDefault;
    }
}
