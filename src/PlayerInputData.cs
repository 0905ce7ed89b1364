using System;
using System.Collections.Generic;
using Rewired;

/// <summary>
/// The players' keyboard and joystick maps as XML, each under a key naming the player, the kind of
/// controller, and the map's category and layout. Joystick maps are kept per joystick model, so a
/// joystick that connects later gets the maps saved for its model.
/// </summary>
[Serializable]
public class PlayerInputData
{
	public List<InputKeyXmlPair> maps = new List<InputKeyXmlPair>();

	/// <summary>
	/// Replaces the stored maps with every player's current keyboard and joystick maps and saves them.
	/// </summary>
	public void SaveAllMaps()
	{
		maps.Clear();
		foreach (Player player in ReInput.players.Players) {
			foreach (ControllerMap map in player.controllers.maps.GetAllMaps(ControllerType.Keyboard)) {
				AddMap(player, map, "Keyboard");
			}
			foreach (ControllerMap map in player.controllers.maps.GetAllMaps(ControllerType.Joystick)) {
				Joystick joystick = FindJoystick(player, map.controllerId);
				if (joystick != null) {
					AddMap(player, map, joystick.hardwareTypeGuid.ToString());
				}
			}
		}
		SaveLoad.Save(this);
	}

	/// <summary>
	/// Gives every player's keyboard and joysticks the maps stored for them.
	/// </summary>
	public void LoadAllMaps()
	{
		foreach (Player player in ReInput.players.Players) {
			if (player.controllers.hasKeyboard) {
				LoadMaps(player, ControllerType.Keyboard, player.controllers.Keyboard.id, "Keyboard");
			}
			foreach (Joystick joystick in player.controllers.Joysticks) {
				LoadJoystickMaps(player, joystick);
			}
		}
	}

	public void LoadJoystickMaps(Player player, Joystick joystick)
	{
		LoadMaps(player, ControllerType.Joystick, joystick.id, joystick.hardwareTypeGuid.ToString());
	}

	private void LoadMaps(Player player, ControllerType controllerType, int controllerId, string hardware)
	{
		string prefix = GetKeyPrefix(player, controllerType, hardware);
		foreach (InputKeyXmlPair pair in maps) {
			if (pair.key.StartsWith(prefix, StringComparison.Ordinal)) {
				player.controllers.maps.AddMapFromXml(controllerType, controllerId, pair.xml);
			}
		}
	}

	private void AddMap(Player player, ControllerMap map, string hardware)
	{
		InputKeyXmlPair pair = new InputKeyXmlPair();
		pair.key = GetKeyPrefix(player, map.controllerType, hardware) + "category=" + map.categoryId + "|layout=" + map.layoutId;
		pair.xml = map.ToXmlString();
		maps.Add(pair);
	}

	private static string GetKeyPrefix(Player player, ControllerType controllerType, string hardware)
	{
		return "player=" + player.id + "|type=" + controllerType + "|hardware=" + hardware + "|";
	}

	private static Joystick FindJoystick(Player player, int joystickId)
	{
		foreach (Joystick joystick in player.controllers.Joysticks) {
			if (joystick.id == joystickId) {
				return joystick;
			}
		}
		return null;
	}
}
