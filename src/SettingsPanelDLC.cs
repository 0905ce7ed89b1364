/*
 * Settings panel whose buttons stand for downloadable content; the button at list index i is
 * paired with entry i of DLCManager.dlcInfos. InitOptionButtonGroup labels and colors each button
 * from that DLC's locked, owned and enabled state. SetCurrButtonPos adds the DLC name, or "???"
 * when locked, to the description area. ConfirmCurrentButton toggles an owned DLC or opens the
 * platform store. Every change to playerData.enabledDLCs marks the panel dirty, so Close saves
 * player data once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanelDLC : SettingsPanel {

	/// <summary>
	/// Update opens the store when this action is pressed. UpdateBottomBarUI shows this action as
	/// the store prompt when the platform has a store.
	/// </summary>
	public const InputActionID openStoreAction = InputActionID.UIToggle;
	[LocalizedTextID] public string openStoreTextID;
	[LocalizedTextID] public string switchStoreTextID;

	/// <summary>
	/// Set whenever enabledDLCs changes and cleared when Close saves.
	/// </summary>
	private bool isPlayerDataDirty = false;

	/// <summary>
	/// Built on the first UpdateBottomBarUI and reused afterwards. When no store is available this
	/// list stays null, so the options are rebuilt on every open.
	/// </summary>
	private List<BottomBarDisplayOption> leftAlignedOptions;
	private List<BottomBarDisplayOption> rightAlignedOptions;

	public override void Open(SettingsUI settingsUI, Action closeCallback) {
		base.Open(settingsUI, closeCallback);
		UpdateBottomBarUI();
	}

	// BUTTON GROUP - DLC
	// updates the backdrop color, icons, and other info for the DLC that is found here, because: 
	//		a) files may not be loaded at scene start (i.e. user could change files at Title Screen)
	//		b) user could change settings in game, go elsewhere, and return to this spot
	protected override void InitOptionButtonGroup() {
		base.InitOptionButtonGroup();

		GameData gameData = DataManager.Instance.currentGameData;
		DLCManager dlm = Singleton<DLCManager>.Instance;
		List<int> availableDLCs = dlm.availableDLCs;
		List<DLCManager.DLCInfo> dlcInfos = dlm.dlcInfos;
		int numDLCs = dlcInfos.Count;

		// DLC entries without a matching button are skipped; buttons past the DLC count are
		// cleared by the second loop.
		for (int i = 0; i < numDLCs; i++) {
			if (i < _availableSettingButtons.Count) {
				DLCManager.DLCInfo dlcInfo = dlcInfos[i];
				Sprite dlcIcon = dlcInfo.icon;
				var btn = _availableSettingButtons[i];

				// Three states, checked in order. A locked DLC gets the lock sprite and no
				// description. A DLC whose index is not in availableDLCs points its description at
				// the store prompt. Otherwise the button shows the DLC's own description and is
				// highlighted if the DLC is enabled.
				if (dlm.IsDLCLocked(dlcInfo)) {
					btn.descriptionTextID = string.Empty;
					btn.backdropImage.color = _settingsUI.defaultColor;
					dlcIcon = _settingsUI.lockSprite;
				} else if (!availableDLCs.Contains(i)) {
					btn.descriptionTextID = openStoreTextID;
					btn.backdropImage.color = _settingsUI.defaultColor;
				} else {
					// NOTE!!! In theory, some language might need to reset this description
					//	if we allow users to change language at final game state
					btn.descriptionTextID = dlcInfo.descriptionTextID;
					btn.backdropImage.color = dlm.IsDLCEnabled(i) ? _settingsUI.highlightColor : _settingsUI.defaultColor;
				}

				if (btn.label != null) {
					btn.label.text = DialogController.S.GetLocalizedText(dlcInfo.nameTextID);	
				}

				if (btn.icon != null) {
					btn.icon.sprite = dlcIcon;							
					btn.icon.gameObject.SetActive(true);
				}
			}
		}

		// Spare buttons get no description ID and have their icon hidden.
		for (int i = numDLCs; i < _availableSettingButtons.Count; i++) {
			var btn = _availableSettingButtons[i];
			btn.descriptionTextID = null;
			if (btn.icon != null) {
				btn.icon.gameObject.SetActive(false);
			}
		}
	}

	public override void Close() {
		// Saving before base.Close means the write happens before the close event and the callback
		// run.
		if (isPlayerDataDirty) {
			DataManager.Instance.SavePlayerData();
			isPlayerDataDirty = false;
		}
		
		base.Close();

		// Runs after base.Close, so the settings UI refreshes the bottom bar once this panel is
		// inactive.
		_settingsUI.UpdateBottomBarUI();
	}

	// We override Update() here to open the store when the store action
	// is pressed, skipping the regular panel input for that frame.
	//
	protected override void Update() {
		InputManager im = InputManager.S;
		// Checked for every player before base.Update. Returning skips that frame's confirm,
		// cancel and cursor handling.
		for (int pNum = 0; pNum < im.playerCount; pNum++) {
			if (im.GetButtonDown(openStoreAction, pNum)) {
				Singleton<PlatformManager>.Instance.platform.OpenStore();
				return;
			}
		}
		
		base.Update();
	}

	protected override void SetCurrButtonPos(Vector2 newPos) {
		base.SetCurrButtonPos(newPos);

		// The base call has already written the description text; this adds the DLC name as the
		// title, or replaces the text with "???" for a locked DLC.
		int buttonIndex = _availableSettingButtons.IndexOf(_currSettingsButton);
		if (buttonIndex >= 0) {
			List<DLCManager.DLCInfo> dlcInfos = Singleton<DLCManager>.Instance.dlcInfos;
			int numDLCs = dlcInfos.Count;
			if (buttonIndex < numDLCs) {
				DLCManager.DLCInfo dlcInfo = dlcInfos[buttonIndex];
				if (Singleton<DLCManager>.Instance.IsDLCLocked(dlcInfo)) {
					_settingsUI.descriptionTitle.text = string.Empty;
					_settingsUI.descriptionText.text = "???";
				} else {
					_settingsUI.descriptionTitle.text = DialogController.S.GetLocalizedText(dlcInfo.nameTextID);
				}
			}
		}
	}

	protected override void ConfirmCurrentButton() {
		if (_currSettingsButton == null) {
			return;
		}

		int buttonIndex = _availableSettingButtons.IndexOf(_currSettingsButton);
		DLCManager dlm = Singleton<DLCManager>.Instance;
		List<DLCManager.DLCInfo> dlcInfos = dlm.dlcInfos;
		int numDLCs = dlcInfos.Count;
		// A button past the DLC count gets null, which fails the next check and opens the store.
		// For example, with 2 DLCs, button index 2 opens the store.
		DLCManager.DLCInfo dlcInfo = buttonIndex < numDLCs ? dlcInfos[buttonIndex] : null;
		int dlcNum = dlm.dlcInfos.IndexOf(dlcInfo);
		// A DLC can be toggled only if it is available offline or owned. A locked one only logs.
		// Enabling requests the asset with OnDLCLoaded as the callback and highlights the button
		// at once, before loading finishes.
		if (dlcInfo != null && (dlcInfo.isAvailableOffline || dlm.availableDLCs.Contains(dlcNum))) {
			if (dlm.IsDLCLocked(dlcInfo)) {
				GUIDebugMenuManager.LogColor("magenta", "can't toggle " + dlcInfo.assetBundleName + ", locked");
			} else if (dlm.IsDLCEnabled(dlcNum)) {
				DisableDLC(dlcInfo);
				_currSettingsButton.backdropImage.color = _settingsUI.defaultColor;
			} else {
				dlm.GetDLCAsset(dlcInfo, OnDLCLoaded);
				_currSettingsButton.backdropImage.color = _settingsUI.highlightColor;	
			}
			return;
		}
		Singleton<PlatformManager>.Instance.platform.OpenStore();
	}

	/// <summary>
	/// Resets each skin this DLC supplies to its default by asset type. It then removes the value
	/// dlcNum from enabledDLCs, not the element at that position.
	/// </summary>
	private void DisableDLC(DLCManager.DLCInfo dlcInfo) {
		int numAssets = dlcInfo.assetInfos.Count;
		for (int j = 0; j < numAssets; j++) {
			switch (dlcInfo.assetInfos[j].dlcType) {
				case DLCManager.DLCType.BartSkin:
					HeroManager.S.ResetHeroSkin(HeroTypes.BART);
					break;
				case DLCManager.DLCType.CluSkin: 
					HeroManager.S.ResetHeroSkin(HeroTypes.CLU);
					break;
				case DLCManager.DLCType.KoboSkin: 
					HeroManager.S.ResetHeroSkin(HeroTypes.KOBO);
					break;
				case DLCManager.DLCType.ItemSkin:
					Singleton<DLCManager>.Instance.ResetItemSkin(dlcInfo.assetInfos[j].asset);
					break;
			}
		}

		PlayerData playerData = DataManager.Instance.playerData;
		int dlcNum = Singleton<DLCManager>.Instance.dlcInfos.IndexOf(dlcInfo);
		playerData.enabledDLCs.Remove(dlcNum);
		isPlayerDataDirty = true;
	}

	/// <summary>
	/// Before applying a hero-skin asset, an already enabled DLC with the same asset type is turned
	/// off. Item skins skip this step and are added alongside other item skins.
	/// </summary>
	private void OnDLCLoaded(DLCManager.DLCInfo dlcInfo) {
		// playerData should always be available here, let it throw an NPE if not
		List<int> enabledDLCs = DataManager.Instance.playerData.enabledDLCs;

		int numAssets = dlcInfo.assetInfos.Count;
		for (int i = 0; i < numAssets; i++) {
			var assetInfo = dlcInfo.assetInfos[i];
			if (assetInfo.dlcType != DLCManager.DLCType.ItemSkin) {
				DisableDLCType(assetInfo.dlcType, enabledDLCs);
			}
			UnityEngine.Object asset = assetInfo.asset;
			switch (assetInfo.dlcType) {
				case DLCManager.DLCType.BartSkin: 
					HeroManager.S.SetHeroSkin(HeroTypes.BART, asset);
					break;
				case DLCManager.DLCType.CluSkin: 
					HeroManager.S.SetHeroSkin(HeroTypes.CLU, asset);
					break;
				case DLCManager.DLCType.KoboSkin: 
					HeroManager.S.SetHeroSkin(HeroTypes.KOBO, asset);
					break;
				case DLCManager.DLCType.ItemSkin: 
					Singleton<DLCManager>.Instance.SetItemSkin(asset);
					break;
			}
		}

		int dlcNum = Singleton<DLCManager>.Instance.dlcInfos.IndexOf(dlcInfo);
		// Stored as the dlcInfos index, the same numbering that availableDLCs and the buttons use.
		enabledDLCs.Add(dlcNum);
		isPlayerDataDirty = true;
	}

	private void DisableDLCType(DLCManager.DLCType dlcType, List<int> enabledDLCs) {
		DLCManager dlm = Singleton<DLCManager>.Instance;
		int numEnabled = enabledDLCs.Count;
		for (int i = 0; i < numEnabled; i++) {
			int dlcIndex = enabledDLCs[i];
			// Saved indexes beyond dlcInfos are ignored.
			if (dlcIndex < dlm.dlcInfos.Count) {
				DLCManager.DLCInfo dlcInfo = dlm.dlcInfos[dlcIndex];
				var dlcAssetInfo = dlcInfo.assetInfos.Find(dlc => dlc.dlcType == dlcType);
				if (dlcAssetInfo != null) {
					DisableDLC(dlcInfo); 
					// Indexes the buttons by DLC index, which relies on the same button-to-DLC
					// pairing used in InitOptionButtonGroup.
					_availableSettingButtons[dlcIndex].backdropImage.color =  _settingsUI.defaultColor;
					// DisableDLC has just removed an entry from enabledDLCs, so numEnabled and the
					// positions after i no longer match. Stopping here avoids reading past the
					// changed list.
					break;
				}
			}
		}		
	}

	private void UpdateBottomBarUI() {
		// The options are built once; later opens only re-show the bar with the cached lists.
		if (leftAlignedOptions == null) {
			DialogController dc = DialogController.S;
			if (Singleton<PlatformManager>.Instance.platform.IsStoreAvailable()) {
				leftAlignedOptions = new List<BottomBarDisplayOption>();
				leftAlignedOptions.Add(new BottomBarDisplayOption(dc.openStoreTextID, openStoreAction));
			}

			rightAlignedOptions = new List<BottomBarDisplayOption>();
			rightAlignedOptions.Add(new BottomBarDisplayOption(dc.selectTextID, InputManager.S.confirmActionID));
			rightAlignedOptions.Add(new BottomBarDisplayOption(dc.backTextID, InputManager.S.cancelActionID));
		}
		
		var bottomBarUI = MenuManager.S.GetBottomBarUI();
		bottomBarUI.SetVisible(true, gameObject);
		bottomBarUI.SetDisplayOptions(leftAlignedOptions, rightAlignedOptions);
	}
}
