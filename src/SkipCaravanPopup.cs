/*
 * A two-button popup offered from the caravan: vertical input moves a highlight between save and
 * continue, and confirm acts on the highlighted button. Save opens the save/load menu, hides this
 * popup and listens for a save and for the menu closing; OnCloseSaveMenu then either continues to
 * the next level or shows the popup again. While a show or hide transition runs, Update ignores
 * all input.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using UnityEngine.UI;

public class SkipCaravanPopup : MonoBehaviour
{
    public Image saveButton;
    public Image continueButton;

    public Color defaultButtonColor;
    public Color highlightButtonColor;

    protected Image _currButton;
    protected List<Image> _buttons;
    protected int _currBtnIdx = -1;

    protected bool _dataSaved;
    protected UITransition _uiTransition;

    void OnEnable()
    {
        // The list is built once; every enable starts with the save button highlighted.
        if (_buttons == null) {
            _buttons = new List<Image>();
            _buttons.Add(saveButton);
            _buttons.Add(continueButton);
        }
        SetCurrentButton(0);
    }

    void SetCurrentButton(int index)
    {
        _currBtnIdx = index;
        _currButton = _buttons[_currBtnIdx];
        for (int i = 0; i < _buttons.Count; i++) {
            _buttons[i].color = (i == _currBtnIdx) ? highlightButtonColor : defaultButtonColor;
        }
    }

    void Update()
    {
        // Input waits until the last show or hide transition finishes, so a confirm cannot act on
        // a popup that is still appearing or leaving.
        if (_uiTransition != null)
        {
            if (_uiTransition.IsTransitionInProgress()) {
                return;
            }
            _uiTransition = null;
        }

        MusicManager ms = MusicManager.S;
        InputManager input = InputManager.S;

        if (input.GetConfirmButtonAnyPlayer()) {
            ms.PlayShot(ms.sfx_sub);
            
            if (_currButton == saveButton) {
                // Open Save/Load Menu, then back here if the user cancels it
                GameObject saveMenuGO = MenuManager.S.GetMenuGO(MenuType.SaveLoadMenu);
                GUIDisplayManager.SetUiActive(saveMenuGO, true);
                _uiTransition = GUIDisplayManager.SetUiActive(gameObject, false);
                // Both handlers are removed again in OnCloseSaveMenu, so each visit to the save
                // menu adds them once.
                MenuManager.S.onMenuClosed += OnCloseSaveMenu;
                DataManager.Instance.DataSavedEvent += OnDataSaved;
            }
            else { // Continue Playing
                ContinueToNextLevel();
            }
        }
        else { // Check for arrow input
            int playerCount = input.playerCount;
            // Every player's axis is read, so input from any player moves the selection.
            for (int i = 0; i < playerCount; i++) {
                Vector2 axisDelta = input.GetPlayerAxisOffset(i);
                if (Mathf.Abs(axisDelta.y) > 0f) {
                    // Positive y lowers the index, and the result wraps: from index 0 with y = 1
                    // it gets -1, which becomes the last button, index 1.
                    int nextIdx = _currBtnIdx - (int)axisDelta.y;
                    int maxIdx = _buttons.Count - 1;
                    if (nextIdx < 0) {
                        nextIdx = maxIdx;
                    }
                    else if (nextIdx > maxIdx) {
                        nextIdx = 0;
                    }
                    ms.PlayShot(axisDelta.y > 0f ? ms.sfx_cursorUpLeft : ms.sfx_cursorDownRight);
                    SetCurrentButton(nextIdx);
                }
            }
        }
    }

    void ContinueToNextLevel()
    {
        MenuManager.S.CloseMenu(gameObject);

        GameData gameData = DataManager.Instance.currentGameData;
        AreaLevelID nextLevel = gameData.nextLevel;
        AreaLevelData.LevelData levelData = DataManager.Instance.areaLevelData.GetLevelDataFromAreaLevelID(nextLevel);
        
        GameManager.S.LoadNextLevelFromCaravan(nextLevel, levelData);
    }

    void OnDataSaved()
    {
        _dataSaved = true;
    }

    void OnCloseSaveMenu()
    {
        DataManager.Instance.DataSavedEvent -= OnDataSaved;
        MenuManager.S.onMenuClosed -= OnCloseSaveMenu;
        // _dataSaved is set by the save event that fired while the save menu was open.
        if (_dataSaved) {
            ContinueToNextLevel();
        }
        else { // User cancelled before choosing a save slot
            _uiTransition = GUIDisplayManager.SetUiActive(gameObject, true);
        }
    }
}
