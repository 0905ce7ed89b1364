/*
 * Runs the slot menu used both to load a game from the title screen and to save one during play,
 * with extra Erase, Copy and, in Save mode only, Difficulty options. Init waits for player data,
 * sorts the panels top to bottom and builds a two-column grid (save slots, then options). After
 * that, Update polls input each frame and drives MoveCursor, Confirm and Cancel. These walk a
 * small state machine: pick a slot, confirm it, then show a saved notice. The visible slot panels
 * are a window over the saved games, shifted by _slotScrollOffset, and an empty slot that fails to
 * load starts a chain of co-op and difficulty popups for a new game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MenuLoadGame : MonoBehaviour
{
    /// <summary>
    /// Visible slot panels, sorted top to bottom in Init; panel i shows saved game i +
    /// _slotScrollOffset, and their count fixes the number of visible rows.
    /// </summary>
    public List<GameDataSlotUI> saveSlots;

    public Sprite cardSpriteDefault;
    public Sprite cardSpriteHighlight;
    public Color cardColorHighlight;

    public Color panelColorDefault;
    public Color panelColorHighlight;
    public Color panelColorSaved;

    public Color iconColorDefault;
    public Color iconColorHighlight;

    public Color textColorDefault;
    public Color textColorHighlight;

    public Text titleText;
    public Text descriptionText;

    /// <summary>
    /// After sorting, these must sit in OptionPanelIndex order (Erase, Copy, Difficulty), because
    /// code indexes them by the enum value and casts the selected row back to it.
    /// </summary>
    public List<GameDataSlotUI> optionPanels;

    public GameObject scrollArrowUp;
    public GameObject scrollArrowDown;

    [LocalizedTextID]
    public string loadTextID;
    [LocalizedTextID]
    public string saveTextID;

    [LocalizedTextID]
    public string selectSlotEraseTextID;
    [LocalizedTextID]
    public string selectSlotCopyTextID;
    [LocalizedTextID]
    public string selectSlotLoadTextID;
    [LocalizedTextID]
    public string selectSlotSaveTextID;

    [LocalizedTextID]
    public string confirmCopyTextID;
    [LocalizedTextID]
    public string confirmEraseTextID;
    [LocalizedTextID]
    public string confirmLoadTextID;
    [LocalizedTextID]
    public string confirmNewGameTextID;
    [LocalizedTextID]
    public string confirmSaveTextID;
    [LocalizedTextID]
    public string confirmOverwriteTextID;

    [LocalizedTextID]
    public string gameSavedTextID;

    [LocalizedTextID]
    public string difficultyTextID;

    /// <summary>
    /// Set in OnEnable each time the menu opens, which decides load versus save behaviour and
    /// whether the Difficulty panel exists.
    /// </summary>
    private Mode currentMode;
    /// <summary>
    /// Visible panel row waiting for a second confirm, or -1 while still choosing;
    /// UpdateDescription uses it to pick the select or the confirm text.
    /// </summary>
    private int _slotToConfirm = 0;
    /// <summary>
    /// Saved-game index shown in the top visible panel.
    /// </summary>
    private int _slotScrollOffset = 0;

    private enum OptionPanelIndex
    {
        None = -1,
        Erase,
        Copy,
        Difficulty
    }
    /// <summary>
    /// Erase or Copy option chosen and waiting for a slot pick, or -1; it stays set across slot
    /// picks until Cancel or Refresh clears it.
    /// </summary>
    int _optionPanelIndex = -1;

    private enum State
    {
        ChooseSlot,
        ConfirmSlot,
        SlotSaved
    }
    private State _currentState = State.ChooseSlot;
    
    /// <summary>
    /// Column 0 is the saveSlots list itself, and column 1 is a separate copy of optionPanels whose
    /// Difficulty entry is added or removed per mode.
    /// </summary>
    private List<List<GameDataSlotUI>> _allPanelsByColumn;
    /// <summary>
    /// x is the column and y the visible row; both are floats and are cast to int wherever they
    /// index.
    /// </summary>
    private Vector2 _selectedPanelPos;
    private const int kNumColumns = 2;
    private const int kSaveSlotColumn = 0;
    private const int kOptionColumn = 1;
    private int numSaveSlots;
    /// <summary>
    /// Rows reachable by scrolling: never fewer than the visible panels, and always one more than
    /// the saved games, so an empty slot lies after the last save.
    /// </summary>
    private int _numScrollableSaveSlots;

    /// <summary>
    /// While either transition is in progress, Update ignores all input.
    /// </summary>
    private UITransition _thisTransition;
    private UITransition _popupTransition;

    public enum Mode
    {
        Load,
        Save
    }

    private void Start()
    {
        StartCoroutine(Init());
    }

    /// <summary>
    /// Runs as a coroutine so the first frame and any pending data load can finish before the grid
    /// is built.
    /// </summary>
    IEnumerator Init()
    {
        // Wait for data to load
        yield return null;
        while (DataManager.Instance.playerData == null)
        {
            yield return null;
        }

        numSaveSlots = saveSlots.Count;

        _slotScrollOffset = 0;

        GameData currentGameData = DataManager.Instance.currentGameData;
        // Example: 3 visible panels and current fileNumber 4 give slotsPastEdge = 2, offset 2 and
        // row 2, so the bottom panel shows game 4.
        int saveSlotIndex = (currentGameData == null || currentGameData.fileNumber < 0) ? 0 : currentGameData.fileNumber;
        if (saveSlotIndex >= numSaveSlots)
        {
            int slotsPastEdge = saveSlotIndex - numSaveSlots + 1;
            _slotScrollOffset = slotsPastEdge;
            saveSlotIndex -= slotsPastEdge;
        }
        _selectedPanelPos = new Vector2(kSaveSlotColumn, saveSlotIndex);
        _slotToConfirm = -1;
        
        // Descending height puts the topmost panel at index 0, so row numbers grow downward in the
        // same direction the cursor moves.
        saveSlots.Sort(ComparePanelsByY);
        optionPanels.Sort(ComparePanelsByY);

        _allPanelsByColumn = new List<List<GameDataSlotUI>>(kNumColumns);
        _allPanelsByColumn.Add(saveSlots);
        // A copy, so removing the Difficulty entry from this column never shifts the fixed indices
        // in optionPanels.
        _allPanelsByColumn.Add(new List<GameDataSlotUI>(optionPanels));
        // Must come after the grid exists, because it edits column 1.
        UpdateDifficultyPanel();

        UpdateGameData();
        UpdateSelectedHighlight();
        UpdateDescription();
    }

    /// <summary>
    /// Invocation binds tighter than unary minus, so the comparison result is negated, which orders
    /// higher panels first.
    /// </summary>
    int ComparePanelsByY(GameDataSlotUI slot0, GameDataSlotUI slot1)
    {
        Vector3 pos0 = slot0.transform.position;
        return -pos0.y.CompareTo(slot1.transform.position.y);
    }

    private void OnEnable()
    {
        currentMode = TitleScreen.isTitleScreenActive ? Mode.Load : MenuLoadGame.Mode.Save;
        titleText.text = DialogController.S.GetLocalizedText(currentMode == Mode.Load ? loadTextID : saveTextID);
        _currentState = State.ChooseSlot;

        // On first enable the grid is still null, because Unity calls OnEnable before Start and
        // Init has not run yet; Init does the setup in that case.
        if (_allPanelsByColumn != null)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Returns to plain slot choosing and re-clamps the cursor, since GetNewPosition with a zero
    /// offset pulls it into range after the option column may have shrunk.
    /// </summary>
    void Refresh()
    {
        _slotToConfirm = -1;
        _currentState = State.ChooseSlot;
        _optionPanelIndex = -1;

        UpdateDifficultyPanel();
        _selectedPanelPos = GetNewPosition(Vector2.zero);
        UpdateGameData();
        UpdateSelectedHighlight();
        UpdateDescription();
    }

    /// <summary>
    /// The count checks make repeated calls harmless: the panel is appended only when missing and
    /// removed only when the column holds all of them. RemoveAt relies on Difficulty being the last
    /// entry.
    /// </summary>
    void UpdateDifficultyPanel()
    {
        bool showDifficulty = currentMode == Mode.Save;
        int difficultyID = (int)OptionPanelIndex.Difficulty;
        optionPanels[difficultyID].gameObject.SetActive(showDifficulty);

        List<GameDataSlotUI> optionPanelList = _allPanelsByColumn[kOptionColumn];
        if (showDifficulty && optionPanelList.Count < optionPanels.Count)
        {
            optionPanelList.Add(optionPanels[difficultyID]);
        }
        else if (!showDifficulty && optionPanelList.Count == optionPanels.Count)
        {
            optionPanelList.RemoveAt(difficultyID);
        }
    }

    /// <summary>
    /// Example: 3 panels and 5 saved games give 6 scrollable rows and a maximum offset of 3. At
    /// that offset the panels show games 3 and 4, and index 5 gets null data.
    /// </summary>
    void UpdateGameData()
    {
        List<GameData> savedGames = DataManager.Instance.savedGames;
        int savedGamesCount = savedGames.Count;
        _numScrollableSaveSlots = Mathf.Max(numSaveSlots, savedGamesCount + 1);

        int numSlots = saveSlots.Count;
        for (int i = 0; i < numSlots; i++)
        {
            int gameIndex = i + _slotScrollOffset;
            // Indices past the saved list, or negative ones, pass null data to the panel.
            GameData gameData = (gameIndex > -1 && gameIndex < savedGamesCount) ? savedGames[gameIndex] : null;
            saveSlots[i].InitGameData(this, gameData, currentMode, gameIndex);
        }
        
        bool needsScroll = _numScrollableSaveSlots > numSlots;
        scrollArrowUp.SetActive(needsScroll && _slotScrollOffset > 0);
        scrollArrowDown.SetActive(needsScroll && _slotScrollOffset < (_numScrollableSaveSlots - numSlots));
    }

    void UpdateDescription()
    {
        DialogController dialogController = DialogController.S;

        string descriptionString = null;
        // The cursor resting on Difficulty overrides every other description.
        if (_selectedPanelPos.x == (float)kOptionColumn && _selectedPanelPos.y == (float)OptionPanelIndex.Difficulty)
        {
            descriptionString = dialogController.GetLocalizedText(difficultyTextID);
        }
        else if (_slotToConfirm < 0)
        {
            if (_optionPanelIndex == (int)OptionPanelIndex.Erase)
            {
                descriptionString = dialogController.GetLocalizedText(selectSlotEraseTextID);
            }
            else if (_optionPanelIndex == (int)OptionPanelIndex.Copy)
            {
                descriptionString = dialogController.GetLocalizedText(selectSlotCopyTextID);
            }
            else
            {
                if (currentMode == Mode.Load)
                {
                    descriptionString = dialogController.GetLocalizedText(selectSlotLoadTextID);
                }
                else if (currentMode == Mode.Save)
                {
                    descriptionString = dialogController.GetLocalizedText(selectSlotSaveTextID);
                }
            }
        }
        else
        {
            if (_optionPanelIndex == (int)OptionPanelIndex.Erase)
            {
                descriptionString = dialogController.GetLocalizedText(confirmEraseTextID);
            }
            else if (_optionPanelIndex == (int)OptionPanelIndex.Copy)
            {
                descriptionString = dialogController.GetLocalizedText(confirmCopyTextID);
            }
            else
            {
                // _slotToConfirm is a visible row, so it indexes the panels directly rather than
                // the saved-game list.
                bool isSlotEmpty = saveSlots[_slotToConfirm].isEmpty;
                if (currentMode == Mode.Load)
                {
                    descriptionString = dialogController.GetLocalizedText(isSlotEmpty ? confirmNewGameTextID : confirmLoadTextID);
                }
                else
                {
                    descriptionString = dialogController.GetLocalizedText(isSlotEmpty ? confirmSaveTextID : confirmOverwriteTextID);
                }
            }
        }

        descriptionText.text = dialogController.dialogUI.GetFormattedString(descriptionString);
    }

    /// <summary>
    /// Example: three saved games with index 1 flagged empty returns 1; with none empty it returns
    /// 3, one past the end.
    /// </summary>
    int GetEmptyGameIndex()
    {
        List<GameData> savedGames = DataManager.Instance.savedGames;
        int numSaved = savedGames.Count;
        for (int i = 0; i < numSaved; i++)
        {
            if (savedGames[i].isEmpty)
                return i;
        }
        return numSaved;
    }

    /// <summary>
    /// The first press picks an option or a slot. The second press, in ConfirmSlot, carries out
    /// load, save, erase or copy on saved game _slotScrollOffset + row.
    /// </summary>
    void Confirm()
    {
        MusicManager musicManager = MusicManager.S;
        DataManager dataManager = DataManager.Instance;
        Debug.Log("Confirm " + _currentState + ", option " + (OptionPanelIndex)_optionPanelIndex + ", pos " + _selectedPanelPos);

        if (_currentState == State.ChooseSlot)
        {
            if ((int)_selectedPanelPos.x == kOptionColumn)
            {
                OptionPanelIndex optionIndex = (OptionPanelIndex)(int)_selectedPanelPos.y;
                if (optionIndex == OptionPanelIndex.Difficulty)
                {
                    GameObject difficultyPopup = MenuManager.S.GetMenuGO(MenuType.DifficultyPopup);
                    // This menu hides while the popup shows, and the early return skips the
                    // description update and the sound.
                    difficultyPopup.GetComponent<DifficultyPopup>().SetDifficultySelectedCallback(OnCurrentGameDifficultySelected, OnCurrentGameDifficultyClosed);

                    _thisTransition = GUIDisplayManager.SetUiActive(gameObject, false);
                    _popupTransition = GUIDisplayManager.SetUiActive(difficultyPopup, true);
                    return;
                }
                else
                {
                    _optionPanelIndex = (int)optionIndex;
                    // The cursor jumps to the slot column on the same row, and the chosen option
                    // stays pending for the next confirm.
                    _selectedPanelPos.x = kSaveSlotColumn;

                    // Show the slots to pick for the chosen option
                    UpdateGameData();
                    SetPanelSelected(_selectedPanelPos, true);
                }
            }
            else
            {
                int panelIndex = (int)_selectedPanelPos.y;
                if (_optionPanelIndex == (int)OptionPanelIndex.Erase || _optionPanelIndex == (int)OptionPanelIndex.Copy)
                {
                    int slotIndex = _slotScrollOffset + panelIndex;

                    // Only erase/copy existing game data
                    bool isEmpty = slotIndex >= dataManager.savedGames.Count || dataManager.savedGames[slotIndex].isEmpty;
                    if (isEmpty)
                    {
                        musicManager.PlayShot(musicManager.sfx_invalid);
                        return;
                    }
                }

                // Load and Save accept any slot, empty ones included.
                _currentState = State.ConfirmSlot;
                _slotToConfirm = panelIndex;
            }

            UpdateDescription();
            musicManager.PlayShot(musicManager.sfx_sub);
        }
        else if (_currentState == State.ConfirmSlot)
        {
            int panelIndex = (int)_selectedPanelPos.y;
            int gameIndex = _slotScrollOffset + panelIndex;

            switch ((OptionPanelIndex)_optionPanelIndex)
            {
                case OptionPanelIndex.None:
                GUIDebugMenuManager.LogColor("green", "Confirmed game data at index " + gameIndex);

                if (currentMode == Mode.Load)
                {
                    LoadSlot();
                }
                else // Save
                {
                    // After saving, the state moves to SlotSaved and the panel is tinted
                    // panelColorSaved. The next move or confirm in Update restores the highlight.
                    dataManager.SaveCurrentGameToSlot(gameIndex);
                    
                    descriptionText.text = DialogController.S.GetLocalizedText(gameSavedTextID);

                    GUIDebugMenuManager.LogColor("green", "Saved game to slot " + panelIndex + ", gameIndex " + gameIndex);

                    _slotToConfirm = -1;
                    _currentState = State.SlotSaved;
                    UpdateGameData();

                    GameDataSlotUI panel = _allPanelsByColumn[(int)_selectedPanelPos.x][(int)_selectedPanelPos.y];
                    panel.panel.color = panelColorSaved;
                }
                break;

                case OptionPanelIndex.Erase:
                DataManager.Instance.EraseSlot(gameIndex);

                GUIDebugMenuManager.LogColor("red", "Erased game data at index " + gameIndex);

                Refresh();
                break;

                case OptionPanelIndex.Copy:
                // The copy goes to the first empty entry, or is appended after the last saved
                // game.
                int emptyGameIndex = GetEmptyGameIndex();
                DataManager.Instance.CopySlotTo(gameIndex, emptyGameIndex);

                GUIDebugMenuManager.LogColor("green", "Copied slot " + gameIndex + " to slot " + emptyGameIndex);

                // Scrolls so the new copy is in view; Refresh then rebuilds the panels with that
                // offset and clamps the cursor.
                SelectGameIndex(emptyGameIndex);
                Refresh();
                break;
            }

            musicManager.PlayShot(musicManager.sfx_state);
        }
    }

    /// <summary>
    /// Backs out one level: a pending confirm returns to choosing, a pending option is cleared, and
    /// otherwise the menu closes. SlotSaved counts as choosing here.
    /// </summary>
    void Cancel()
    {
        MusicManager musicManager = MusicManager.S;
        if (_currentState == State.ChooseSlot || _currentState == State.SlotSaved)
        {
            if (_optionPanelIndex == -1)
            {
                Close();
            }
            else
            {
                // The cursor stays where it is in the slot column; only the pending option is
                // dropped.
                _optionPanelIndex = -1;
                UpdateSelectedHighlight();
                UpdateDescription();
            }
        }
        else if (_currentState == State.ConfirmSlot)
        {
            _slotToConfirm = -1;
            _currentState = State.ChooseSlot;
            musicManager.PlayShot(musicManager.sfx_subBack);
            UpdateDescription();
        }
    }

    void Close()
    {
        MenuManager.S.DelayCloseMenu(gameObject);
    }

    /// <summary>
    /// When TryLoadLevelFromSlot returns false, the new-game popup chain starts for that slot
    /// instead.
    /// </summary>
    void LoadSlot()
    {
        int panelIndex = (int)_selectedPanelPos.y;
        int gameIndex = _slotScrollOffset + panelIndex;

        GameManager gameManager = GameManager.S;
        DataManager dataManager = DataManager.Instance;
        bool success = dataManager.TryLoadLevelFromSlot(gameIndex);
        if (success)
        {
            // close menu
            Close();
            gameManager.OnLevelLoadedFromGameData();
            // Reads the difficulty from currentGameData after the load call.
            Singleton<MetricsManager>.Instance.OnStartGame(false, dataManager.currentGameData.gameDifficulty);
        }
        else
        {
            Debug.Log("Start new game in save slot " + gameIndex);
            StartNewGameConfirm();
        }
    }

    private enum StartNewGameState
    {
        None,
        CoOpPopup,
        DifficultyPopup,
        LoadLevel,
    }
    private StartNewGameState _startNewGameState = StartNewGameState.None;

    /// <summary>
    /// Advances one step: with one player, None goes to CoOpPopup, then DifficultyPopup, then
    /// LoadLevel; with more players the co-op step is skipped. It also serves as the co-op popup's
    /// confirm callback.
    /// </summary>
    void StartNewGameConfirm()
    {
        StartNewGameState nextState;
        switch (_startNewGameState)
        {
            case StartNewGameState.None:
            nextState = (InputManager.S.playerCount == 1) ? StartNewGameState.CoOpPopup : StartNewGameState.DifficultyPopup;
            break;

            case StartNewGameState.CoOpPopup:
            nextState = StartNewGameState.DifficultyPopup;
            break;

            case StartNewGameState.DifficultyPopup:
            nextState = StartNewGameState.LoadLevel;
            break;
            
            default:
            nextState = StartNewGameState.None;
            break;
        }

        SetStartNewGameState(nextState);
    }

    /// <summary>
    /// Each popup state hides this menu and shows the popup, storing both transitions so Update
    /// waits for them. None shows the menu again, and LoadLevel does nothing here.
    /// </summary>
    void SetStartNewGameState(StartNewGameState nextState)
    {
        _startNewGameState = nextState;

        if (nextState == StartNewGameState.CoOpPopup)
        {
            GameObject coOpPopup = MenuManager.S.GetMenuGO(MenuType.CoOpPopup);
            coOpPopup.GetComponent<CoOpPopup>().SetCallbacks(StartNewGameConfirm, StartNewGameCancel);

            _thisTransition = GUIDisplayManager.SetUiActive(gameObject, false);
            _popupTransition = GUIDisplayManager.SetUiActive(coOpPopup, true);
        }
        else if (nextState == StartNewGameState.DifficultyPopup)
        {
            GameObject difficultyPopup = MenuManager.S.GetMenuGO(MenuType.DifficultyPopup);
            difficultyPopup.GetComponent<DifficultyPopup>().SetDifficultySelectedCallback(OnNewGameDifficultySelected, StartNewGameCancel);

            _thisTransition = GUIDisplayManager.SetUiActive(gameObject, false);
            _popupTransition = GUIDisplayManager.SetUiActive(difficultyPopup, true);
        }
        else if (nextState == StartNewGameState.None)
        {
            _thisTransition = GUIDisplayManager.SetUiActive(gameObject, true);
        }
    }

    void StartNewGameCancel()
    {
        // Cancelling difficulty with a single player goes back to the co-op popup; any other
        // cancel returns to this menu.
        if (_startNewGameState == StartNewGameState.DifficultyPopup && InputManager.S.playerCount == 1)
        {
            SetStartNewGameState(StartNewGameState.CoOpPopup);
        }
        else
        {
            SetStartNewGameState(StartNewGameState.None);
        }
    }

    /// <summary>
    /// Closes the menu and resets the slot's data. It sets both game and trophy difficulty, saves
    /// to the slot, and then loads the first level's first pre-level cutscene if there is one,
    /// otherwise the current level.
    /// </summary>
    void OnNewGameDifficultySelected(DifficultyMode difficulty)
    {
        _startNewGameState = StartNewGameState.None;
        Close();
        Singleton<MetricsManager>.Instance.OnStartGame(true, difficulty);

        int panelIndex = (int)_selectedPanelPos.y;
        int gameIndex = _slotScrollOffset + panelIndex;
        
        DataManager dataManager = DataManager.Instance;
        dataManager.ResetToInitialData(gameIndex);
        GameData gameData = dataManager.currentGameData;
        gameData.gameDifficulty = difficulty;
        gameData.trophyDifficulty = difficulty;

        bool doSave = true;
        if (doSave)
        {
            dataManager.Save(gameIndex, gameData);
        }
        
        bool enableIntro = true;
        const int areaIndex = 0, levelIndex = 0;
        AreaLevelData.LevelData levelData = DataManager.Instance.areaLevelData.areaDatas[areaIndex].levelDatas[levelIndex];
        // No cutscenes gives null, which falls through to LoadCurrentLevel.
        string sceneName = (enableIntro && levelData.preLevelCutscenes.Count > 0) ? levelData.preLevelCutscenes[0].sceneName : null;
        if (!string.IsNullOrEmpty(sceneName))
        {
            GameManager.S.LoadLevel(sceneName);
        }
        else
        {
            dataManager.LoadCurrentLevel();
        }
    }

    /// <summary>
    /// Saves only when a current game exists and the difficulty actually changed, after refreshing
    /// the panels. The menu is reopened either way.
    /// </summary>
    void OnCurrentGameDifficultySelected(DifficultyMode difficulty)
    {
        DataManager dataManager = DataManager.Instance;
        if (dataManager.currentGameData != null && dataManager.currentGameData.gameDifficulty != difficulty)
        {
            dataManager.currentGameData.SetDifficulty(difficulty);
            UpdateGameData();
            dataManager.SaveCurrentGame();
            Debug.Log("New gameDifficulty " + difficulty + ", trophyDifficulty " + dataManager.currentGameData.trophyDifficulty);
        }

        OnCurrentGameDifficultyClosed();
    }
    void OnCurrentGameDifficultyClosed()
    {
        _thisTransition = GUIDisplayManager.SetUiActive(gameObject, true);
    }

    /// <summary>
    /// x is clamped first because the row limit depends on the column. Example: from (0,4), moving
    /// right into a 2-row option column in Load mode clamps y to 1.
    /// </summary>
    Vector2 GetNewPosition(Vector2 offset)
    {
        Vector2 newPos = _selectedPanelPos + offset;

        // clamp x and y
        newPos.x = Mathf.Clamp(newPos.x, 0, (float)kNumColumns - 1);
        int numRows = _allPanelsByColumn[(int)newPos.x].Count;
        newPos.y = Mathf.Clamp(newPos.y, 0, (float)numRows - 1);

        return newPos;
    }

    void MoveCursor(Vector2 offset)
    {
        if (offset == Vector2.zero)
            return;

        MusicManager musicManager = MusicManager.S;
        // While Erase or Copy waits for a slot, only vertical moves are allowed.
        if (_optionPanelIndex != (int)OptionPanelIndex.None && offset.y == 0)
        {
            musicManager.PlayShot(musicManager.sfx_invalid);
            return;
        }
        // Input up is positive, but rows count downward, so y is flipped.
        offset.y *= -1;

        Vector2 newPos = GetNewPosition(offset);

        // An unchanged position means the cursor hit an edge, so the view scrolls instead. A
        // horizontal push at an edge matches neither scroll branch and plays the invalid sound.
        bool needsToScroll = _selectedPanelPos == newPos;
        if (needsToScroll)
        {
            if (offset.y < 0 && _slotScrollOffset > 0)
            {
                _slotScrollOffset--;
                UpdateGameData();
            }
            else if (offset.y > 0 && _slotScrollOffset < (_numScrollableSaveSlots - numSaveSlots))
            {
                _slotScrollOffset++;
                UpdateGameData();
            }
            else
            {
                // No more slots, just play invalid sfx
                musicManager.PlayShot(musicManager.sfx_invalid);
                return;
            }
        }

        Vector2 prevPos = _selectedPanelPos;
        _selectedPanelPos = newPos;
        
        // A positive sign means down or right and picks the matching cursor sound.
        float sign = 0;
        if (offset.x != 0)
            sign = Mathf.Sign(offset.x);
        else if (offset.y != 0)
            sign = Mathf.Sign(offset.y);

        SetPanelSelected(prevPos, false);
        SetPanelSelected(_selectedPanelPos, true);
        UpdateDescription();

        musicManager.PlayShot(sign > 0 ? musicManager.sfx_cursorDownRight : musicManager.sfx_cursorUpLeft);
    }

    void SetPanelSelected(Vector2 panelPos, bool isSelected)
    {
        _allPanelsByColumn[(int)panelPos.x][(int)panelPos.y].SetSelected(this, isSelected);
    }

    /// <summary>
    /// Moves the view so gameIndex is visible and selects its row. Example: 3 panels, offset 0,
    /// game 4 gives offset 2 and row 2. With offset 3 and game 1, the row is -2, giving offset 1
    /// and row 0.
    /// </summary>
    void SelectGameIndex(int gameIndex)
    {
        int panelIndex = gameIndex - _slotScrollOffset;

        if (panelIndex >= numSaveSlots)
        {
            int slotsPastEdge = panelIndex - numSaveSlots + 1;
            _slotScrollOffset += slotsPastEdge;
            panelIndex -= slotsPastEdge;
        }
        else if (panelIndex < 0)
        {
            _slotScrollOffset += panelIndex;
            panelIndex = 0;
        }

        _selectedPanelPos.y = panelIndex;
    }

    /// <summary>
    /// Clears every panel first, so exactly one ends up highlighted whatever was selected before.
    /// </summary>
    void UpdateSelectedHighlight()
    {
        for (int i = 0; i < kNumColumns; i++)
        {
            List<GameDataSlotUI> panelColumn = _allPanelsByColumn[i];
            int rowCount = panelColumn.Count;
            for (int j = 0; j < rowCount; j++)
            {
                panelColumn[j].SetSelected(this, false);
            }
        }

        SetPanelSelected(_selectedPanelPos, true);
    }

    void Update()
    {
        if (DataManager.Instance.playerData == null)
            return;

        // Input waits for both the menu's and the popup's transitions to finish.
        if (_thisTransition != null)
        {
            if (_thisTransition.IsTransitionInProgress())
                return;
            _thisTransition = null;
        }

        if (_popupTransition != null)
        {
            if (_popupTransition.IsTransitionInProgress())
                return;
            _popupTransition = null;
        }

        InputManager inputManager = InputManager.S;
        int playerCount = inputManager.playerCount;
        for (int i = 0; i < playerCount; i++)
        {
            // In SlotSaved, any move or confirm only dismisses the notice and restores the
            // highlight colour. The return stops that same press from also moving the cursor or
            // confirming.
            if (_currentState == State.SlotSaved)
            {
                Vector2 offset = inputManager.GetPlayerAxisOffset(i);
                if (offset != Vector2.zero || inputManager.GetButtonDown(inputManager.confirmActionID, i))
                {
                    _currentState = State.ChooseSlot;
                    GameDataSlotUI panel = _allPanelsByColumn[(int)_selectedPanelPos.x][(int)_selectedPanelPos.y];
                    panel.panel.color = panelColorHighlight;
                    UpdateDescription();
                    return;
                }
            }

            // Every player's axis is applied in turn, so several players can move the cursor in
            // one frame.
            if (_currentState == State.ChooseSlot)
            {
                Vector2 offset = inputManager.GetPlayerAxisOffset(i);
                MoveCursor(offset);
            }
        }

        // Confirm and cancel are checked once per frame for any player, after movement, and
        // confirm wins if both are pressed.
        if (inputManager.GetConfirmButtonAnyPlayer())
        {
            Confirm();
        }
        else if (inputManager.GetCancelButtonAnyPlayer())
        {
            Cancel();
        }
    }
}
