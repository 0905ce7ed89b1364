/*
 * A two-button popup that offers to continue in the current player mode or to open settings.
 * Update ignores input while a stored UI transition runs; after that, confirm, cancel or vertical
 * movement act. Confirm and cancel call the matching callback, or close the menu if none is set,
 * and then hide the popup. Closing settings shows the popup again.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class CoOpPopup : MonoBehaviour
{
    public Text continueLabel;
    public Image continueButton;
    public Image settingsButton;
    public Color defaultButtonColor;
    public Color highlightButtonColor;

    protected Image _currButton;
    protected List<Image> _buttons;
    /// <summary>
    /// Stays -1 until OnEnable first selects index 0.
    /// </summary>
    protected int _currBtnIdx = -1;
    protected Action _continueCallback;
    protected Action _cancelCallback;
    protected GameObject _settingsGO;
    protected UITransition _uiTransition;

    protected void OnEnable()
    {
        // The list is built once and kept across enables, while the selection resets to the first
        // button on each enable.
        if (_buttons == null)
        {
            _buttons = new List<Image>();
            _buttons.Add(continueButton);
            _buttons.Add(settingsButton);
        }
        continueLabel.text = "Continue in " + (InputManager.S.playerCount > 1 ? "Co-op" : "Single") + " Player Mode";
        SetCurrentButton(0);
    }

    protected void SetCurrentButton(int index)
    {
        _currBtnIdx = index;
        _currButton = _buttons[_currBtnIdx];
        for (int i = 0; i < _buttons.Count; i++)
        {
            _buttons[i].color = (i == _currBtnIdx) ? highlightButtonColor : defaultButtonColor;
        }
    }

    public void SetCallbacks(Action continueCallback, Action cancelCallback)
    {
        _continueCallback = continueCallback;
        _cancelCallback = cancelCallback;
    }

    void Update()
    {
        // After confirm, after cancel, or on returning from settings, input is ignored until that
        // transition ends.
        if (_uiTransition != null)
        {
            if (_uiTransition.IsTransitionInProgress())
            {
                return;
            }
            _uiTransition = null;
        }
        MusicManager musicManager = MusicManager.S;
        InputManager inputManager = InputManager.S;
        if (inputManager.GetConfirmButton())
        {
            musicManager.PlayShot(musicManager.sfx_sub);
            // Passes OnCloseSettingsUI, which later hides settings and shows this popup again.
            if (_currButton == settingsButton)
            {
                _settingsGO = MenuManager.S.GetMenuGO(MenuType.Settings);
                _settingsGO.GetComponent<SettingsUI>().OpenSetting(OnCloseSettingsUI);
            }
            else if (_continueCallback != null)
            {
                _continueCallback();
            }
            else
            {
                MenuManager.S.CloseMenu(gameObject);
            }
            _uiTransition = GUIDisplayManager.SetUiActive(gameObject, false);
        }
        else if (inputManager.GetCancelButton())
        {
            musicManager.PlayShot(musicManager.sfx_subBack);
            if (_cancelCallback != null)
            {
                _cancelCallback();
            }
            else
            {
                MenuManager.S.CloseMenu(gameObject);
            }
            _uiTransition = GUIDisplayManager.SetUiActive(gameObject, false);
        }
        else
        {
            Vector2 input = inputManager.GetPlayerAxisOffset(0);
            if (Mathf.Abs(input.y) > 0)
            {
                // Positive y moves up one slot, and moving past either end wraps around. From
                // index 0 with y = 1, the new index is -1, which becomes the last index, 1.
                int newIndex = _currBtnIdx - (int)input.y;
                int maxIndex = _buttons.Count - 1;
                if (newIndex < 0)
                {
                    newIndex = maxIndex;
                }
                else if (newIndex > maxIndex)
                {
                    newIndex = 0;
                }
                musicManager.PlayShot((input.y > 0) ? musicManager.sfx_cursorUpLeft : musicManager.sfx_cursorDownRight);
                SetCurrentButton(newIndex);
            }
        }
    }

    void OnCloseSettingsUI()
    {
        if (_settingsGO != null)
        {
            GUIDisplayManager.SetUiActive(_settingsGO, false);
            _settingsGO = null;
        }
        // Stored so that Update ignores input until the popup's show transition completes.
        _uiTransition = GUIDisplayManager.SetUiActive(gameObject, true);
    }
}
