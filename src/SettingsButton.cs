/*
 * Holds the Inspector setup for one settings entry: the platforms it may appear on, what
 * confirming it does, an optional submenu, and the text IDs for its label and description. It
 * re-localizes its label each time it is enabled and colors its backdrop from the current rumble
 * or autosave setting.
 */
using UnityEngine;
using UnityEngine.UI;

// Different button types that appear in the settings panel.
//
public class SettingsButton : MonoBehaviour {

	// PUBLIC MEMBERS

	public SettingsPlatformVisibility platformVisibility;
	public SettingsButtonAction action;

	public SettingsPanel subMenu;
	public Image backdropImage;
	public Image icon;
	public Text label;

	[LocalizedTextID]
	public string labelTextID;

	[TextArea(1,5)]
	public string description;
	[LocalizedTextID]
	public string descriptionTextID;

	public SettingsButtonType subAction = SettingsButtonType.None;


	private void OnEnable() {	// initialize non-English text
		if (label != null) {
			label.text = DialogController.S.GetLocalizedText(labelTextID);
		}
	}

	/// <summary>
	/// In each on/off pair the button matching the current setting is highlighted. For example,
	/// with rumble enabled VibrateOn gets highlightColor and VibrateOff gets defaultColor. Every
	/// other sub-action gets defaultColor.
	/// </summary>
	public void InitBackdropColor(Color defaultColor, Color highlightColor) {
		switch (subAction) {
			case SettingsButtonType.VibrateOff:
				backdropImage.color = InputManager.S.isRumbleEnabled ? defaultColor : highlightColor;
				break;
			case SettingsButtonType.VibrateOn:
				backdropImage.color = InputManager.S.isRumbleEnabled ? highlightColor : defaultColor;
				break;
			case SettingsButtonType.AutoSaveOff:
				backdropImage.color =  DataManager.Instance.autoSaveOnLevelComplete ? defaultColor :  highlightColor;
				break;
			case SettingsButtonType.AutoSaveOn:
				backdropImage.color =  DataManager.Instance.autoSaveOnLevelComplete ? highlightColor : defaultColor;
				break;
			default:
				backdropImage.color = defaultColor;
				break;
		}
	}

	/// <summary>
	/// Localizes descriptionTextID first, then runs the result through the dialog UI's formatter.
	/// </summary>
	public string GetLocalizedDescription() {
		DialogController dc = DialogController.S;
		string rawString = dc.GetLocalizedText(descriptionTextID);
		return dc.dialogUI.GetFormattedString(rawString);
	}

}
