/*
 * Shows the available languages in a fixed set of scroll buttons and applies the one the player
 * confirms. availableLanguages holds the full list and _scrollOffset maps button rows to list
 * entries, so the entry shown in a row is that row plus the offset. Moving up or down while the
 * scroll panel button is current moves a row cursor; at either edge it scrolls the window or wraps
 * to the other end. Confirming a different language sets it through DialogController, recolours
 * the affected buttons and plays a sound.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class SettingsPanelLanguage : SettingsPanel
{
	public RectTransform languagesParent;
	public SettingsButton scrollPanelButton;
	public Image scrollPanelImage;
	public GameObject scrollArrows;

	List<Button> _scrollButtons;
	List<LanguageInfo> availableLanguages;

	/// <summary>
	/// _currLanguageIdx and _selectedButtonIdx both index availableLanguages, and -1 means the
	/// current language was not found. _currBtnIdx is a button row.
	/// </summary>
	int _currLanguageIdx;
	int _scrollOffset;
	int _selectedButtonIdx = -1;
	int _currBtnIdx;



	public override void Open(SettingsUI settingsUI, System.Action closeCallback)
	{
		// The language list is stored before base.Open runs.
		availableLanguages = DialogController.S.availableLanguages;

		base.Open(settingsUI, closeCallback);
	}

	protected override void UpdateRowColumnCounts()
	{
		// The option buttons form a single row, with one column per button.
		_settingButtonCols = _availableSettingButtons.Count;
		_settingButtonRows = 1;

		SetCurrButtonPos(new Vector2(0f, 0f));
	}

	protected override void InitOptionButtonGroup()
	{
		base.InitOptionButtonGroup();

		// One scroll button exists for each Button under languagesParent, and their count is the
		// size of the visible window.
		_scrollButtons = new List<Button>(languagesParent.GetComponentsInChildren<Button>());

		UpdateScrollList();
	}


	protected void UpdateScrollList()
	{
		_currLanguageIdx = -1;
		_selectedButtonIdx = -1;

		var currLan = DialogController.S.GetLanguage();
		int totalResults = availableLanguages.Count;

		// If several entries share the current code, the last match wins.
		for (int i = 0; i < totalResults; i++)
		{
			var langauge = availableLanguages[i];
			if (langauge.languageCode == currLan)
			{
				_currLanguageIdx = i;
				_selectedButtonIdx = i;
			}
		}

		scrollArrows.SetActive( totalResults > _scrollButtons.Count );

		if (_selectedButtonIdx > -1)
		{
			_currBtnIdx = _selectedButtonIdx;
			// For example, with 8 buttons and 12 languages and the current language at index 10,
			// offset = min(10, 4) = 4 and the row is 6. If the index fits in the first window, the
			// offset keeps its previous value.
			if (_currBtnIdx >= _scrollButtons.Count)
			{
				_scrollOffset = Mathf.Min(_currBtnIdx, Mathf.Max(0, totalResults - _scrollButtons.Count));
				_currBtnIdx = _selectedButtonIdx - _scrollOffset;
			}
		}

		UpdateScrollButtonsList();
	}


	protected void UpdateScrollButtonsList()
	{
		int totalResults = availableLanguages.Count;
		int numBtns = _scrollButtons.Count;

		for (int i = 0; i < numBtns; i++)
		{
			var btn = _scrollButtons[i];
			// The Button component is disabled, and its colour is set directly below.
			btn.enabled = false;
			int idx = i + _scrollOffset;
			string btnString = idx < totalResults ? availableLanguages[idx].displayName : string.Empty;

			var text = btn.GetComponentInChildren<Text>();
			if (text != null)
			{
				text.text = btnString;
			}

			// The selected language shows pressedColor, the cursor row shows highlightedColor and
			// every other row shows normalColor. Selection takes priority when a row is both.
			if (idx == _selectedButtonIdx)
			{
				btn.image.color = btn.colors.pressedColor;
			}
			else if (i == _currBtnIdx)
			{
				btn.image.color = btn.colors.highlightedColor;
			}
			else
			{
				btn.image.color = btn.colors.normalColor;
			}
		}
	}


	public override void Close()
	{
		// The shared highlight may have been hidden while the scroll panel was current.
		_settingsUI.buttonHighlight.gameObject.SetActive(true);

		base.Close();
	}

	protected override void SetCurrButtonPos(Vector2 newPos)
	{
		base.SetCurrButtonPos(newPos);

		bool isScrollPanelBtn = _currSettingsButton == scrollPanelButton;

		// On the scroll panel the list rows show the cursor, so the shared highlight is hidden and
		// the panel image is tinted instead.
		_settingsUI.buttonHighlight.gameObject.SetActive(!isScrollPanelBtn);
		scrollPanelImage.color = isScrollPanelBtn ? _settingsUI.highlightColor : _settingsUI.defaultColor;
	}

	protected override void MoveCursor(Vector2 offset)
	{
		if (offset == Vector2.zero)
		{
			return;
		}

		base.MoveCursor(offset);

		bool isScrollPanelBtn = _currSettingsButton == scrollPanelButton;
		if (isScrollPanelBtn && offset.y != 0)
		{
			int prevBtnIdx = _currBtnIdx;
			int prevLanguageIdx = _currLanguageIdx;

			// A positive y (up) moves to a lower row index.
			_currBtnIdx -= (int)offset.y;

			int totalResults = availableLanguages.Count;
			// Caps the row count at the list length, so a short list wraps at its last entry.
			int numBtns = Mathf.Min(totalResults, _scrollButtons.Count);

			bool shouldUpdateList = false;
			// For example, with 8 buttons and 12 languages, moving down from row 7 at offset 3
			// gives 8. Since 8 + 3 < 12, the offset becomes 4 and the row 7. At offset 4, 8 + 4 is
			// not below 12, so the cursor wraps to row 0 with offset 0.
			if (_currBtnIdx >= numBtns)
			{
				if (_currBtnIdx + _scrollOffset < totalResults)
				{   //at the bottom of panel but not bottom of list, so we scroll
					_scrollOffset++;
					_currBtnIdx--;
				}
				else
				{   //at the bottom of the list - go to top and show from beginning
					_currBtnIdx = 0;
					_scrollOffset = 0;
				}
				shouldUpdateList = true;
			}
			else if (_currBtnIdx < 0)
			{
				if (_scrollOffset > 0)
				{   //at the top of panel but not top of list, so we scroll
					_scrollOffset--;
					_currBtnIdx++;
				}
				else
				{   //at the top of the list - go to bottom and show the end
					_currBtnIdx = numBtns - 1;
					_scrollOffset = Mathf.Max(0, totalResults - numBtns);
				}
				shouldUpdateList = true;
			}

			_currLanguageIdx = _currBtnIdx + _scrollOffset;

			if (shouldUpdateList)
			{
				UpdateScrollButtonsList();
			}
			else
			{
				// Without scrolling, only the two affected buttons are recoloured. The previous
				// row goes back to pressedColor if it holds the selected language.
				var prevBtn = prevBtnIdx > -1 ? _scrollButtons[prevBtnIdx] : null;
				if (prevBtn != null)
				{
					if (prevLanguageIdx == _selectedButtonIdx)
					{
						prevBtn.image.color = prevBtn.colors.pressedColor;
					}
					else
					{
						prevBtn.image.color = prevBtn.colors.normalColor;
					}
				}

				var curBtn = _scrollButtons[_currBtnIdx];
				curBtn.image.color = curBtn.colors.highlightedColor;
			}
		}
	}

	protected override void ConfirmCurrentButton()
	{
		if (_currSettingsButton == null)
		{
			return;
		}

		var musicMan = MusicManager.S;
		bool isScrollPanelBtn = _currSettingsButton == scrollPanelButton;

		// Confirming the language that is already selected does nothing.
		if (isScrollPanelBtn && _selectedButtonIdx != _currLanguageIdx)
		{
			// The old selection's row depends on the scroll, and it is recoloured only if that row
			// is visible.
			int prevSelectedBtnIdx = _selectedButtonIdx - _scrollOffset;
			if (prevSelectedBtnIdx > -1 && prevSelectedBtnIdx < _scrollButtons.Count)
			{
				var prevSelectedBtn = _scrollButtons[prevSelectedBtnIdx];
				prevSelectedBtn.image.color = prevSelectedBtn.colors.normalColor;
			}

			_selectedButtonIdx = _currLanguageIdx;

			var btn = _scrollButtons[_currBtnIdx];
			btn.image.color = btn.colors.pressedColor;

			var languageCode = availableLanguages[_currLanguageIdx].languageCode;
			DialogController.S.SetLanguage(languageCode);

			musicMan.PlayShot(musicMan.sfx_sub);
		}
	}
}
