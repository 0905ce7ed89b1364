/*
 * Modal difficulty picker made of three button images. On enable, it builds the button list once
 * and fills the localized description. One frame later, it marks the saved difficulty as selected
 * and highlights it. Each frame, Update first waits out any hide transition. Confirm then reports
 * the mode whose button is highlighted, and cancel calls the cancel callback; both play a sound
 * and hide the popup. Vertical input from any player moves the highlight, wrapping around the
 * ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DifficultyPopup : MonoBehaviour
{
    #region Inspector
    public Image normalButton;
    public Image hardButton;
    public Image insaneButton;

    public Color defaultButtonColor;
    public Color highlightButtonColor;
    public Color selectedButtonColor;

    public Text descriptionText;
    [LocalizedTextID]
    public string descriptionTextID;
    [LocalizedTextID]
    public string trophyTextID;
    #endregion

    #region Member
    protected Image _currButton;
    /// <summary>
    /// Index of the highlighted button; it stays -1 until SetCurrentButton runs.
    /// </summary>
    protected int _currBtnIdx = -1;
    /// <summary>
    /// Index of the difficulty stored in the save data, drawn in the selected color; -1 means none.
    /// </summary>
    protected int _selBtnIdx = -1;

    protected List<Image> _buttons;    

    protected System.Action<DifficultyMode> _confirmCallback;
    protected System.Action _cancelCallback;
    protected UITransition _uiTransition;
    #endregion

    private void OnEnable()
    {
        // The list is built only on the first enable and reused afterwards.
        if (_buttons == null)
        {
            _buttons = new List<Image>();
            _buttons.Add(normalButton);
            _buttons.Add(hardButton);
            _buttons.Add(insaneButton);
        }

        string str = DialogController.S.GetLocalizedText(descriptionTextID);
        str += " " + DialogController.S.GetLocalizedText(trophyTextID);
        descriptionText.text = DialogController.S.dialogUI.GetFormattedString(str);

        StartCoroutine(DelaySetCurrentButton());
    }

    private System.Collections.IEnumerator DelaySetCurrentButton()
    {
        // Find the current setting for difficulty
        yield return null;

        DifficultyMode currDifficulty = DifficultyMode.None;
        GameData currentGameData = DataManager.Instance.currentGameData;
        if (currentGameData != null)
        {
            currDifficulty = currentGameData.gameDifficulty;
        }
        // The enum's integer value is used directly as a button index; a negative value puts the
        // highlight on the first button.
        _selBtnIdx = (int)currDifficulty;
        int nextIdx = _selBtnIdx > -1 ? _selBtnIdx : 0;

        SetCurrentButton(nextIdx);
    }

    private void SetCurrentButton(int index)
    {
        _currBtnIdx = index;
        _currButton = _buttons[_currBtnIdx];

        for (int i = 0; i < _buttons.Count; ++i)
        {
            // The selected color takes priority over the highlight. For example, with index 1
            // saved and the cursor on index 2, button 1 is selected, button 2 is highlighted and
            // button 0 is default.
            _buttons[i].color = (i == _selBtnIdx) ? selectedButtonColor
                : (i == _currBtnIdx) ? highlightButtonColor : defaultButtonColor;
        }
    }

    public void SetDifficultySelectedCallback(System.Action<DifficultyMode> confirmCallback, System.Action cancelCallback)
    {
        _confirmCallback = confirmCallback;
        _cancelCallback = cancelCallback;
    }

    private void Update()
    {
        // While the hide transition runs, input is ignored; once it ends, the reference is cleared
        // and input resumes.
        if (_uiTransition != null)
        {
            if (_uiTransition.IsTransitionInProgress())
                return;
            _uiTransition = null;
        }

        var musicManager = MusicManager.S;       
        var inputManager = InputManager.S;
        if (inputManager.GetConfirmButtonAnyPlayer())
        {
            // The mode is matched by Image reference, so a highlight on neither hard nor insane
            // gives Normal; this includes the time before the deferred highlight has run.
            var difficultyMode = DifficultyMode.Normal;
            if (_currButton == hardButton)
                difficultyMode = DifficultyMode.Hard;
            else if (_currButton == insaneButton)
                difficultyMode = DifficultyMode.Insane;

            if (_confirmCallback != null)
            {
                _confirmCallback(difficultyMode);
            }

            musicManager.PlayShot(musicManager.sfx_sub);
            _uiTransition = GUIDisplayManager.SetUiActive(gameObject, false);
        }
        else if (inputManager.GetCancelButtonAnyPlayer())
        {
            if (_cancelCallback != null)
            {
                _cancelCallback();
            }

            musicManager.PlayShot(musicManager.sfx_subBack);
            _uiTransition = GUIDisplayManager.SetUiActive(gameObject, false);
        }
        else
        {
            var numPlayers = inputManager.playerCount;
            for (var playerNum = 0; playerNum < numPlayers; playerNum++)
            {
                var axisRaw = inputManager.GetPlayerAxisOffset(playerNum);
                if (Mathf.Abs(axisRaw.y) > 0f)
                {
                    // Positive y moves up, which lowers the index. For example, from index 0 with
                    // y=1 the result is -1, which wraps to 2. Every player with nonzero input
                    // applies their own step in the same frame.
                    var nextIdx = _currBtnIdx - (int)axisRaw.y;
                    var maxIdx = _buttons.Count - 1;
                    if (nextIdx < 0)
                    {
                        nextIdx = maxIdx;
                    }
                    else if (nextIdx > maxIdx)
                    {
                        nextIdx = 0;
                    }

                    musicManager.PlayShot(axisRaw.y > 0f ? musicManager.sfx_cursorUpLeft : musicManager.sfx_cursorDownRight);
                    SetCurrentButton(nextIdx);
                }
            }
        }
    }
}
