using UnityEngine;
using System;

/// <summary>
/// Reads and writes the player data and the input preferences through the platform layer.
/// </summary>
public static class SaveLoad
{
	public const string kPlayerDataFileName = "playerData.data";
	public const string kInputPrefsFileName = "inputPrefs.data";

	private static PlatformBase platform
	{
		get { return PlatformManager.Instance.platform; }
	}

	/// <summary>
	/// Hands the stored player data to onLoaded, or new player data when none is stored.
	/// </summary>
	public static void LoadPlayerData(Action<PlayerData> onLoaded)
	{
		PlayerData playerData = platform.LoadFileToObject(kPlayerDataFileName) as PlayerData;
		if (playerData == null) {
			Debug.Log("No saved player data, starting new player data");
			playerData = new PlayerData();
		}
		playerData.playerID = PlatformManager.Instance.playerID;
		onLoaded(playerData);
	}

	public static void Save(PlayerData playerData)
	{
		platform.SaveObjectToFile(kPlayerDataFileName, playerData);
	}

	/// <summary>
	/// Null when no input preferences are stored (the first run).
	/// </summary>
	public static PlayerInputData LoadPlayerInputData()
	{
		return platform.LoadFileToObject(kInputPrefsFileName) as PlayerInputData;
	}

	public static void Save(PlayerInputData inputData)
	{
		platform.SaveObjectToFile(kInputPrefsFileName, inputData);
	}
}
