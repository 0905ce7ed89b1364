using UnityEngine;
using FMOD.Studio;

/// <summary>
/// The hero's sound events. One-shots go through MusicManager.PlayShot; a held sound (the charge
/// scream) runs as one event instance that PlaySfxEvent starts and StopSfxEvent ends.
/// </summary>
public class HeroAudio : MonoBehaviour {

	[FMODUnity.EventRef]
	public string sfx_jump;
	[FMODUnity.EventRef]
	public string sfx_land;
	[FMODUnity.EventRef]
	public string sfx_getHit;
	[FMODUnity.EventRef]
	public string sfx_faint;
	[FMODUnity.EventRef]
	public string sfx_attackNormal;
	[FMODUnity.EventRef]
	public string sfx_attackCharge;
	[FMODUnity.EventRef]
	public string sfx_fullChargeWeapon;
	[FMODUnity.EventRef]
	public string sfx_unholsterWeapon;
	[FMODUnity.EventRef]
	public string sfx_reloadWeapon;

	private EventInstance _sfxEvent;

	/// <summary>
	/// Starts eventPath at position as the hero's held sound; a held sound still playing is
	/// stopped first, so only one runs at a time.
	/// </summary>
	public void PlaySfxEvent(string eventPath, Vector3 position) {
		StopSfxEvent();
		if (string.IsNullOrEmpty(eventPath) || MusicManager.S == null) {
			return;
		}

		_sfxEvent = MusicManager.S.GetEventInstance(eventPath);
		if (_sfxEvent == null) {
			return;
		}
		MusicManager.S.SetEventPosition(_sfxEvent, position);
		_sfxEvent.start();
	}

	public void StopSfxEvent() {
		if (_sfxEvent == null) {
			return;
		}
		// ReleaseEventInstance stops the instance at once and frees it.
		if (MusicManager.S != null) {
			MusicManager.S.ReleaseEventInstance(_sfxEvent);
		}
		_sfxEvent = null;
	}

	void OnDestroy() {
		StopSfxEvent();
	}
}
