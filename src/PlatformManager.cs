using UnityEngine;
using UnityEngine.Events;

public class PlatformManager : Singleton<PlatformManager>
{
	private enum PlatformType {
		Unknown = -1,
		Editor,
		PS4,
		Steam,
		Switch
	}
	
	private PlatformBase _platform = null;
	private PlatformType _currentPlatform = PlatformType.Unknown;
	public string playerID { get { return _platform.GetPlayerID(); } }
	public PlatformBase platform { get {return _platform;} }
	
	/// <summary>
	/// A second instance returns before base.Awake, so it never builds its own platform layer.
	/// </summary>
	protected override void Awake()
	{
		if (_instance != null) {
	        return;
	    }
	    
		base.Awake();
		
		// Note: if whether the game is standalone or is in the editor, Unity recognizes
		// them both as belonging the "Window" platform family.  So while the editor
		// may be in "PS4" or "SWITCH" mode, we still need _currentPlatform to be set to
		// "EDITOR" to instantiate the appropriate companion class.
		
		if(!Application.isEditor) {
			_platform = new PlatformSteam ();
			_currentPlatform = PlatformType.Steam;
		}
		
		// In the editor the base class stands in, so calls to the platform still work without a
		// platform service.
		if (_platform == null) {
			_platform = new PlatformBase ();
			_currentPlatform = PlatformType.Editor;
		}
		
		Debug.Log ("Initializing platform type " + _currentPlatform);
		_platform.Initialize ();
	}
	
	void Update()
	{
		_platform.Update ();
	}
	
	public static bool IsConsolePlatform() {
		return Application.isConsolePlatform;
	}

	public void UpdateStat(StatName statName, int newValue) {
		_platform.UpdateStat(statName, newValue);
	}

	public void UploadUserStats() {
		_platform.UploadUserStats();
	}

	public void UnlockTrophy(TrophyRequirement trophyReq) {
		_platform.UnlockTrophy(trophyReq);
	}
	
	public void DebugResetStatsAndAchievements() {
		_platform.DebugResetStatsAndAchievements();
	}
}
