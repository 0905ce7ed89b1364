/*
 * Option menu data held on a Menu subclass: an enum naming each selectable setting, the option
 * buttons, highlight and volume-bar transforms, and prefabs for input-mapping and
 * gamepad-connection menus.
 */
using UnityEngine;

//========
// OBSOLETE
//========

[System.Obsolete("Use SettingsUI instead")]
public class MenuOption : Menu
{
	public static MenuOption S;

	[System.Serializable]
	public enum EMenuOption {
		/// <summary>
		/// None is set to -1, so the remaining values count up from 0 in declaration order, with
		/// Player1Keyboard as 0.
		/// </summary>
		None = -1,
		Player1Keyboard,
		Player1Gamepad,
		Player2OFF,
		Player2Gamepad,
		WindowedMode,
		FullscreenMode,
		ResolutionLow,
		ResolutionHi,
		BGMVolumeDown,
		BGMVolumeUp,
		SFXVolumeDown,
		SFXVolumeUp,
		SplitCamModeAlwaysOn,
		SplitCamModeMultiplayer,
	}
		
	private InputManager inputManager;

	public ButtonOption[] buttons;
	public Transform itemHighlight;
	public Transform musicVolumeBar;
	public Transform sfxVolumeBar;
	
	private bool originalHeroGUISetting;
	
	public ButtonOption currentSelectButton;

	public GameObject gamepadMapperMenuPrefab;
	public GameObject keyboardMapperMenuPrefab;
	public GameObject gamepadConnectorMenuPrefab;
}
