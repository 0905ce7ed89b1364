using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pause menu shown during cutscenes: resume, or skip the cutscene. Skipping closes the menu and
/// then calls the skip callback set by whoever opened it.
/// </summary>
public class PauseCutsceneUI : MonoBehaviour
{
    public Image resumeButton;
    public Image skipButton;

    public Color defaultButtonColor = Color.white;
    public Color highlightButtonColor = Color.yellow;

    protected List<Image> _buttons;
    protected int _currBtnIdx;
    protected Action _skipCallback;
    protected bool _isClosing;

    public void SetSkipCallback(Action skipCallback)
    {
        _skipCallback = skipCallback;
    }

    /// <summary>
    /// Every time the menu opens the highlight starts on resume.
    /// </summary>
    void OnEnable()
    {
        if (_buttons == null)
        {
            _buttons = new List<Image>();
            _buttons.Add(resumeButton);
            _buttons.Add(skipButton);
        }
        SetCurrentButton(0);
        _isClosing = false;
    }

    void SetCurrentButton(int index)
    {
        _currBtnIdx = index;
        for (int i = 0; i < _buttons.Count; i++)
        {
            _buttons[i].color = (i == _currBtnIdx) ? highlightButtonColor : defaultButtonColor;
        }
    }

    void Update()
    {
        // Input is ignored while the menu is transitioning out.
        if (_isClosing)
        {
            return;
        }

        MusicManager ms = MusicManager.S;
        InputManager input = InputManager.S;
        MenuManager menuManager = MenuManager.S;

        if (input.GetConfirmButtonAnyPlayer())
        {
            ms.PlayShot(ms.sfx_sub);
            _isClosing = true;
            if (_buttons[_currBtnIdx] == skipButton && _skipCallback != null)
            {
                Action skipCallback = _skipCallback;
                _skipCallback = null;
                menuManager.CloseMenuThenCall(gameObject, skipCallback);
            }
            else
            {
                menuManager.CloseMenu(gameObject);
            }
        }
        else if (input.GetCancelButtonAnyPlayer())
        {
            ms.PlayShot(ms.sfx_back);
            _isClosing = true;
            menuManager.CloseMenu(gameObject);
        }
        else
        {
            for (int i = 0; i < input.playerCount; i++)
            {
                Vector2 axisDelta = input.GetPlayerAxisOffset(i);
                if (Mathf.Abs(axisDelta.y) > 0f)
                {
                    // Up moves to the previous button; the cursor wraps at both ends.
                    int nextIdx = _currBtnIdx - (int)axisDelta.y;
                    if (nextIdx < 0)
                    {
                        nextIdx = _buttons.Count - 1;
                    }
                    else if (nextIdx >= _buttons.Count)
                    {
                        nextIdx = 0;
                    }
                    ms.PlayShot(axisDelta.y > 0f ? ms.sfx_cursorUpLeft : ms.sfx_cursorDownRight);
                    SetCurrentButton(nextIdx);
                }
            }
        }
    }
}
