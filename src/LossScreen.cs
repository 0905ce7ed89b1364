/*
 * Drives the menu shown when the player loses. On enable it builds the list of choices available
 * this time, highlights the first one, and shows the end title and a random tip. Update moves the
 * highlight with any player's vertical axis. On confirm it closes the menu through MenuManager,
 * which then calls CheckMenuConfirm to retry, retry on an easier difficulty, go to a caravan or
 * return to the title screen. _availableButtons holds only the shown choices, so _currentButtonIdx
 * indexes that list rather than buttonChoices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LossScreen : MonoBehaviour
{
    public enum MenuChoiceType
    {
        Retry,      // reload level from checkpoint
        RetryEasier,      // reload level on easier difficulty
        Caravan,    // only available if there is a caravan to visit
        TitleScreen
    }
    [Serializable]
    public class MenuChoiceButton
    {
        public MenuChoiceType menuChoiceType;
        public Text buttonText;
        [LocalizedTextID]
        public string textID;
    }
    /// <summary>
    /// Assigned only when the easier retry is offered; CheckMenuConfirm applies it to the current
    /// game data.
    /// </summary>
    private DifficultyMode retryEasierDifficulty = DifficultyMode.None;

    public Text descriptionText;
    public Text gameTipText;  // an additional gametips text to shown at the same time
    [Multiline]
    public string[] gameTips;
    public Color selectedColor;
    public Color unselectedColor;

    /// <summary>
    /// Order here is the on-screen order; unavailable entries are hidden and skipped so the
    /// remaining ones stay contiguous for navigation.
    /// </summary>
    public MenuChoiceButton[] buttonChoices;  // can't use MsgChoiceButton here because we want to reorder choices when some are unavailable

    private List<MenuChoiceButton> _availableButtons;
    private int _currentButtonIdx = 0;
    private bool _isClosing;

    private void OnEnable()
    {
        InputManager input = InputManager.S;
        // Without the input manager nothing is rebuilt: the selection, button list and texts are
        // left as they were.
        if (input == null)
        {
            Debug.LogWarning("InputManager is not init yet");
            return;
        }
        // Every enable starts with the first available choice highlighted and confirm re-armed.
        _currentButtonIdx = 0;
        _isClosing = false;
        InitButtons();
        UpdateButtons();

        ResetEndTitle();
    }

    void InitButtons()
    {
        DataManager dataManager = DataManager.Instance;
        bool isReturnToCaravanAvailable = dataManager.IsReturnToCaravanAvailable();

        // The retry count is taken one ahead, so the easier option appears on every third loss: a
        // stored count of 2, 5 or 8 gives 3, 6 or 9, each divisible by 3. It also requires a
        // current difficulty above Easy.
        int currentRetryCount = Singleton<MetricsManager>.Instance.currentRetryCount + 1;
        bool isRetryEasierAvailable = currentRetryCount % 3 == 0 &&
                                      dataManager.currentGameData.gameDifficulty > DifficultyMode.Easy;

        // One enum step below the current difficulty.
        if (isRetryEasierAvailable) retryEasierDifficulty = dataManager.currentGameData.gameDifficulty - 1;

        Debug.Log("currentRetryCount "+currentRetryCount+", isRetryEasierAvailable "+isRetryEasierAvailable+ ", retryEasierDifficulty "+retryEasierDifficulty);
        _availableButtons = new List<MenuChoiceButton>();
        int amount = buttonChoices.Length;
        for (int i = 0; i < amount; i++)
        {
            MenuChoiceButton buttonChoice = buttonChoices[i];
            // don't add caravan choice if no caravan
            if (buttonChoice.menuChoiceType == MenuChoiceType.Caravan && !isReturnToCaravanAvailable)
            {
                // Hiding the text object removes the choice from view, and continue keeps it out
                // of _availableButtons.
                buttonChoice.buttonText.gameObject.SetActive(false);
                continue;
            }

            // don't add retry easier choice if it's not in the cycle
            if (buttonChoice.menuChoiceType == MenuChoiceType.RetryEasier)
            {
                if (!isRetryEasierAvailable)
                {
                    buttonChoice.buttonText.gameObject.SetActive(false);
                    continue;
                }

                // need to format the text to localized difficulty string
                var retryEasierDifficultyStr = dataManager.GetDifficultyDisplayName(retryEasierDifficulty);
                var locTextFormat = DialogController.S.GetLocalizedText(buttonChoice.textID);
                // The localized text is a format string whose {0} receives the easier difficulty's
                // display name.
                buttonChoice.buttonText.text = string.Format(locTextFormat, retryEasierDifficultyStr);
            }
            else
            {
                buttonChoice.buttonText.text = DialogController.S.GetLocalizedText(buttonChoice.textID);
            }

            _availableButtons.Add(buttonChoice);
        }
    }

    void CheckMenuConfirm()
    {
        GameManager gameManager = GameManager.S;
        DataManager dataManager = DataManager.Instance;

        var currentGameData = dataManager.currentGameData;

        // Indexes the available list, which matches what was highlighted.
        MenuChoiceType choiceType = _availableButtons[_currentButtonIdx].menuChoiceType;

        if (choiceType == MenuChoiceType.Retry || choiceType == MenuChoiceType.RetryEasier)
        {
            // Both normal and easier retries restart from the checkpoint, and the restart is
            // requested before the difficulty change.
            gameManager.RestartFromCheckpoint();

            if (choiceType == MenuChoiceType.RetryEasier)
            {
                currentGameData.SetDifficulty(retryEasierDifficulty);
                Debug.Log("Retry on easier gameDifficulty "+retryEasierDifficulty+", trophyDifficulty "+ currentGameData.trophyDifficulty);
            }
        }
        else if (choiceType == MenuChoiceType.Caravan)
        {
            // Tries to load the level stored for the current save file number; if that fails, the
            // area's caravan scene is loaded instead.
            bool loaded = dataManager.TryLoadLevelFromSlot(currentGameData.fileNumber);

            // Go to a normal area's caravan scene instead if current area don't have caravan in its sub-level
            if (!loaded)
            {
                gameManager.LoadLevel(dataManager.areaLevelData.caravanSceneName);
            }
        }
        else
        {
            gameManager.ReturnMainMenu();
        }
    }

    void ResetEndTitle()
    {
        string endTitle = GameManager.S.GetEndTitle();
        // An empty end title keeps the description already in the text component.
        if (!string.IsNullOrEmpty(endTitle))
        {
            descriptionText.text = endTitle;
        }

        if (gameTipText != null)
        {
            ShowGameTips();
        }
    }

    public void ShowGameTips()
    {
        // The int overload of Random.Range excludes the upper bound, giving an index from 0 to
        // Length-1, so gameTips needs at least one entry.
        int idx = UnityEngine.Random.Range(0, gameTips.Length);
        gameTipText.text = gameTips[idx];
    }


    void Update()
    {
        // After confirm, input is ignored until the menu closes, so the choice cannot fire twice.
        if (_isClosing) return;

        MusicManager msi = MusicManager.S;
        InputManager im = InputManager.S;
        if (im.GetConfirmButtonAnyPlayer())
        {
            msi.PlayShot(msi.sfx_confirm);
            // CheckMenuConfirm runs only after MenuManager has closed this object.
            MenuManager.S.CloseMenuThenCall(gameObject, CheckMenuConfirm);
            _isClosing = true;
            return;
        }

        int playerCount = im.playerCount;
        // Every player's axis is read in the same frame, so two players pushing the same way move
        // the highlight twice.
        for (int i = 0; i < playerCount; i++)
        {
            Vector2 offset = im.GetPlayerAxisOffset(i);
            var maxButCount = _availableButtons.Count;
            if (offset.y < 0.0f)
            {
                msi.PlayShot(msi.sfx_cursorDownRight);
                // Down wraps from the last choice to the first: with 3 choices, index 2 becomes
                // (2+1)%3 = 0.
                _currentButtonIdx = (_currentButtonIdx + 1) % maxButCount;
                UpdateButtons();
            }
            else if (offset.y > 0.0f)
            {
                msi.PlayShot(msi.sfx_cursorUpLeft);
                _currentButtonIdx--;
                // Up wraps from the first choice to the last.
                if (_currentButtonIdx < 0)
                    _currentButtonIdx = maxButCount - 1;
                UpdateButtons();
            }
        }
    }

    void UpdateButtons()
    {
        var maxButCount = _availableButtons.Count;
        for (int i = 0; i < maxButCount; i++)
        {
            // Only the highlighted choice gets selectedColor; all others are reset to
            // unselectedColor.
            _availableButtons[i].buttonText.color = (_currentButtonIdx == i) ? selectedColor : unselectedColor;
        }
    }
}
