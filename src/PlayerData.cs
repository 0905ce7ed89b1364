using System;
using System.Collections.Generic;

/// <summary>
/// Everything stored for one player: the preferences, the saved game slots, the enabled DLCs and
/// the trophy progress. Written to disk by SaveLoad.
/// </summary>
[Serializable]
public class PlayerData
{
	public string playerID;

	public bool prefAutoSave = true;
	/// <summary>
	/// Empty until the player picks a language; the default language is used until then.
	/// </summary>
	public string prefLanguage;
	public CameraMode prefCameraMode = CameraMode.SingleHero;
	public bool prefRumbleEnabled = true;
	public float prefVolumeMusic = 1f;
	public float prefVolumeSFX = 1f;

	/// <summary>
	/// One entry a slot; the index is the slot number.
	/// </summary>
	public List<GameData> savedGames = new List<GameData>();

	/// <summary>
	/// Indices into DLCManager.dlcInfos.
	/// </summary>
	public List<int> enabledDLCs = new List<int>();

	public List<TrophyData> trophyProgress = new List<TrophyData>();
}
