/*
 * Burns a flame for fireDuration seconds per shot instead of spawning bullets. Firing activates
 * the flame control and a sound at the flame's position, and a delayed FinishFire stops both.
 */
using UnityEngine;

using FMOD.Studio;

public class TurretFlameThrower: Turret {
    public float fireDuration = 3f;

    public Transform flameThrower;
    public ActiveObject flameThrowerControl;

	protected bool isFire = false;
    /// <summary>
    /// Created on the first shot, reused for later shots and released on destroy.
    /// </summary>
    protected EventInstance sfxFireEvent;

    protected override void OnDestroy() {
        base.OnDestroy();
        if(musicManager != null && sfxFireEvent != null) {
            musicManager.ReleaseEventInstance(sfxFireEvent);
        }
    }

    public override void SetWeapon(Directions fireToward) {
		base.SetWeapon(fireToward);
		isFire = false;
	}

	protected override void Update() {
		if(isWeaponSet && ( IsEnemyInSight() || isAlwaysFire)) {
			// isFire blocks new shots while the flame burns; with fireRate 1 and fireDuration 3,
			// the next shot follows as soon as the flame ends.
			if(Time.time - lastFireTime >= fireRate && !isFire) {
				WeaponFire();
			}
        }
	}

    protected override void WeaponFire() {
		isFire = true;
		lastFireTime = Time.time;
		flameThrowerControl.ActiveTrigger();

        if(sfxFireEvent == null) {
            sfxFireEvent = musicManager.GetEventInstance(sfx_fire);
        }

        musicManager.SetEventPosition(sfxFireEvent, flameThrower.position);
        sfxFireEvent.start();

        Invoke("FinishFire", fireDuration);

        OnWeaponFire();
	}

	private void FinishFire() {
		isFire = false;

        if(sfxFireEvent != null) {
            sfxFireEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

		flameThrowerControl.DeactiveTrigger();

    }

    public override void CancelFire() {
        if(IsInvoking("FinishFire")) {
            CancelInvoke("FinishFire");
        }

        // Runs FinishFire even when none was pending, so the sound and flame stop either way.
        FinishFire();
    }

}
