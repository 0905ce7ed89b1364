/*
 * Lets each of two players choose keyboard, gamepad or no controller, and opens a Rewired control
 * mapper for rebinding. Open subscribes RefreshButtons to player-count changes and Close removes
 * it. RefreshButtons tints the button that matches each player's current controller. The toggle
 * action polled in Update opens the full mapper, and confirming a gamepad button opens the
 * assign-controller window. Either window sets isRewiredWindowOpen, which blocks this panel's own
 * input until a close handler, deferred by one frame, recounts players, saves input data, destroys
 * the mapper instance and restores the bottom bar.
 */
using UnityEngine;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine.UI;

using System.Collections.Generic;

public class SettingsPanelInput : SettingsPanel
{
	/// <summary>
	/// Update polls this action to open the full control mapper, and it is also shown as the left
	/// bottom-bar hint.
	/// </summary>
	public const InputActionID openInputMapperAction = InputActionID.UIToggle;

	/// <summary>
	/// When assigned, labelP1 and labelP2 are filled from their localized text IDs on each Open.
	/// </summary>
	public Text labelP1;
	[LocalizedTextIDAttribute]
	public string labelP1TextID;

	public Text labelP2;
	[LocalizedTextIDAttribute]
	public string labelP2TextID;

	ControlMapper _controlMapper;
	/// <summary>
	/// UnassignController sets this flag; it is recomputed from player-count and controller changes
	/// when the assign window closes.
	/// </summary>
	bool controlMapperNeedsRedraw;

	/// <summary>
	/// Both option lists are built on the first UpdateBottomBarUI call and reused afterwards.
	/// </summary>
	List<BottomBarDisplayOption> leftAlignedOptions;
	List<BottomBarDisplayOption> rightAlignedOptions;

	/// <summary>
	/// These are the two navigation rows. Horizontal moves stay in the current row, and vertical
	/// moves jump to the other row.
	/// </summary>
	List<SettingsButton> buttonsP1;
	List<SettingsButton> buttonsP2;

	/// <summary>
	/// True while a Rewired window owns input. Update returns early, so this panel ignores menu
	/// input until HandleAssignControllerWindowClosed resets it.
	/// </summary>
	bool isRewiredWindowOpen;

	public override void Open(SettingsUI settingsUI, System.Action closeCallback)
	{
		base.Open(settingsUI, closeCallback);

		if (labelP1 != null)
		{
			labelP1.text = DialogController.S.GetLocalizedText(labelP1TextID);
			labelP2.text = DialogController.S.GetLocalizedText(labelP2TextID);
		}

		// Keeps the button tints correct if players join or leave while the panel is open. Close
		// removes this same handler.
		InputManager.S.PlayerCountChangedEvent += RefreshButtons;

		UpdateBottomBarUI();
		RefreshButtons();
	}

	public override void Close()
	{
		base.Close();

		InputManager.S.PlayerCountChangedEvent -= RefreshButtons;

		// Hands the bottom bar back to the settings UI's own hints, replacing this panel's
		// options.
		_settingsUI.UpdateBottomBarUI();
	}

	protected override void InitOptionButtonGroup()
	{
		base.InitOptionButtonGroup();

		buttonsP1 = new List<SettingsButton>();
		buttonsP2 = new List<SettingsButton>();

		// Buttons with any other subAction join neither row, so MoveCursor cannot reach them.
		foreach (var btn in _availableSettingButtons)
		{
			switch (btn.subAction)
			{
				case SettingsButtonType.Player1Keyboard:
				case SettingsButtonType.Player1Gamepad:
					buttonsP1.Add(btn);
					break;
				case SettingsButtonType.Player2OFF:
				case SettingsButtonType.Player2Gamepad:
					buttonsP2.Add(btn);
					break;
			}
		}

		// The cursor starts on the first available button, which requires at least one to exist.
		_currSettingsButton = _availableSettingButtons[0];
	}

	void RefreshButtons()
	{
		var im = InputManager.S;
		var p1Controller = im.GetCurrentController(0);
		var p2Controller = im.GetCurrentController(1);

		// For example, if player 1 uses a joystick and player 2 has no controller, Player1Gamepad
		// and Player2OFF get highlightColor and the other two get defaultColor.
		foreach (var btn in _availableSettingButtons)
		{
			bool match = false;

			switch (btn.subAction)
			{
				case SettingsButtonType.Player1Keyboard:
					match = p1Controller is Keyboard;
					break;
				case SettingsButtonType.Player1Gamepad:
					match = p1Controller is Joystick;
					break;
				case SettingsButtonType.Player2Gamepad:
					match = p2Controller is Joystick;
					break;
				case SettingsButtonType.Player2OFF:
					match = p2Controller == null;
					break;
			}

			btn.backdropImage.color = match ? _settingsUI.highlightColor : _settingsUI.defaultColor;
		}
	}

	protected override void Update()
	{
		if (isRewiredWindowOpen)
		{
			return;
		}

		var im = InputManager.S;

		// A press by any player opens the mapper. The return skips base.Update, so the same press
		// is not also handled as menu input.
		for (int i = 0, cnt = im.playerCount; i < cnt; i++)
		{
			if (im.GetButtonDown(openInputMapperAction, i))
			{
				OpenControlMapper();
				OnOpenSubmenu();
				return;
			}
		}
		base.Update();
	}

	protected override void MoveCursor(Vector2 offset)
	{
		if (offset == Vector2.zero)
		{
			return;
		}

		// Finds the row that holds the cursor; if it is not in buttonsP1, it is looked up in
		// buttonsP2.
		int btnIdx = buttonsP1.IndexOf(_currSettingsButton);
		if (btnIdx > -1)
		{
			MoveCursorHelper(btnIdx, offset, buttonsP1, buttonsP2);
		}
		else
		{
			btnIdx = buttonsP2.IndexOf(_currSettingsButton);
			MoveCursorHelper(btnIdx, offset, buttonsP2, buttonsP1);
		}

		_settingsUI.buttonHighlight.position = _currSettingsButton.backdropImage.transform.position;

		_settingsUI.descriptionTitle.text = string.Empty;
		_settingsUI.descriptionText.text = _currSettingsButton.GetLocalizedDescription();
	}

	protected void MoveCursorHelper(int index, Vector2 offset, List<SettingsButton> currList, List<SettingsButton> otherList)
	{
		// Horizontal movement wins when both axes are set, and it wraps. For example, moving right
		// from index 1 in a two-button row gives 2, which wraps to 0.
		if (offset.x != 0)
		{
			index += (int)offset.x;
			if (index >= currList.Count)
			{
				index = 0;
			}
			else if (index < 0)
			{
				index = currList.Count - 1;
			}
			_currSettingsButton = currList[index];
		}
		else if (offset.y != 0)
		{
			// The column is kept where possible. For example, moving from index 1 into a
			// one-button row clamps to index 0.
			index = Mathf.Clamp(index, 0, otherList.Count - 1);
			_currSettingsButton = otherList[index];
		}
	}

	protected override void ConfirmCurrentButton()
	{
		if (_currSettingsButton == null)
		{
			return;
		}

		switch (_currSettingsButton.subAction)
		{
			// Choosing keyboard for player 1 clears that player's joysticks and retints the
			// buttons immediately.
			case SettingsButtonType.Player1Keyboard:
				UnassignController(0);
				RefreshButtons();
				break;
			case SettingsButtonType.Player1Gamepad:
				OpenAssignControllerWindow(0);
				break;
			case SettingsButtonType.Player2Gamepad:
				OpenAssignControllerWindow(1);
				break;
			case SettingsButtonType.Player2OFF:
				UnassignController(1);
				break;
		}
	}

	void OpenControlMapper()
	{		
		isRewiredWindowOpen = true;

		_settingsUI.OnOpenExclusiveSubmenu();

		var bottomBar	= MenuManager.S.GetBottomBarUI();
		bottomBar.SetVisible(false, gameObject);
		_controlMapper	= _settingsUI.GetControlMapper();
		_controlMapper.gameObject.SetActive(true);

		// HandleControlMapperClosed removes these three handlers, so each open is paired with
		// exactly one teardown.
		_controlMapper.ScreenClosedEvent += OnControlMapperClosed;
		_controlMapper.ActionAssignedEvent += OnActionAssigned;
		_controlMapper.RestoreDefaultsEvent += OnRestoreDefaultMaps;
		_controlMapper.Open();
	}

	void OnActionAssigned(ControllerMap map)
	{
		// Only maps in the UI category are forwarded as UI map changes.
		if(map.categoryId == InputManager.kCategoryUI)
		{
			InputManager.S.OnUIMapChanged(map);
		}
	}

	void OnRestoreDefaultMaps()
	{
		InputManager.S.OnUIMapChanged(null);
	}

	void OnControlMapperClosed()
	{
		// Teardown waits one frame, so unsubscribing and destroying the mapper happen outside the
		// mapper's own close event.
		GameManager.S.DelayOneFrame(HandleControlMapperClosed);
	}

	void HandleControlMapperClosed()
	{
		_controlMapper.ScreenClosedEvent -= OnControlMapperClosed;
		_controlMapper.ActionAssignedEvent -= OnActionAssigned;
		_controlMapper.RestoreDefaultsEvent -= OnRestoreDefaultMaps;

		_settingsUI.OnCloseExclusiveSubmenu(this);

		// Reuses the assign-window close path to clear isRewiredWindowOpen, recount players, save
		// input data and rebuild the UI.
		HandleAssignControllerWindowClosed();
	}


	void OpenAssignControllerWindow(int playerID)
	{
		isRewiredWindowOpen = true;

		// The cursor highlight and shoulder buttons are hidden while the window is shown;
		// HandleAssignControllerWindowClosed restores them.
		_settingsUI.buttonHighlight.gameObject.SetActive(false);
		MenuManager.S.SetShoulderButtonsActive(false);

		var bottomBar	= MenuManager.S.GetBottomBarUI();
		bottomBar.SetVisible(false, gameObject);
		_controlMapper	= _settingsUI.GetControlMapper();
		_controlMapper.ShowAssignControllerWindowExternal(transform, OnAssignControllerWindowClosed, playerID);
	}

	void OnAssignControllerWindowClosed()
	{
		GameManager.S.DelayOneFrame(HandleAssignControllerWindowClosed);
	}

	void HandleAssignControllerWindowClosed()
	{
		isRewiredWindowOpen = false;

		_settingsUI.buttonHighlight.gameObject.SetActive(true);
		// Shoulder buttons return only when the title screen is not active.
		MenuManager.S.SetShoulderButtonsActive(!TitleScreen.isTitleScreenActive);

		var im = InputManager.S;

		// The two results are stored separately, so both calls always run even when the first one
		// reports a change.
		bool playerCountChanged = im.UpdatePlayerCount();

		bool controllersChanged = im.OnControllersReassigned();

		controlMapperNeedsRedraw = playerCountChanged || controllersChanged;
		// Destroys the mapper and clears the field, so the next open fetches it again from
		// GetControlMapper.
		if (controlMapperNeedsRedraw || _controlMapper != null)
		{
			Destroy(_controlMapper.gameObject);
			_controlMapper = null;
			controlMapperNeedsRedraw = false;
		}

		// Input data is saved after the player count and controller assignments have been updated.
		im.SavePlayerInputData();

		RefreshButtons();

		UpdateBottomBarUI();
	}

	void UnassignController(int playerID)
	{
		InputManager.S.UnassignPlayerJoysticks(playerID);

		// The bottom-bar refresh runs one frame after the joysticks are unassigned.
		GameManager.S.DelayOneFrame(UpdateBottomBarUI);

		controlMapperNeedsRedraw = true;
	}

	void UpdateBottomBarUI()
	{
		if (leftAlignedOptions == null)
		{
			var dc			= DialogController.S;
			leftAlignedOptions 	= new List<BottomBarDisplayOption>();
			var option0		= new BottomBarDisplayOption(dc.customizeInputsTextID, openInputMapperAction);
			leftAlignedOptions.Add(option0);

			rightAlignedOptions		= new List<BottomBarDisplayOption>();
			var selectBtnOption		= new BottomBarDisplayOption(dc.selectTextID, InputManager.S.confirmActionID);
			var backOption			= new BottomBarDisplayOption(dc.backTextID, InputManager.S.cancelActionID);
			rightAlignedOptions.Add(selectBtnOption);
			rightAlignedOptions.Add(backOption);
		}

		var bottomBar = MenuManager.S.GetBottomBarUI();
		bottomBar.SetVisible(true, gameObject);
		bottomBar.SetDisplayOptions(leftAlignedOptions, rightAlignedOptions);
	}
}
