/*
 * Fires a timed laser beam. WeaponFire activates laserControl, plays the shot sound and schedules
 * FinishFire after fireDuration, and isFire blocks new shots until then.
 */
using UnityEngine;

public class TurretLaser: Turret {
    public float fireDuration = 3f;

    public Transform laserSentry;
    public ActiveObject laserControl;

	protected bool isFire = false;

    public override void SetWeapon(Directions fireToward) {
		base.SetWeapon(fireToward);
		// An x scale of exactly 1 counts as unmirrored; any other value mirrors the sentry and
		// turns it 180°.
		if(transform.localScale.x == 1) {
			laserSentry.localScale = new Vector3(1, 1, 1);
			laserSentry.localEulerAngles = Vector3.zero;
		} else {
			laserSentry.localScale = new Vector3(-1, 1, 1);
			laserSentry.localEulerAngles = new Vector3(0, 0, 180f);
		}
		isFire = false;
    }
    
    protected override void Update() {
        if(isWeaponSet &&( IsEnemyInSight() || isAlwaysFire)) {
            if(Time.time - lastFireTime >= fireRate && !isFire) {
                WeaponFire();
            }
        } else if(!isWeaponSet && isFire){
            CancelInvoke("FinishFire");
            FinishFire();
        }
    }

    protected override void WeaponFire() {
        isFire = true;
		lastFireTime = Time.time;
		laserControl.ActiveTrigger();

		musicManager.PlayShot(sfx_fire, transform.position);

        Invoke("FinishFire", fireDuration);
        OnWeaponFire();
	}
	
	void FinishFire() {
		isFire = false;
		laserControl.DeactiveTrigger();
	}

    public override void CancelFire() {
        // Acts only while a finish is pending, so an idle laser is left untouched.
        if(IsInvoking("FinishFire")) {
            CancelInvoke("FinishFire");
            FinishFire();
        }
    }
}
