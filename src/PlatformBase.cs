using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// The plain, local platform layer: files under Application.persistentDataPath, no remote stats,
/// no store and no DLC. Platform classes override what their service provides.
/// </summary>
public class PlatformBase
{
	protected string _playerID;

	public virtual void Initialize()
	{
		Debug.Log("Local platform: saves in " + Application.persistentDataPath);
	}

	public virtual void Update()
	{
	}

	/// <summary>
	/// The local player is the user account running the game.
	/// </summary>
	public virtual string GetPlayerID()
	{
		if (string.IsNullOrEmpty(_playerID)) {
			_playerID = Environment.UserName;
		}
		return _playerID;
	}

	// Stats and trophies have no service to go to; their progress is kept in PlayerData.trophyProgress.
	public virtual void UpdateStat(StatName statName, int newValue)
	{
	}

	public virtual void UploadUserStats()
	{
	}

	public virtual void UnlockTrophy(TrophyRequirement trophyReq)
	{
		Debug.Log("Trophy unlocked: " + trophyReq.achievementName);
	}

	/// <summary>
	/// Clears the trophy progress stored with the player data.
	/// </summary>
	public virtual void DebugResetStatsAndAchievements()
	{
		DataManager dataManager = DataManager.Instance;
		if (dataManager != null && dataManager.playerData != null) {
			dataManager.playerData.trophyProgress.Clear();
			dataManager.SavePlayerData();
		}
		Debug.Log("Reset local stats and achievements for " + _playerID);
	}

	public virtual void RefreshAvailableDLCs()
	{
	}

	/// <summary>
	/// The local platform owns no DLC.
	/// </summary>
	public virtual bool IsAvailableDLC(DLCManager.DLCInfo dlcInfo)
	{
		return false;
	}

	/// <summary>
	/// The entry's assets come from its asset bundle, through AssetBundleManager.
	/// </summary>
	public virtual IEnumerator LoadDLCInfoAssets(DLCManager.DLCInfo dlcInfo)
	{
		return Singleton<DLCManager>.Instance.LoadAssetsFromBundle(dlcInfo);
	}

	public virtual void ViewTrophies()
	{
		Debug.Log("No trophy view on this platform");
	}

	public virtual bool IsStoreAvailable()
	{
		return false;
	}

	public virtual void OpenStore()
	{
		Debug.Log("No store on this platform");
	}

	public virtual void SaveObjectToFile(string fileName, object data)
	{
		string path = Path.Combine(Application.persistentDataPath, fileName);
		File.WriteAllBytes(path, ObjectToByteArray(data));
		Debug.Log("SaveObjectToFile: " + path);
	}

	/// <summary>
	/// Null when the file is missing or cannot be read.
	/// </summary>
	public virtual object LoadFileToObject(string fileName)
	{
		string path = Path.Combine(Application.persistentDataPath, fileName);
		if (!File.Exists(path)) {
			Debug.Log("LoadFileToObject: no file " + path);
			return null;
		}
		return ByteArrayToObject(File.ReadAllBytes(path));
	}

	public virtual void DeleteFile(string fileName)
	{
		string path = Path.Combine(Application.persistentDataPath, fileName);
		if (File.Exists(path)) {
			File.Delete(path);
		}
	}

	/// <summary>
	/// XML of the object's public fields; the root element names its class.
	/// </summary>
	protected byte[] ObjectToByteArray(object obj)
	{
		XmlSerializer serializer = new XmlSerializer(obj.GetType());
		using (MemoryStream stream = new MemoryStream()) {
			serializer.Serialize(stream, obj);
			return stream.ToArray();
		}
	}

	/// <summary>
	/// Reads what ObjectToByteArray wrote; null when the bytes are not such an object.
	/// </summary>
	protected object ByteArrayToObject(byte[] bytes)
	{
		try {
			Type type;
			using (XmlReader reader = XmlReader.Create(new MemoryStream(bytes))) {
				reader.MoveToContent();
				type = Type.GetType(reader.LocalName);
			}
			if (type == null) {
				Debug.LogError("ByteArrayToObject: unknown class in data");
				return null;
			}
			XmlSerializer serializer = new XmlSerializer(type);
			using (MemoryStream stream = new MemoryStream(bytes)) {
				return serializer.Deserialize(stream);
			}
		} catch (Exception e) {
			Debug.LogError("ByteArrayToObject: unreadable data: " + e.Message);
			return null;
		}
	}
}
