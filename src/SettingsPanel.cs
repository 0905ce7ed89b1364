using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

// Base class with common behavior for Settings panels.
//
public class SettingsPanel : MonoBehaviour {

	// PUBLIC MEMBERS

	public GridLayoutGroup buttonLayoutGroup;
	/// <summary>
	/// When true, buttons beyond the visible columns are hidden and shown as the cursor scrolls,
	/// and the shared scroll arrows are driven by this panel.
	/// </summary>
	public bool isScrollingEnabled;

	public Text title;
	[LocalizedTextID]
	public string titleTextID;

	// PROTECTED MEMBERS

	protected List<SettingsButton> _availableSettingButtons;
	protected int _settingButtonRows;
	protected int _settingButtonCols;
	/// <summary>
	/// Columns needed to hold every available button at the visible row count; can exceed the
	/// visible column count when scrolling.
	/// </summary>
	private int _logicalButtonCols;
	/// <summary>
	/// Starts at -1 so the first SetScrollOffset(0) is never skipped by the no-change check.
	/// </summary>
	private int _scrollColOffset = -1;
	private Vector2 currButtonPos;
	protected SettingsButton _currSettingsButton;

	private Action _closeCallback;

	protected SettingsUI _settingsUI;

	public event Action PanelClosedEvent;
	/// <summary>
	/// Set by volume changes so player data is saved once on close, not on every press.
	/// </summary>
	protected bool savePreferencesOnClose;

	protected UITransition _uiTransition;

	public virtual void Open(SettingsUI settingsUI, Action closeCallback) {
		_settingsUI = settingsUI;
		_closeCallback = closeCallback;

		// Active before the buttons are gathered: a submenu panel is inactive until opened, and
		// inactive buttons are not found.
		gameObject.SetActive(true);

		// Buttons are gathered and the grid measured only on the first open; later opens keep the
		// list and restore the previous cursor.
		if (_availableSettingButtons == null) {
			InitOptionButtonGroup();
			UpdateRowColumnCounts();
		} else {
			// If the panel was open previously, we need to load the current cursor position.
			// If, however, this is the first time we're looking at the panel,
			// we need to wait for UI components to be set up first.
			SetCurrButtonPos(currButtonPos);
		}
		UpdateScrollArrowVisibility();

		if (title != null) {
			title.text = DialogController.S.GetLocalizedText(titleTextID);
		}
		_settingsUI.MenuUpdate();

		// Runs a frame later as well, because the scroll content is not laid out until then.
		StartCoroutine(DelaySetCurrButtonPos());
	}

	public virtual void Close() {
		if (savePreferencesOnClose) {
			savePreferencesOnClose = false;
			DataManager.Instance.SavePlayerData();
		}

		// Cleared so a confirm arriving after close finds no button and does nothing.
		_currSettingsButton = null;	// no longer using this button!
		gameObject.SetActive(false);
		if (PanelClosedEvent != null) {
			PanelClosedEvent();
		}
		if (_closeCallback != null) {
			_closeCallback();
		}
	}

	// Initialize the list of available setting buttons, using the following rules:
	// 1. Check if each setting button (excluding buttons in the BackdropButtons group)
	//		is available on the current platform. 
	//	  If not, hide the button.
	// 2. Create a list of available buttons, and attach close callbacks to
	//		any buttons that open submenus.
	protected virtual void InitOptionButtonGroup() {
		// Buttons marked Any always pass; others must match the console or non-console side of the
		// current platform.
		SettingsPlatformVisibility requiredPlatform = PlatformManager.IsConsolePlatform() ?
			SettingsPlatformVisibility.ConsoleOnly : SettingsPlatformVisibility.NonConsoleOnly;

		Transform transformToSearch = buttonLayoutGroup != null ? buttonLayoutGroup.transform : transform;
		var settingsButtons = transformToSearch.GetComponentsInChildren<SettingsButton>();
		_availableSettingButtons = new List<SettingsButton>();

		if (settingsButtons.Length == 0) {
			Debug.LogWarning(name + " no buttons found");
			return;
		}

		foreach (SettingsButton btn in settingsButtons) {
			bool isAvailable = btn.platformVisibility == SettingsPlatformVisibility.Any ||
			                   btn.platformVisibility == requiredPlatform;

			// Don't show difficulty option on title screen or when player data is not loaded
			// (or game has not started)
			//
			if (btn.action == SettingsButtonAction.ChooseDifficulty) {
				if (DataManager.Instance == null || DataManager.Instance.currentGameData == null || 
					TitleScreen.isTitleScreenActive) {
					
					isAvailable = false;
				}
			}

			btn.gameObject.SetActive(isAvailable);

			if (isAvailable) {
				if (btn.subMenu != null) {
					// Subscribed only on the first init, so the handler is not added twice for the
					// same submenu.
					btn.subMenu.PanelClosedEvent += OnCloseSubmenu;
				}
				btn.InitBackdropColor(_settingsUI.defaultColor, _settingsUI.highlightColor);
				_availableSettingButtons.Add(btn);
			}
		}
	}

	// Determine _settingButtonRows and _settingButtonCols based on the Settings buttons 
	// available on the current platform.
	//
	protected virtual void UpdateRowColumnCounts() { 
		if (buttonLayoutGroup != null) {
			Vector2 buttonGroupDimensions = buttonLayoutGroup.GetComponent<RectTransform>().rect.size;
			// Cells that fit, counting spacing on one side only: a 300-high area with 50-high
			// cells and 10 spacing gives (300+10)/(50+10) = 5 rows.
			_settingButtonRows = Mathf.FloorToInt((buttonGroupDimensions.y + buttonLayoutGroup.spacing.y) /
				(buttonLayoutGroup.cellSize.y + buttonLayoutGroup.spacing.y));
			_settingButtonCols = Mathf.FloorToInt((buttonGroupDimensions.x + buttonLayoutGroup.spacing.x) /
				(buttonLayoutGroup.cellSize.x + buttonLayoutGroup.spacing.x));
			// Buttons fill columns of _settingButtonRows each: 12 buttons over 5 rows gives
			// ceil(2.4) = 3 logical columns.
			_logicalButtonCols = Mathf.CeilToInt(_availableSettingButtons.Count / (float)_settingButtonRows);

			SetScrollOffset(0);

			// _settingButtons list goes left to right, then top to bottom
			if (buttonLayoutGroup.startCorner == GridLayoutGroup.Corner.UpperLeft) {
				SetCurrButtonPos(new Vector2(0, 0));
			} else {
				SetCurrButtonPos(new Vector2(0, 1));
			}

		} else {
			// sort settings buttons by position, first from top to bottom, then left to right
			// (gets around limitation of Unity Inspector that doesn't allow MultiSelect of the
			// GameObjects in a LayoutGroup)
			_availableSettingButtons.Sort(SortSettingsButtons);

			int selectableButtons = _availableSettingButtons.Count;
			_settingButtonCols = selectableButtons;

			// Assumes at least one available button; an empty list throws here.
			int yPos = (int)_availableSettingButtons[0].transform.position.y;
			// Assumes that _settingButtons may not be the same number of 
			// rows/columns are on screen (1x5 or 5x1 for example).
			for (int i = 1; i < selectableButtons; i++) {
				if ((int)_availableSettingButtons[i].transform.position.y != yPos) {
					// The first button whose rounded y differs from the first button's starts row
					// two, so its index equals the column count.
					_settingButtonCols = i;
					break;
				}
			}

			// A partial last row is counted: 7 buttons in rows of 3 gives 3 rows.
			_settingButtonRows = (selectableButtons + _settingButtonCols - 1) / _settingButtonCols;

			// make sure this SettingsButton is selected when you return
			// to the window, so the visual cursor matches what logically
			// happens.
			SetCurrButtonPos(new Vector2(0, 0));
		}
	}

	private int SortSettingsButtons(SettingsButton btn1, SettingsButton btn2) {
		Vector2 btn1Pos = btn1.transform.position;
		Vector2 btn2Pos = btn2.transform.position;

		// Compare the rounded integer value of the y positions.
		// If the two buttons' y positions are equal, sort by x position.
		//
		// Multiply first by -1 so that we sort from top to bottom, according to the layout group
		// (which have yPos 0 at its bottom most position)
		int yPos1 = Mathf.RoundToInt(btn1Pos.y);
		int yPos2 = Mathf.RoundToInt(btn2Pos.y);
		if (yPos1 == yPos2) {
			return btn1Pos.x.CompareTo(btn2Pos.x);
		} else {
			// Negated so larger y (higher on screen) sorts first.
			return -yPos1.CompareTo(yPos2);
		}
	}

	// Opens the submenu associated with the Settings button that was clicked on.
	// Sets the currently open submenu to the parent submenu.
	protected void OnOpenSubmenu() {
		MusicManager mm = MusicManager.S;
		mm.PlayShot(mm.sfx_sub);

		// Shoulder buttons are turned off while a submenu is open; OnCloseSubmenu restores them
		// except on the title screen.
		MenuManager.S.SetShoulderButtonsActive(false);

		gameObject.SetActive(false);
	}

	private void OnCloseSubmenu() {
		MenuManager.S.SetShoulderButtonsActive(!TitleScreen.isTitleScreenActive);
		
		SetCurrButtonPos(currButtonPos);
		UpdateScrollArrowVisibility();
		gameObject.SetActive(true);
	}

	private void SetScrollOffset(int scrollColOffset) {
		if (_scrollColOffset == scrollColOffset) {
			return;
		}

		_scrollColOffset = scrollColOffset;
		if (!isScrollingEnabled) {
			// Arrows are shared through SettingsUI, so a non-scrolling panel must hide them
			// itself.
			_settingsUI.leftScrollArrow.gameObject.SetActive(false);
			_settingsUI.rightScrollArrow.gameObject.SetActive(false);
			return;
		}

		int totalCount = _availableSettingButtons.Count;
		int minColOffset = _scrollColOffset;
		int maxColOffset = (_scrollColOffset + _settingButtonCols) - 1;

		for (int i = 0; i < totalCount; i++) {
			var settingButton = _availableSettingButtons[i];

			// Column index of a button assumes column-first filling: with 5 rows, buttons 0-4 are
			// column 0 and 5-9 are column 1.
			int currColOffset = i / _settingButtonRows;
			bool isButtonVisible = currColOffset >= minColOffset && currColOffset <= maxColOffset;
			settingButton.gameObject.SetActive(isButtonVisible);
		}

		UpdateScrollArrowVisibility();
	}

	private void UpdateScrollArrowVisibility() {
		if (isScrollingEnabled) {
			int maxColOffset = (_scrollColOffset + _settingButtonCols) - 1;
			_settingsUI.leftScrollArrow.gameObject.SetActive(_scrollColOffset > 0);
			// The right arrow shows while any logical column lies past the last visible one.
			_settingsUI.rightScrollArrow.gameObject.SetActive(maxColOffset < _logicalButtonCols - 1);
		} else {
			_settingsUI.leftScrollArrow.gameObject.SetActive(false);	
			_settingsUI.rightScrollArrow.gameObject.SetActive(false);	
		}
	}

	// Moves the cursor on Settings panel (buttons) in the specified direction.
	//
	protected virtual void MoveCursor(Vector2 offset) {
		if (offset == Vector2.zero) {
			return;
		}

		Vector2 newPos = currButtonPos + offset;
		if (isScrollingEnabled) {
			// Stop the cursor immediately if we're outside of the bounds.
			if (newPos.x >= _logicalButtonCols || newPos.x < 0) {
				return;
			}
			int maxVisibleCols = _settingButtonCols - 1;
			// Scroll left/right if newX is no longer within the bounds.
			if (newPos.x > _scrollColOffset + maxVisibleCols) {
				// Moving right past the visible edge scrolls so the new column becomes the last
				// visible one.
				SetScrollOffset((int)newPos.x - maxVisibleCols);
			} else if (newPos.x < _scrollColOffset) {
				SetScrollOffset((int)newPos.x);
			}
		}
		// wrap column if input goes left or right past the first or last column
		else if (newPos.x >= _settingButtonCols) {
			newPos.x -= _settingButtonCols;
		} else if (newPos.x < 0) {
			newPos.x += _settingButtonCols;
		}
		
		// wrap row if input goes up or down past the first or last row
		if (newPos.y >= _settingButtonRows) {
			newPos.y -= _settingButtonRows;
		} else if (newPos.y < 0) {
			newPos.y += _settingButtonRows;
		}

		MusicManager mm = MusicManager.S;
		// Left and up share one sound; right, down and diagonals share the other.
		if (offset.x < 0 || offset.y > 0) {
			mm.PlayShot(mm.sfx_cursorUpLeft);
		} else {
			mm.PlayShot(mm.sfx_cursorDownRight);	
		}

		// After a scroll, newly shown buttons are positioned only next frame, so the highlight is
		// placed then.
		if (isScrollingEnabled) {
			currButtonPos = newPos;
			StartCoroutine(DelaySetCurrButtonPos());
		} else {
			SetCurrButtonPos(newPos);
		}
	}

	// The scroll content exists one frame after Open() is called. So we'll
	// wait one frame before we try to position the cursor.
	IEnumerator DelaySetCurrButtonPos() {
		yield return null;
		SetCurrButtonPos(currButtonPos);
	}

	// Updates the highlighted SettingsButton to match position newPos.
	//
	protected virtual void SetCurrButtonPos(Vector2 newPos) {
		currButtonPos = newPos;

		int buttonListIndex;
		if (buttonLayoutGroup != null && buttonLayoutGroup.startAxis == GridLayoutGroup.Axis.Vertical) {
			// The index formula must match the layout's fill axis: vertical fills columns first,
			// so x*rows+y; otherwise row-major, y*cols+x.
			buttonListIndex = (int)((newPos.x * _settingButtonRows) + newPos.y);
		} else {
			buttonListIndex = (int)((newPos.y * _settingButtonCols) + newPos.x);
		}

		// Bad position. Do nothing.
		if (buttonListIndex >= _availableSettingButtons.Count) {
			return;
		}

		var selectedButton = _availableSettingButtons[buttonListIndex];
		_currSettingsButton = selectedButton;

		// Move the cursor (button highlight) to the currently selected SettingsButton.
		_settingsUI.buttonHighlight.position = _currSettingsButton.backdropImage.transform.position;

		// Display the description of the button currently under the cursor.
		// We use an empty title here by default.
		_settingsUI.descriptionTitle.text = string.Empty;
		_settingsUI.descriptionText.text = _currSettingsButton.GetLocalizedDescription();
	}

	// Confirms the option that the current button in the settings menu represents.
	//
	protected virtual void ConfirmCurrentButton() {
		if (_currSettingsButton == null) {
			return;
		}
		
		switch (_currSettingsButton.action) {
			case SettingsButtonAction.OpenSubMenu: {
				OnOpenSubmenu();
				// OnOpenSubmenu hides this panel first; the submenu reopens it through
				// OnCloseSubmenu.
				_currSettingsButton.subMenu.Open(_settingsUI, OnCloseSubmenu);
				break;
			}
			case SettingsButtonAction.ChooseDifficulty: {
				_settingsUI.OnOpenExclusiveSubmenu();
				GameObject diffPopupGO = MenuManager.S.GetMenuGO(MenuType.DifficultyPopup);
				diffPopupGO.GetComponent<DifficultyPopup>().SetDifficultySelectedCallback(OnDifficultySelected, OnDifficultyCancelled);
				_uiTransition = GUIDisplayManager.SetUiActive(diffPopupGO, true, null);
				break;
			}
			default: {
				SettingsButtonType subAction = _currSettingsButton.subAction;
				MusicManager mm = MusicManager.S;
				switch (subAction) {
					case SettingsButtonType.BGMVolumeDown:
						// Volume moves in steps of 0.1 within 0 to 1; at either end the press
						// plays the invalid sound and changes nothing.
						if (mm.musicVolume > 0) {
							mm.IncrementMusicVolume(-0.1f);
							_settingsUI.UpdateAudioButtons();
							OnPanelChanged();
							savePreferencesOnClose = true;
							mm.PlayShot(mm.sfx_subBack);
						} else {
							mm.PlayShot(mm.sfx_invalid);
						}
						break;
					case SettingsButtonType.BGMVolumeUp:
						if (mm.musicVolume < 1.0f) {
							mm.IncrementMusicVolume(0.1f);
							_settingsUI.UpdateAudioButtons();
							OnPanelChanged();
							savePreferencesOnClose = true;
							mm.PlayShot(mm.sfx_sub);
						} else {
							mm.PlayShot(mm.sfx_invalid);
						}
						break;
					case SettingsButtonType.SFXVolumeDown:
						if (mm.sfxVolume > 0) {
							mm.IncrementSfxVolume(-0.1f);
							_settingsUI.UpdateAudioButtons();
							OnPanelChanged();
							savePreferencesOnClose = true;
							mm.PlayShot(mm.sfx_subBack);
						} else {
							mm.PlayShot(mm.sfx_invalid);
						}
						break;
					case SettingsButtonType.SFXVolumeUp:
						if (mm.sfxVolume < 1.0f) {
							mm.IncrementSfxVolume(0.1f);
							_settingsUI.UpdateAudioButtons();
							OnPanelChanged();
							savePreferencesOnClose = true;
							mm.PlayShot(mm.sfx_sub);
						} else {
							mm.PlayShot(mm.sfx_invalid);
						}
						break;
					// Camera mode changes are not flagged for save on close, unlike volume.
					case SettingsButtonType.SplitCamModeAlwaysOn: {
						CameraManager cm = CameraManager.S;
						cm.SetCameraMode(CameraMode.MiddlePoint, true);
						_settingsUI.UpdateCameraModeButtons();
						OnPanelChanged();
						mm.PlayShot(mm.sfx_sub);
						break;
					}
					case SettingsButtonType.SplitCamModeMultiplayer: {
						CameraManager cm = CameraManager.S;
						cm.SetCameraMode(CameraMode.SingleHero, true);
						_settingsUI.UpdateCameraModeButtons();
						OnPanelChanged();
						mm.PlayShot(mm.sfx_sub);
						break;
					}
					case SettingsButtonType.ViewTrophies: {
						Singleton<PlatformManager>.Instance.platform.ViewTrophies();
						break;
					}
					case SettingsButtonType.OpenStore: {
						Singleton<PlatformManager>.Instance.platform.OpenStore();
						break;
					}
					case SettingsButtonType.VibrateOff:
					{
						SetRumbleEnabled(false);
						break;
					}
					case SettingsButtonType.VibrateOn:
					{
						SetRumbleEnabled(true);
						break;
					}
					case SettingsButtonType.AutoSaveOff: {
						SetAutoSaveEnabled(false);
						break;
					}
					case SettingsButtonType.AutoSaveOn: {
						SetAutoSaveEnabled(true);
						break;
					}
					default: {
						Debug.LogWarning("Not supported: " + _currSettingsButton.subAction);
						break;
					}
				}
				break;
			}
		}
	}

	private void OnDifficultySelected(DifficultyMode difficulty) {
		DataManager dm = DataManager.Instance;
		// Nothing is saved when no game is loaded or the chosen difficulty equals the current one;
		// the popup still closes.
		if (dm.currentGameData != null && dm.currentGameData.gameDifficulty != difficulty) {
			dm.currentGameData.gameDifficulty = difficulty;
			// update the trophy difficulty, if the new difficulty is easier than the current trophy diff
			if (difficulty < dm.currentGameData.trophyDifficulty) {
				dm.currentGameData.trophyDifficulty = difficulty;
			}

			Level level = LevelManager.S != null ? LevelManager.S.level : null;
			// The level type decides which restore point is recorded before saving the game.
			if (level is CaravanLevel) {
				dm.SetCaravanRestorePoint();
			} else if (level != null) {
				dm.SetTmpData();
			}
			dm.SaveCurrentGame();
			Debug.Log("New difficulty " + difficulty + ", trophy " + dm.currentGameData.trophyDifficulty );
		}
		_settingsUI.OnCloseExclusiveSubmenu(this);
	}

	private void OnDifficultyCancelled() {
		_settingsUI.OnCloseExclusiveSubmenu(this);
	}

	// allow subclasses to apply updates if they need to, as needed
	protected virtual void OnPanelChanged()
	{

	}

	protected virtual void Update() {
		// Input is ignored until the difficulty popup's transition ends.
		if (_uiTransition != null) {
			if (_uiTransition.IsTransitionInProgress()) {
				return;
			} else {
				_uiTransition = null;
			}
		}

		int numPlayers = InputManager.S.playerCount;
		for (int pNum = 0; pNum < numPlayers; pNum++) {
			// The first player pressing confirm or cancel ends input handling for the frame;
			// cursor moves from players after that one are skipped.
			if (InputManager.S.GetButtonDown(InputManager.S.confirmActionID, pNum)) {
				ConfirmCurrentButton();
				break;
			} else if (InputManager.S.GetButtonDown(InputManager.S.cancelActionID, pNum) ||
				InputManager.S.GetButtonDown(InputActionID.Pause, pNum)) {
				Close();
				break;
			}

			Vector2 offset = InputManager.S.GetPlayerAxisOffset(pNum);
			MoveCursor(offset);
		}
	}

	private void SetRumbleEnabled(bool enabled) {
		InputManager.S.SetRumbleEnabled(enabled);
		// Both buttons of the pair are recolored so the highlight follows the new state.
		foreach (var settingButton in _availableSettingButtons) {
			if (settingButton.subAction == SettingsButtonType.VibrateOff) {
				settingButton.backdropImage.color = enabled ? _settingsUI.defaultColor : _settingsUI.highlightColor;
			} else if (settingButton.subAction == SettingsButtonType.VibrateOn) {
				settingButton.backdropImage.color = enabled ? _settingsUI.highlightColor : _settingsUI.defaultColor;
			}
		}
	}

	private void SetAutoSaveEnabled(bool enabled) {
		DataManager.Instance.SetAutoSaveEnabled(enabled);
		foreach (var settingButton in _availableSettingButtons) {
			if (settingButton.subAction == SettingsButtonType.AutoSaveOff) {
				settingButton.backdropImage.color = enabled ? _settingsUI.defaultColor : _settingsUI.highlightColor;
			}
			else if (settingButton.subAction == SettingsButtonType.AutoSaveOn) {
				settingButton.backdropImage.color = enabled ? _settingsUI.highlightColor : _settingsUI.defaultColor;
			}
		}
	}
}
