/*
 * A singleton component that plays music, one ambient loop and one-shot sound effects through FMOD
 * Studio, and scales their volume. Start builds lookup maps from the inspector lists of impact
 * sounds, and PlayImpactShot and PlayItemLandingShot use them to pick an event path for PlayShot.
 * One-shots go into a list that Update trims by at most one entry per frame. Instances handed out
 * by GetEventInstance stay tracked until ReleaseEventInstance, and their volume is recomputed from
 * their distance to one or two listener positions whenever the camera moves. Start relies on
 * GameManager.S, and Update and PlayShot rely on CameraManager.S.
 */
using FMOD.Studio;
using FMODUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicManager : MonoBehaviour {
	/// <summary>
	/// Set by the first instance to wake; a later instance removes its own component in Awake.
	/// </summary>
	public static MusicManager S= null;

	public const string s_strEventPrefix = "event:";
	//----------------------------------------------------------------------------------------------------
	//1. Define constants...
	// string variables are Event paths written to the editor for each object that will produce a sound during the game.

	//Interface
	public string sfx_pause;
	public string sfx_unpause;
	public string sfx_confirm;
	public string sfx_equip;
	public string sfx_tabRight;
	public string sfx_tabLeft;
	public string sfx_cursorUpLeft;
	public string sfx_cursorDownRight;
	public string sfx_back;
	public string sfx_sub;
	public string sfx_subBack;
	public string sfx_invalid;
	public string sfx_state;
	public string sfx_menuOpen;
	public string sfx_menuClose;
	public string sfx_buildHighlight;
	public string sfx_buildCancel;
	public string sfx_craft;
	public string sfx_resourceLand;
	public string sfx_phase_player;
	public string sfx_phase_enemy;
	public string sfx_timer;
	public string sfx_tdBaseAlert;
	public string sfx_spendTick;
	public string sfx_earnDialogRP;
	public string sfx_startBuild;
	public string sfx_finishBuild;
	public string sfx_buildRepair;

	//Music
	public string music_gameOver;
	public string music_levelComplete;

	// Dynamic attack and projectile impacts for VO barks
	public List<ImpactAttackSFX> attackImpacts;
	public List<ItemLandingSFX> itemLandingImpacts;

	/// <summary>
	/// Distance range, in world units, over which UpdateEventVolume fades a sound from sfxVolume
	/// down to zero. Sounds closer than minDistance play at full volume.
	/// </summary>
	public float minDistance = 1f;

	public float maxDistance = 10f;


	//2. Define member variables...
	[Range(0, 1)]
	public float musicVolume = 1f;
	[Range(0, 1)]
	public float sfxVolume = 1f;
	public bool isAmbSfxEnabled = true;

	/// <summary>
	/// Kept in step with currentMusicPath: PlayMusic uses the path to avoid restarting the same
	/// track, and StopMusic clears both.
	/// </summary>
	private EventInstance currentMusic;
	private string currentMusicPath;

	/// <summary>
	/// The single ambient loop. PlayAmbSfx replaces it, and StopAmbSfx, also called on level exit,
	/// stops it.
	/// </summary>
	private EventInstance _currAmbSfx;

	/// <summary>
	/// Holds the instances returned by GetEventInstance until ReleaseEventInstance. Update
	/// recomputes their volume by distance, and SetSfxVolume overwrites it.
	/// </summary>
	private List<EventInstance> eventInstances = new List<EventInstance>();
	/// <summary>
	/// One-shots from PlayShot, oldest first; UpdateShots only ever looks at index 0.
	/// </summary>
	private List<ShotInfo> shots = new List<ShotInfo>();
	/// <summary>
	/// Listener positions recorded on the last Update in which a camera moved. P2 stays zero when
	/// the screen is not split.
	/// </summary>
	private Vector2 lastListenerPosP1;
	private Vector2 lastListenerPosP2;

	/// <summary>
	/// Keyed by attack type and item size, so duplicate entries in the inspector lists make
	/// Dictionary.Add throw in Start.
	/// </summary>
	private Dictionary<ImpactAttackType, ImpactAttackSFX> _attackImpactMap;
	private Dictionary<ImpactAttackSize, ItemLandingSFX> _itemLandingMap;

	private struct ShotInfo {
		public string path;
		public EventInstance eventInstance;
		public float startTime;
		public float duration;
	}

	//3. Methods...
	void Awake() {
		if (S == null) {
			S = this;
		} else {
			// Destroys only this component, leaving the GameObject in place.
			Destroy(this);	// Destroy the instance of this script if the S variable is not null
		}
	}
	void OnDestroy () {
		if (S == this) {
			S = null;
		}
	}
	void Start() {
		// Dynamic attacks init
		_attackImpactMap = new Dictionary<ImpactAttackType, ImpactAttackSFX>();
		for (int ii = attackImpacts.Count, i = 0; i < ii; i++) {
			ImpactAttackSFX impactAttackSFX = attackImpacts[i];
			_attackImpactMap.Add(impactAttackSFX.attackType, impactAttackSFX);
		}

		_itemLandingMap = new Dictionary<ImpactAttackSize, ItemLandingSFX>();
		for (int ii = itemLandingImpacts.Count, i = 0; i < ii; i++) {
			ItemLandingSFX itemLandingSFX = itemLandingImpacts[i];
			_itemLandingMap.Add(itemLandingSFX.itemSize, itemLandingSFX);
		}

		GameManager.S.exitLevelEvent += OnExitLevel;
	}
	/// <summary>
	/// Sets the fields only. Music already playing keeps its old volume until PlayMusic or
	/// SetMusicVolume applies musicVolume.
	/// </summary>
	public void LoadPreferences(PlayerData playerData) {
		musicVolume = playerData.prefVolumeMusic;
		sfxVolume = playerData.prefVolumeSFX;
		// AudioListener.volume is Unity's own master volume for Unity audio sources; FMOD
		// instances get sfxVolume separately.
		AudioListener.volume = sfxVolume;
	}

	private void OnExitLevel(string ignore) {
		StopAmbSfx();  // Stop any checkpoints in the previous level
	}

	/// <summary>
	/// Each value is formatted to one decimal, e.g. 4.53 becomes "4.5".
	/// </summary>
	public string GetCpuUsageString() {
		FMOD.Studio.CPU_USAGE cpuUsage;
		RuntimeManager.StudioSystem.getCPUUsage(out cpuUsage);
		  return string.Format("dspusage {0:0.0}, studiousage {1:0.0}", cpuUsage.dspusage, cpuUsage.studiousage);
	}

	public IEnumerator TryReset() {
		GUIDebugMenuManager.LogColor("cyan", this + ": TryReset FMOD: " + GetCpuUsageString());
		FMOD.Studio.CPU_USAGE cpuUsage;
		RuntimeManager.StudioSystem.getCPUUsage(out cpuUsage);
		// When reset is needed, every event on the master bus is stopped immediately, then the
		// coroutine waits one frame before logging. Callers must run it with StartCoroutine.
		if (cpuUsage.dspusage < 10f) {  // MIN 4.5 dspusage observed in debug, 10% margin. If too high, that suggests FMOD isn't resetting across scenes
			Debug.Log("FMOD reset not necessary");
		} else {
			RuntimeManager.GetBus("bus:/").stopAllEvents(STOP_MODE.IMMEDIATE);
			yield return null;
			GUIDebugMenuManager.LogColor("yellow", Time.frameCount + " Finished resetting FMOD RuntimeManager");
		}
	}

	// UI
	public void IncrementSfxVolume(float increment) {
		// Clamped to [0, 1]: 0.95 plus an increment of 0.1 gives 1, and 0.05 minus 0.1 gives 0.
		float newVolume = Mathf.Max(0, Mathf.Min(1, sfxVolume + increment));
		SetSfxVolume(newVolume);
	}
	public void SetSfxVolume(float newVolume) {
		sfxVolume = newVolume;
		AudioListener.volume = sfxVolume;

		PlayerData playerData = DataManager.Instance.playerData;
		if (playerData != null) {
			playerData.prefVolumeSFX = sfxVolume;
		}

		// This flattens the distance-based volume of tracked instances; Update only recomputes it
		// after a listener moves.
		foreach (EventInstance ei in eventInstances) {
			ei.setVolume(sfxVolume);
		}

		if (_currAmbSfx != null) {
			_currAmbSfx.setVolume(sfxVolume);
		}
	}
	public void IncrementMusicVolume(float increment) {
		float newVolume = Mathf.Max(0, Mathf.Min(1, musicVolume + increment));
		SetMusicVolume(newVolume);
	}
	/// <summary>
	/// Unlike IncrementMusicVolume, the value is not clamped here.
	/// </summary>
	public void SetMusicVolume(float targetVolume) {
		musicVolume = targetVolume;

		PlayerData playerData = DataManager.Instance.playerData;
		if (playerData != null) {
			playerData.prefVolumeMusic = musicVolume;
		}

		if (currentMusic != null) {
			currentMusic.setVolume(musicVolume);
		}
	}

	public void StopMusic() {
		if (currentMusic != null) {
			// The instance is stopped with fade-out before release, so FMOD frees it only after
			// the fade finishes.
			currentMusic.stop(STOP_MODE.ALLOWFADEOUT);
			currentMusic.release();
			currentMusic = null;
			currentMusicPath = null;
		}
	}

	public void SetMusicPaused(bool isPaused) {
		if (currentMusic != null) {
			currentMusic.setPaused(isPaused);
		}
	}

	public void PlayMusic(string eventPath) {
		if (string.IsNullOrEmpty(eventPath)) {
			Debug.LogWarning("Can't play music: path is empty");
			return;
		}
		if (currentMusicPath == eventPath) {
			return; // Same music track already loaded. Remember that there is a crossfade between events
		}
		// Any other track is stopped and released before the new instance is created, so only one
		// music instance is held at a time.
		if (currentMusic != null) {
			StopMusic();
		}

		currentMusicPath = eventPath;
		currentMusic = RuntimeManager.CreateInstance(eventPath);
		currentMusic.start();
		currentMusic.setVolume(musicVolume);
	}

	public bool IsPlayingMusic(string eventPath) {
		return (currentMusic != null && currentMusicPath == eventPath);
	}

	/// <summary>
	/// Call only after PlayMusic has loaded a track, since currentMusic is used here without a null
	/// check.
	/// </summary>
	public void SetMusicParameter(string parameterName, float parameterValue) {
		currentMusic.setParameterValue(parameterName, parameterValue);
	}

	//Returns the length of the event file
	public float GetEventLength(string eventPath) {
		Guid eventPathGUID;
		try {
			eventPathGUID = RuntimeManager.PathToGUID(eventPath);
		} catch (Exception) {
			Debug.LogWarning("FMOD event not found: " + eventPath);
			return 0;
		}

		int eventlength;

		// Retrieve the length of an event
		EventDescription eventDescription = RuntimeManager.GetEventDescription(eventPathGUID);
		eventDescription.getLength(out eventlength);

		// FMOD reports length in milliseconds; 2500 becomes 2.5 seconds. An unknown path returns 0
		// through the catch.
		return (float)eventlength / 1000;
	}

	public void StopAmbSfx() {
		if (_currAmbSfx != null) {
			_currAmbSfx.stop(STOP_MODE.ALLOWFADEOUT);
			_currAmbSfx.release();
			_currAmbSfx = null;
		}
	}

	public void PlayAmbSfx(string eventPath) {
		// Disabled ambience or an empty path returns early and leaves any current ambient loop
		// playing.
		if (!isAmbSfxEnabled || string.IsNullOrEmpty(eventPath)) {
			return;
		}
		if (_currAmbSfx != null) {
			StopAmbSfx();
		}

		_currAmbSfx = RuntimeManager.CreateInstance(eventPath);
		_currAmbSfx.setVolume(sfxVolume);
		_currAmbSfx.start();
	}

	/// <summary>
	/// Nothing plays if the attack type has no map entry or the material has no case.
	/// </summary>
	public void PlayImpactShot(ImpactAttackType attackType, ImpactAttackMaterial material, Vector3 position) {
		if(_attackImpactMap.ContainsKey(attackType)) {
			ImpactAttackSFX impactAttackSFX = _attackImpactMap[attackType];

			switch (material) {
				case ImpactAttackMaterial.GeneralHard:
					PlayShot(impactAttackSFX.generalHard, position);
					break;
				case ImpactAttackMaterial.GeneralSoft:
					PlayShot(impactAttackSFX.generalSoft, position);
					break;
				case ImpactAttackMaterial.Flesh:
					PlayShot(impactAttackSFX.flesh, position);
					break;
				case ImpactAttackMaterial.Metal:
					PlayShot(impactAttackSFX.metal, position);
					break;
			}
		}
	}

	public void PlayItemLandingShot(ImpactAttackSize itemSize, string collisionTag, Vector3 position) {
		if(_itemLandingMap.ContainsKey(itemSize)) {
			ItemLandingSFX itemLandingSFX = _itemLandingMap[itemSize];

			// Flesh has no case, so a tag that maps to Flesh plays no landing sound.
			switch (GetImpactAttackMaterial(collisionTag)) {
				case ImpactAttackMaterial.GeneralHard:
					PlayShot(itemLandingSFX.generalHard, position);
					break;
				case ImpactAttackMaterial.GeneralSoft:
					PlayShot(itemLandingSFX.generalSoft, position);
					break;
				case ImpactAttackMaterial.Metal:
					PlayShot(itemLandingSFX.metal, position);
					break;
			}
		}
	}

	/// <summary>
	/// Positions the sound at the active camera, close to the listener.
	/// </summary>
	public void PlayShot(string eventPath) {
		CameraMain activeCamera = CameraManager.S.GetActiveCamera();
		PlayShot(eventPath, activeCamera.transform.position);
	}

	public void PlayShot(string eventPath, Vector3 position, Dictionary<string, float> parameters = null) {
		if (string.IsNullOrEmpty(eventPath)) {
			return;
		}

		Guid eventPathGUID;
		try {
			eventPathGUID = RuntimeManager.PathToGUID(eventPath);
		} catch (Exception) {
			Debug.LogWarning("FMOD event not found: " + eventPath);
			return;
		}

		float startTime = Time.realtimeSinceStartup;

		// When no match exists, Find returns a default ShotInfo whose eventInstance is null, so
		// only an identical path and an identical realtimeSinceStartup value count as a duplicate.
		if (shots.Find(s => s.startTime == startTime && s.path == eventPath).eventInstance != null) {
			return; // There is already a shot that started at this exact time, so don't play it again
		}

		// Play the shot
		EventDescription eventDescription = RuntimeManager.GetEventDescription(eventPathGUID);
		EventInstance shot;
		eventDescription.createInstance(out shot);
		// 3D shots keep this volume; SetEventPosition fades 2D ones by distance.
		shot.setVolume(sfxVolume);
		SetEventPosition(shot, position);
		if (parameters != null) {
			foreach (KeyValuePair<string, float> param in parameters) {
				shot.setParameterValue(param.Key, param.Value);
			}
		}
		shot.start();
		// Releasing right after start lets FMOD free the instance once playback ends. The handle
		// kept in shots is checked with isValid before use.
		shot.release();

		// Track the shot's length
		int eventlength;

		ShotInfo newShot;
		newShot = new ShotInfo();
		newShot.path = eventPath;
		newShot.eventInstance = shot;
		newShot.startTime = startTime;
		eventDescription.getLength(out eventlength);
		if (eventlength == 0) {
			newShot.duration = 1; // default to 1 second if length not determined
		} else {
			// Milliseconds to seconds, e.g. 1500 becomes 1.5. UpdateShots uses this as the
			// deadline after which the shot is stopped.
			newShot.duration = (float)eventlength / 1000;
		}
		shots.Add(newShot);
	}

	/// <summary>
	/// The returned instance is not started. The caller must start it, position it with
	/// SetEventPosition, and return it through ReleaseEventInstance.
	/// </summary>
	public EventInstance GetEventInstance(string eventPath) {
		if (string.IsNullOrEmpty(eventPath)) {
			return null;
		}

		EventInstance retEvent = RuntimeManager.CreateInstance(eventPath);
		retEvent.setVolume(sfxVolume);

		// Track this event because it has 3d attributes that will need updating
		eventInstances.Add(retEvent);

		return retEvent;
	}

	/// <summary>
	/// Instances not obtained from GetEventInstance are ignored and left running.
	/// </summary>
	public void ReleaseEventInstance(EventInstance sfxEvent) {
		if (eventInstances.Contains(sfxEvent)) {
			eventInstances.Remove(sfxEvent);

			sfxEvent.stop(STOP_MODE.IMMEDIATE);
			sfxEvent.release();
		}
	}

	public void SetEventPosition(EventInstance eventInstance, Vector3 position) {
		eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(position));

		// Handle the case where it's a 2d sound (in this case, the game assumes it's ui sound)
		EventDescription eventDescription;
		// 3D events keep the volume set by their caller. 2D events are faded here against the
		// listener positions stored by the last Update.
		eventInstance.getDescription(out eventDescription);
		bool b = false;
		eventDescription.is3D(ref b);
		if (!b) {
			// Update soound volume cause maxDistance check isn't done in FMOD but here
			UpdateEventVolume(eventInstance, position, CameraManager.S.GetIsScreenSplit());
		}
	}
	
	/// <summary>
	/// Shot cleanup runs every frame, before the early return below.
	/// </summary>
	void Update() {
		UpdateShots();

		// update listener locations
		CameraManager cameraManager = CameraManager.S;
		bool isScreenSplit = cameraManager.GetIsScreenSplit();
		CameraMain cm = cameraManager.GetActiveCamera();
		Vector2 pos = cm.transform.position;
		Vector2 posDiag = Vector2.zero;
		if (isScreenSplit) {
			// Each camera's split-screen offset is subtracted from its position to get the
			// listener position.
			pos -= (Vector2)cm.GetSplitScreenOffset();
			// The second listener is whichever of cameraMain and cameraDiagonal is not active.
			CameraMain diagCam = cm == cameraManager.cameraMain ? cameraManager.cameraDiagonal : cameraManager.cameraMain;
			posDiag = (Vector2)diagCam.transform.position - (Vector2)diagCam.GetSplitScreenOffset();
		}
		// In single view the second position is ignored, so only a change in the first listener
		// triggers an update.
		if (pos == lastListenerPosP1 && (!isScreenSplit || posDiag == lastListenerPosP2)) {
			// No listener movement, so no update needed
			return;
		}
		lastListenerPosP1 = pos;
		lastListenerPosP2 = posDiag;

		// Update currently-playing audio events
		FMOD.ATTRIBUTES_3D attributes = new FMOD.ATTRIBUTES_3D();
		// Every tracked instance, 2D or 3D, is faded here, using only the x and y of its stored
		// position.
		foreach (EventInstance eventInstance in eventInstances) {
			eventInstance.get3DAttributes(ref attributes);
			UpdateEventVolume(eventInstance, new Vector2(attributes.position.x, attributes.position.y), isScreenSplit);
		}
	}

	private void UpdateShots() {
		// Stop shots as needed
		if (shots.Count > 0) {
			// Only the oldest shot is examined, so at most one is removed per frame, and shots
			// behind a long one wait their turn.
			ShotInfo shot = shots[0];
			EventInstance eventInstance = shot.eventInstance;
			bool removeShot = false;
			if (!eventInstance.isValid()) {
				removeShot = true;
			} else {
				PLAYBACK_STATE playbackState;
				eventInstance.getPlaybackState(out playbackState);
				float timeSinceStart = Time.realtimeSinceStartup - shot.startTime;
				// A shot still playing is cut off once its duration passes. One started at 10.0
				// with the 1-second default is stopped after 11.0.
				if (playbackState == PLAYBACK_STATE.STOPPED || timeSinceStart > shot.duration) {
					eventInstance.stop(STOP_MODE.IMMEDIATE);
					eventInstance.release();
					removeShot = true;
				}
			}
			if (removeShot) {
				shots.RemoveAt(0);
			}
		}
	}

	private void UpdateEventVolume(EventInstance eventInstance, Vector2 position, bool isScreenSplit) {
		// In split screen the nearer listener counts. With minDistance 1 and maxDistance 10, a
		// distance of 5.5 gives a factor of 0.5, so the volume is half of sfxVolume.
		float distance = Vector2.Distance(lastListenerPosP1, position);
		if (isScreenSplit) {
			float dist2 = Vector2.Distance(lastListenerPosP2, position);
			distance = Mathf.Min(distance, dist2);
		}
		float volumeInterpolationFactor = Mathf.Clamp((distance - minDistance) / (maxDistance - minDistance), 0F, 1F);
		float volumne = Mathf.Lerp(sfxVolume, 0f, volumeInterpolationFactor);
		eventInstance.setVolume(volumne);
	}

	void OnDisable() {
		StopMusic();
	}

	public ImpactAttackMaterial GetImpactAttackMaterial(string tag) {
		// Tags compare case-sensitively. MovingPlatform and any unknown tag fall back to
		// GeneralSoft.
		if (tag == "Soft" || tag == "Grass") {
			return ImpactAttackMaterial.GeneralSoft;
		} else if (tag == "Hard" || tag == "Dirt" || tag == "Boulder") {
			return ImpactAttackMaterial.GeneralHard;
		} else if (tag == "Metal") {
			return ImpactAttackMaterial.Metal;
		} else if (tag == "Flesh") {
			return ImpactAttackMaterial.Flesh;
		} else if (tag == "MovingPlatform") {
			return ImpactAttackMaterial.GeneralSoft;
		} else {
			return ImpactAttackMaterial.GeneralSoft;
		}
	}
}
