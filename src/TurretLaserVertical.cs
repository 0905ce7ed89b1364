/*
 * Switches several laser controls on together for fireDuration seconds per shot. isFire blocks
 * overlapping shots until FinishFire switches them all off.
 */
using UnityEngine;

public class TurretLaserVertical: Turret {
    public float fireDuration = 3f;

    public ActiveObject[] laserControls;

    protected bool isFire = false;

    public override void SetWeapon(Directions fireToward) {
        base.SetWeapon(fireToward);
        // A FinishFire that is already scheduled still runs later, since nothing cancels it here.
        isFire = false;
    }

    protected override void Update() {
        if(isWeaponSet && (IsEnemyInSight() || isAlwaysFire)) {
            if(Time.time - lastFireTime >= fireRate && !isFire) {
                WeaponFire();
            }
        }
    }

    protected override void WeaponFire() {
        isFire = true;
        lastFireTime = Time.time;
        foreach(ActiveObject laserControl in laserControls) {
            laserControl.ActiveTrigger();
        }

        musicManager.PlayShot(sfx_fire, transform.position);

        Invoke("FinishFire", fireDuration);
        OnWeaponFire();
    }

    private void FinishFire() {
        isFire = false;

        foreach(ActiveObject laserControl in laserControls) {
            laserControl.DeactiveTrigger();
        }
    }
}
