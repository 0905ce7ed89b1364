/*
 * Fires a burst of identical bullets one at a time from a coroutine, with a larger burst when
 * fully charged, and ignores new Fire calls until the burst ends. Each bullet reads the hero's aim
 * and direction when it spawns, so a burst follows the aim as it changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeroWeaponCluBurstGun : HeroWeaponProjectile {

    public int bulletsPerShot = 3;
    public int fullChargeBulletsPerShot = 9;
    public float bulletInterval = 0.2f;
    public bool isDoubleHelix = false;

    protected bool _isFiring = false;

    public override void Fire(float curCharge, bool sweetSpot) {
        // While a burst is running, further Fire calls are ignored. The flag is cleared at the end
        // of DoBurstShot.
        if (_isFiring) {
            return;
        }

        float chargeRate = 0.0f;
        bool isSweetSpot = false;
        int numBullets = bulletsPerShot;
        if (isChargeable) {
            // Despite its name, this holds the raw charge time; DoBurstShot divides it by
            // fullChargeTime. A gun that isn't chargeable fires bulletsPerShot with zero charge
            // and no sweet spot.
            chargeRate = curCharge;
            isSweetSpot = sweetSpot;
            if (curCharge >= fullChargeTime) {
                numBullets = fullChargeBulletsPerShot;
            }
        }

        StartCoroutine(DoBurstShot(numBullets, chargeRate, isSweetSpot));
    }

    private IEnumerator DoBurstShot(int numBullets, float curCharge, bool sweetSpot) {
        _isFiring = true;

        float halfPi = Mathf.PI / 2.0f;
        for (int t=0; t<numBullets; ++t) {
            // The first bullet fires at once, so 3 bullets spaced 0.2s apart take 0.4s in all.
            if (t > 0) {
                yield return new WaitForSeconds(bulletInterval);
            }

            MusicManager.S.PlayShot(sfx_fire, transform.position);
            AddProjectileFireParticle(curCharge, controlHero.fireAngle);

            GameObject bullet = InstantiateAmmoPrefab();
            float chargeRate = curCharge / fullChargeTime;
            SetBulletParams(bullet, chargeRate, sweetSpot);

            if (isDoubleHelix) {
                bullet = InstantiateAmmoPrefab();
                SetBulletParams(bullet, chargeRate, sweetSpot);
                ProjectileSpiral spiraler = bullet.GetComponent<ProjectileSpiral>();
                // The helix partner's spiral gets a time offset of π/2; the first bullet's spiral
                // is left as spawned.
                spiraler.SetTimeOffset(halfPi);
            }
        }
        // Action and push force are applied once, after the last bullet.
        controlHero.ExecuteAction();
        CheckPushForce(curCharge);

        // Delay is up. Fire is allowed again.
        _isFiring = false;
    }

    protected void SetBulletParams(GameObject bullet, float chargeRate, bool sweetSpot) {
        DestructibleWeapon curWeapon = bullet.GetComponent<DestructibleWeapon>();
        curWeapon.SetChargeRate(chargeRate, sweetSpot);
        Projectile curBullet = bullet.GetComponent<Projectile>();
        curBullet.SetBullet(controlHero.direction, controlHero.fireAngle, bulletSpeed);
        curBullet.SetExistTime(bulletExistTime);
    }
}
