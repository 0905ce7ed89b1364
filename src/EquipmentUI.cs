/*
 * Runs the equipment menu: one panel per hero type, shown only for heroes in the party, laid out
 * two panels per row, with a single cursor that any player can move. On enable it fills the panels
 * and, a frame later, gathers their cards into rows sorted by x so the cursor can cross panels.
 * Confirming equips the highlighted weapon through its card and panel, and the heroes get the
 * changes when the menu is disabled. A toggle action switches the description panel's mode and
 * rewrites the bottom-bar prompt.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class EquipmentUI : MonoBehaviour
{
    /// <summary>
    /// Panels per row: a panel's row is its index among active panels divided by this.
    /// </summary>
    private const int kMaxPanelCols = 2;
    public string sfxEquip = "event:/ui/equip";

    public ItemDescriptionPanel descriptionPanel;
    public const InputActionID toggleActionID = InputActionID.UIToggle;

    public BottomBarDisplayOptions bottomBarDisplayOptions; // only handles button prompts for depositBoxCardPanel mode
    public List<EquipmentPanel> characterPanels;

    public Color defaultColor;
    public Color equippedColor;
    public Color lockedIconColor;

    public Color highlightColorP1;

    public Sprite cardSpriteDefault;
    public Sprite cardSpriteHighlight;
    public Sprite lockSprite;

    private Transform rightCardAnchor;

    /// <summary>
    /// Cards of all panels in each row; rebuilt empty on each enable and filled by InitPlayer.
    /// </summary>
    private List<List<EquipmentCard>> _allCardsByRow;
    private int numRows;
    /// <summary>
    /// Cursor as (index within row, row).
    /// </summary>
    private Vector2 _highlightPos;
    private EquipmentCard _selectedCard;

    private Dictionary<HeroTypes, EquipmentPanel> heroToPanelMap;

    private List<BottomBarDisplayOption> leftAlignedOptions;

    void Awake()
    {
        InitPanels();
    }

    void InitPanels()
    {
        // heroToPanelMap doubles as the done flag. Two panels with the same heroType make
        // Dictionary.Add throw.
        if (heroToPanelMap != null)
        {
            return;
        }

        _allCardsByRow = new List<List<EquipmentCard>>(numRows);
        heroToPanelMap = new Dictionary<HeroTypes, EquipmentPanel>();
        foreach (EquipmentPanel panel in characterPanels)
        {
            heroToPanelMap.Add(panel.heroType, panel);
        }
    }

    void OnEnable()
    {
        // Nothing is set up while InputManager.S is missing.
        if (InputManager.S != null)
        {
            InitPanels();
            InitHeroes();
            ShowBottomBarUI();
        }
    }

    void OnDisable()
    {
        // Pending equipment changes are applied on close, except during shutdown or without an
        // input manager; hidden panels are skipped.
        if (InputManager.S == null || GameManager.isShuttingDown)
        {
            return;
        }

        foreach (var panel in characterPanels)
        {
            if (panel.gameObject.activeSelf)
            {
                panel.ApplyChanges();
            }
        }
    }

    void InitHeroes()
    {
        int numActivePanels = 0;
        EquipmentPanel firstUnlockedPanel = null;

        var heroes = HeroManager.S.heroes;
        int numHeroes = heroes.Count;

        foreach (var pair in heroToPanelMap)
        {
            EquipmentPanel panel = pair.Value;

            // A panel is active only when a hero of its type is in the party, and that hero's
            // index picks the hero to show.
            int heroIndex = heroes.FindIndex(h => h.GetHeroType() == pair.Key);
            bool isActive = (heroIndex > -1);
            panel.gameObject.SetActive(isActive);

            if (!isActive)
            {
                continue;
            }
            ++numActivePanels;

            if (firstUnlockedPanel == null)
            {
                firstUnlockedPanel = panel;
            }
            panel.Init(defaultColor);

            Hero hero = heroes[heroIndex];
            panel.PopulateCards(this, hero);
            panel.gameObject.SetActive(true);
        }

        // Rows needed for the active panels, e.g. 3 active panels give ceil(3 / 2) = 2 rows.
        numRows = Mathf.CeilToInt(numActivePanels / (float)kMaxPanelCols);

        // Rows are rebuilt each time the menu opens, so the row count follows the heroes present now.
        _allCardsByRow.Clear();
        for (int i = 0; i < numRows; i++)
        {
            _allCardsByRow.Add(new List<EquipmentCard>());
        }

        if (firstUnlockedPanel == null)
        {
            Debug.LogWarning("no active panels");
            return;
        }
        // The cursor starts on the first card of the first active panel met in the map.
        EquipmentCard startingCard = firstUnlockedPanel.GetCards()[0];

        // UI elements don't seem to update positions until the next frame
        StartCoroutine(InitPlayer(startingCard));
    }

    int CompareEquipmentCardsByX(EquipmentCard card0, EquipmentCard card1)
    {
        return card0.transform.position.x.CompareTo(card1.transform.position.x);
    }

    IEnumerator InitPlayer(EquipmentCard card)
    {
        yield return null;

        // InitHeroes leaves the rows empty, so after it this always refills them. Active panels
        // are taken in characterPanels order: the first two go to row 0, the next two to row 1.
        if (_allCardsByRow[0].Count == 0)
        {
            int numActiveColumns = 0;
            foreach (var panel in characterPanels)
            {
                if (panel.gameObject.activeSelf)
                {
                    int rowCol = Mathf.FloorToInt(numActiveColumns / (float)kMaxPanelCols);
                    _allCardsByRow[rowCol].AddRange(panel.GetCards());
                    ++numActiveColumns;
                }
            }

            // Sort each row to be in order of their X position.
            // This allows more natural cursor movement when a new row is introduced
            for (int i = 0; i < numRows; i++)
            {
                _allCardsByRow[i].Sort(CompareEquipmentCardsByX);
            }
        }

        SelectCard(card);
    }

    void Update()
    {
        // Input is read only while this menu is the top menu.
        if (gameObject != MenuManager.S.currentMenuGO)
        {
            return;
        }

        InputManager im = InputManager.S;

        // allow any player to be allowed to control the game
        int playerCount = im.playerCount;
        // Players are checked in order. The first button press is handled and ends the loop; a
        // player without one moves the cursor by their axis and the loop goes on, so several axes
        // can move it in one frame.
        for (int playerIdx = 0; playerIdx < playerCount; playerIdx++)
        {
            if (im.GetButtonDown(im.confirmActionID, playerIdx))
            {
                ConfirmChoice();
                break;
            }
            else if (im.GetButtonDown(im.cancelActionID, playerIdx) || im.GetButtonDown(InputActionID.Pause, playerIdx))
            {
                MenuManager.S.DelayCloseMenu(gameObject);
                break;
            }
            else if (im.GetButtonDown(toggleActionID, playerIdx))
            {
                ToggleMode();
                break;
            }
            else
            {
                Vector2 offset = im.GetPlayerAxisOffset(playerIdx);
                MoveCursor(offset);
            }
        }
    }

    void ConfirmChoice()
    {
        MusicManager sfxManager = MusicManager.S;

        EquipmentCard card = _allCardsByRow[((int)_highlightPos.y)][((int)_highlightPos.x)];
        var panel = card.parentPanel;

        int playerIdx = 1;
        // Fails for non-weapons and under a level weapon override.
        if (card.TryEquipItem())
        {
            panel.SetEquippedCard(this, card);
            sfxManager.PlayShot(sfxEquip);
        }
        else
        {
            Debug.LogWarning("Player" + playerIdx + " cannot set equipment: item is empty");
            sfxManager.PlayShot(sfxManager.sfx_invalid);
        }
    }

    void MoveCursor(Vector2 offset)
    {
        if (offset == Vector2.zero)
        {
            return;
        }

        // Rows wrap both ways: with 2 rows, moving from row 1 to y 2 lands on row 0.
        Vector2 newPos = _highlightPos + offset;

        // wrap
        if (newPos.y < 0)
        {
            newPos.y += numRows;
        }
        else if (newPos.y >= numRows)
        {
            newPos.y -= numRows;
        }

        // The column is clamped when the old column does not exist in the target row, so moving
        // from x 8 in a 10-card row into a 5-card row lands on x 4. Otherwise columns wrap by one
        // row length.
        int numCols = _allCardsByRow[((int)newPos.y)].Count;
        if (_highlightPos.x >= numCols)
        {
            // wrap over, to the last valid card
            newPos.x = numCols - 1;
        }
        else if (newPos.x < 0)
        {
            newPos.x += numCols;
        }
        else if (newPos.x >= numCols)
        {
            newPos.x -= numCols;
        }

        SelectCard(newPos);

        // Every move succeeds, so the invalid sound is never played here.
        MusicManager sfx = MusicManager.S;
        if (offset.x < 0 || offset.y > 0)
        {
            sfx.PlayShot(sfx.sfx_cursorUpLeft);
        }
        else
        {
            sfx.PlayShot(sfx.sfx_cursorDownRight);
        }
    }

    void SelectCard(EquipmentCard selectedCard)
    {
        // A card found in no row leaves the position at (0, 0).
        Vector2 newPos = Vector2.zero;
        for (int i = 0; i < numRows; i++)
        {
            int rowIndex = _allCardsByRow[i].IndexOf(selectedCard);
            if (rowIndex > -1)
            {
                newPos.x = rowIndex;
                newPos.y = i;
                break;
            }
        }
        SelectCard(newPos);
    }

    void SelectCard(Vector2 newPos)
    {
        var selectedCard = _allCardsByRow[(int)newPos.y][(int)newPos.x];

        _highlightPos = newPos;
        // The previous card is reset before the new one is highlighted, which restores its
        // equipped or default color; SetHighlight also shows the new card's item in the
        // description panel.
        if (_selectedCard != null)
        {
            _selectedCard.ResetHighlight(this);
        }
        _selectedCard = selectedCard;
        selectedCard.SetHighlight(this, highlightColorP1);
    }

    void ToggleMode()
    {
        descriptionPanel.ToggleMode();
        ShowBottomBarUI();
    }

    void ShowBottomBarUI()
    {
        DialogController dc = DialogController.S;
        // The prompt text follows the description panel's current mode.
        string textID = (descriptionPanel.currMode == ItemDescriptionPanel.Mode.Stats) ? dc.statsTextID : dc.descriptionTextID;
        // The single left-aligned option is created once, and after that only its text changes.
        if (leftAlignedOptions == null)
        {
            leftAlignedOptions = new List<BottomBarDisplayOption>();
            leftAlignedOptions.Add(new BottomBarDisplayOption(textID, new InputActionID[] { toggleActionID }));
        }
        else
        {
            leftAlignedOptions[0].textID = textID;
        }
        bottomBarDisplayOptions.leftAlignedOptions = leftAlignedOptions;
        // The bottom bar is updated only while this menu is active; otherwise only the stored
        // options change.
        if (gameObject.activeSelf)
        {
            BottomBarUI bottomBar = MenuManager.S.GetBottomBarUI();
            bottomBar.SetDisplayOptions(leftAlignedOptions, bottomBarDisplayOptions.rightAlignedOptions);
        }
    }
}
