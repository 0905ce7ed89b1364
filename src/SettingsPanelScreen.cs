/*
 * Lets the player choose fullscreen or windowed mode and a resolution from a scrolling list.
 * InitOptionButtonGroup collects Screen.resolutions up to a width cap, merges them with
 * MenuManager's windowed sizes without repeats, and sorts both lists by width and then height. The
 * merged list is the one shown. Left or right switches between the resolution panel and the mode
 * button that matches the current screen mode. Up or down toggles between the two mode buttons or
 * moves a scrolling row cursor, where the entry is the row plus _scrollOffset. Confirming applies
 * a resolution through GameManager or switches mode, and a mode change refreshes the buttons and
 * list one frame later.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Collections;

public class SettingsPanelScreen : SettingsPanel
{
	public RectTransform resolutionsParent;
	public SettingsButton resPanelButton;
	public Image resPanelImage;
	public GameObject resScrollArrows;

	public SettingsButton fullscreenButton;
	public SettingsButton windowButton;

	List<Vector2> fullscreenResolutions;
	List<Vector2> allWindowedResolutions;

	List<Vector2> _currResList;

	List<Button> _resButtons;
	/// <summary>
	/// _currResIdx and _selectedResIdx index _currResList, and -1 means the last set resolution was
	/// not found. _currBtnIdx is a button row.
	/// </summary>
	int _currResIdx;
	int _scrollOffset;
	int _selectedResIdx = -1;
	int _currBtnIdx;

	public override void Open(SettingsUI settingsUI, System.Action closeCallback)
	{
		base.Open(settingsUI, closeCallback);

		UpdateScreenModeButtons();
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

		int maxW = MenuManager.S.maxSupportedResolutionWidth;

		//Get all the resolutions under max res (to show for fullscreen)
		fullscreenResolutions = new List<Vector2>();
		// Each Resolution also carries a refresh rate. Keeping only width and height can therefore
		// put the same size into fullscreenResolutions more than once.
		foreach (var res in Screen.resolutions)
		{
			if (res.width <= maxW)
			{
				fullscreenResolutions.Add(new Vector2(res.width, res.height));
			}
		}

		//Get all the windowed resolutions and fullscreen resolutions
		allWindowedResolutions = new List<Vector2>();

		allWindowedResolutions.AddRange(MenuManager.S.windowedResolutions);
		foreach (var res in fullscreenResolutions)
		{
			// Vector2 equality decides membership, so each fullscreen size is added at most once
			// beyond the configured windowed sizes.
			if (!allWindowedResolutions.Contains(res))
			{
				allWindowedResolutions.Add(res);
			}
		}

		//Sort the lists so the results are nice
		fullscreenResolutions.Sort(CompareResolutions);
		allWindowedResolutions.Sort(CompareResolutions);
		
		_resButtons = new List<Button>(resolutionsParent.GetComponentsInChildren<Button>());

		UpdateResolutionsList();
	}

	/// <summary>
	/// Orders by whole-pixel width, then by height. For example, 1280x1024 sorts after 1280x720 and
	/// before 1600x900.
	/// </summary>
	int CompareResolutions(Vector2 a, Vector2 b)
	{
		if ((int)a.x == (int)b.x)
		{
			return ((int)a.y).CompareTo((int)b.y);
		}
		return ((int)a.x).CompareTo((int)b.x);
	}

	protected void UpdateResolutionsList()
	{
		_currResIdx = -1;
		_selectedResIdx = -1;

		// The list entry matching the last resolution set becomes both the cursor and the
		// selection. If none matches, the row and offset keep their previous values.
		var resRes = GameManager.S.lastResolutionSet;
		int currW = resRes.width;
		int currH = resRes.height;

		_currResList = allWindowedResolutions;

		int totalResults = _currResList.Count;
		for (int i = 0; i < totalResults; i++)
		{
			var res = _currResList[i];
			if ((int)res.x == currW && (int)res.y == currH)
			{
				_currResIdx = i;
				_selectedResIdx = i;
			}
		}

		int numResBtns = _resButtons.Count;
		resScrollArrows.SetActive( totalResults > numResBtns );

		if (_selectedResIdx > -1)
		{
			_currBtnIdx = _selectedResIdx;
			if (_currBtnIdx >= numResBtns)
			{
				// For example, with 6 buttons and 10 resolutions and the current one at index 8,
				// offset = min(8, 4) = 4 and the row is 4.
				_scrollOffset = Mathf.Min(_currBtnIdx, Mathf.Max(0, totalResults - numResBtns));
				_currBtnIdx = _selectedResIdx - _scrollOffset;
			}
		}

		UpdateResButtonsList();
	}

	protected void UpdateResButtonsList()
	{
		int totalResults = _currResList.Count;
		int numResBtns = _resButtons.Count;
		for (int i = 0; i < numResBtns; i++)
		{
			var btn = _resButtons[i];
			// The Button component is disabled, and its colour is set directly below.
			btn.enabled = false;
			int finalIdx = i + _scrollOffset;
			string btnString = string.Empty;
			if (finalIdx < totalResults)
			{
				var res = _currResList[finalIdx];
				btnString = string.Format("{0} x {1}", (int)res.x, (int)res.y);
			}

			var text = btn.GetComponentInChildren<Text>();
			if (text != null)
			{
				text.text = btnString;
			}

			// The selected resolution shows pressedColor, the cursor row shows highlightedColor
			// and every other row shows normalColor.
			if (finalIdx == _selectedResIdx)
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
		_settingsUI.buttonHighlight.gameObject.SetActive(true);

		base.Close();
	}

	protected override void SetCurrButtonPos(Vector2 newPos)
	{
		// newPos is not used. The highlight and description simply follow _currSettingsButton,
		// which falls back to the first available button.
		if (_currSettingsButton == null)
		{
			_currSettingsButton = _availableSettingButtons[0];
		}

		_settingsUI.buttonHighlight.position = _currSettingsButton.backdropImage.transform.position;

		_settingsUI.descriptionTitle.text = string.Empty;
		_settingsUI.descriptionText.text = _currSettingsButton.GetLocalizedDescription();

		bool isResPanelBtn = _currSettingsButton == resPanelButton;

		_settingsUI.buttonHighlight.gameObject.SetActive(!isResPanelBtn);
		resPanelImage.color = isResPanelBtn ? _settingsUI.highlightColor : _settingsUI.defaultColor;
	}

	protected override void MoveCursor(Vector2 offset)
	{
		if (offset == Vector2.zero)
		{
			return;
		}

		bool isResPanelBtn = _currSettingsButton == resPanelButton;

		if (offset.x != 0)
		{
			if (isResPanelBtn)
			{
				// Leaving the list sideways lands on the mode button that matches the current
				// screen mode.
				_currSettingsButton = Screen.fullScreen ? fullscreenButton : windowButton;
			}
			else
			{
				_currSettingsButton = resPanelButton;
			}

			SetCurrButtonPos(Vector2.zero);
		}
		else if (!isResPanelBtn && offset.y != 0)
		{
			// Any vertical move on a mode button flips to the other mode button.
			_currSettingsButton = _currSettingsButton == fullscreenButton ? windowButton : fullscreenButton;
			SetCurrButtonPos(Vector2.zero);
		}
		else if (isResPanelBtn && offset.y != 0)
		{
			int prevBtnIdx = _currBtnIdx;
			int prevResIdx = _currResIdx;
			
			_currBtnIdx -= (int)offset.y;

			int numResBtns = Mathf.Min(_currResList.Count, _resButtons.Count);
			int totalResults = _currResList.Count;

			bool shouldUpdateList = false;
			// For example, with 6 buttons and 10 entries, moving down from row 5 at offset 4 gives
			// row 6. Since 6 + 4 is not below 10, the cursor wraps to row 0 with offset 0. Moving
			// up from row 0 at offset 0 wraps to row 5 with offset 4.
			if (_currBtnIdx >= numResBtns)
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
					_currBtnIdx = numResBtns - 1;
					_scrollOffset = Mathf.Max(0, totalResults - numResBtns);
				}
				shouldUpdateList = true;
			}

			_currResIdx = _currBtnIdx + _scrollOffset;

			if (shouldUpdateList)
			{
				UpdateResButtonsList();
			}
			else
			{
				// Without scrolling, only the previous and current rows are recoloured. The
				// previous row keeps pressedColor if it holds the selected resolution.
				var prevResBtn = prevBtnIdx > -1 ? _resButtons[prevBtnIdx] : null;
				if (prevResBtn != null)
				{
					if (prevResIdx == _selectedResIdx)
					{
						prevResBtn.image.color = prevResBtn.colors.pressedColor;
					}
					else
					{
						prevResBtn.image.color = prevResBtn.colors.normalColor;
					}
				}

				var curResBtn = _resButtons[_currBtnIdx];
				curResBtn.image.color = curResBtn.colors.highlightedColor;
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

		bool isResPanelBtn = _currSettingsButton == resPanelButton;

		if (isResPanelBtn)
		{
			// Confirming the resolution that is already selected does nothing.
			if (_selectedResIdx != _currResIdx)
			{
				// The old selection's row depends on the scroll, and it is recoloured only if that
				// row is visible.
				int prevResBtnIdx = _selectedResIdx - _scrollOffset;
				if (prevResBtnIdx > -1 && prevResBtnIdx < _resButtons.Count)
				{
					var prevResBtn = _resButtons[prevResBtnIdx];
					prevResBtn.image.color = prevResBtn.colors.normalColor;
				}
				_selectedResIdx = _currResIdx;

				var curResBtn = _resButtons[_currBtnIdx];
				curResBtn.image.color = curResBtn.colors.pressedColor;

				var res = _currResList[_currResIdx];
				GameManager.S.SetResolution((int)res.x, (int)res.y);

				musicMan.PlayShot(musicMan.sfx_sub);
			}
		}
		else if( _currSettingsButton.subAction == SettingsButtonType.WindowedMode && Screen.fullScreen)
		{
			GameManager.S.SetFullScreen(false);

			musicMan.PlayShot(musicMan.sfx_sub);

			// The buttons and list are refreshed one frame later, when Screen.fullScreen and
			// lastResolutionSet are read again.
			StartCoroutine(DelayUpdateScreenMode(false));
		}
		else if (_currSettingsButton.subAction == SettingsButtonType.FullscreenMode && !Screen.fullScreen)
		{
			GameManager.S.SetFullScreen(true);
			
			musicMan.PlayShot(musicMan.sfx_sub);

			StartCoroutine(DelayUpdateScreenMode(true));
		}
		
	}

	IEnumerator DelayUpdateScreenMode(bool fullScreen)
	{
		yield return null;
		UpdateScreenModeButtons();
		UpdateResolutionsList();
	}

	public void UpdateScreenModeButtons()
	{
		// The button for the active mode is highlighted and the other uses the default colour.
		bool isWindowed = !Screen.fullScreen;
		fullscreenButton.backdropImage.color = isWindowed ? _settingsUI.defaultColor : _settingsUI.highlightColor;
		windowButton.backdropImage.color = isWindowed ? _settingsUI.highlightColor : _settingsUI.defaultColor;
	}
}
