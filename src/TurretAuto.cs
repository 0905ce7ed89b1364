/*
 * Fires in bursts. Each time the cooldown allows, a coroutine fires bulletPerShot volleys
 * fireInterval seconds apart, and no new burst starts until that coroutine ends.
 */
using UnityEngine;
using System.Collections;

public class TurretAuto : Turret {

    // Inspector variables
    public int bulletPerShot = 1;
    public float fireInterval = 0.4f;

    // Privates
    protected Coroutine _fireGroupCoroutine;

    void OnDisable() {
        if(_fireGroupCoroutine != null) {
            // Clearing the handle lets a re-enabled turret start fresh bursts.
            StopCoroutine(_fireGroupCoroutine); ;
            _fireGroupCoroutine = null;
        }
    }

    protected override void WeaponFire() {
        // With bulletPerShot 3 and fireInterval 0.4, a burst lasts 1.2 s, so fireRate 1 is held
        // back and the next burst starts right after.
        if(_fireGroupCoroutine != null) return;

        lastFireTime = Time.time;
        // A value of zero or less skips the burst but still stamps the cooldown and raises
        // FireEvent.
        if(bulletPerShot > 0) _fireGroupCoroutine = StartCoroutine(FireBulletGroup());

        OnWeaponFire();
    }

    IEnumerator FireBulletGroup() {
        for(int i = 0; i < bulletPerShot; i++) {
            InstantiateBullets();
            AddProjectileFireParticle();
            musicManager.PlayShot(sfx_fire, transform.position);
            anim.SetTrigger(kAnimTrigger_Fire);
            yield return new WaitForSeconds(fireInterval);
        }

        _fireGroupCoroutine = null;
    }

    public override void BuffTurret() {
        // Each buff adds one volley per burst.
        bulletPerShot++;
    }

    public override void DeBuffTurret() {
        bulletPerShot--;
    }
}
