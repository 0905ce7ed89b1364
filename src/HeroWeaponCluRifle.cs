/*
 * Fires a single bullet whose speed and lifetime scale linearly with charge, aimed with the
 * deviation from GetFireAngleDeviation. Full charge can make it pierce.
 */
using UnityEngine;

public class HeroWeaponCluRifle : HeroWeaponProjectile {

    public float fullchargeBulletSpeed = 45.0f;
    public float fullchargeBulletExistTime = 1.5f;
    public float baseBulletAccuracy;

    public bool isFullChargePiercing = false;

    public override void Fire(float curCharge, bool sweetSpot) {
        MusicManager.S.PlayShot(sfx_fire, transform.position);
        GameObject bullet = InstantiateAmmoPrefab();

        float chargeRatio = curCharge / fullChargeTime;
        DestructibleWeapon curWeapon = bullet.GetComponent<DestructibleWeapon>();
        curWeapon.SetChargeRate(chargeRatio, sweetSpot);
        if (isFullChargePiercing) {
            // The bullet pierces only at full charge: a ratio of 1.0 or above keeps it alive on
            // hit.
            curWeapon.destroyWhenHit = chargeRatio < 1.0f;
        }

        float currExitTime = bulletExistTime + (fullchargeBulletExistTime - bulletExistTime) * chargeRatio;
        // For example, bulletSpeed 15 with the default fullchargeBulletSpeed 45 at ratio 0.5 gives
        // 30. Exist time is interpolated the same way.
        float currBulletSpeed = bulletSpeed + (fullchargeBulletSpeed - bulletSpeed) * chargeRatio;
        float fireAngle = controlHero.fireAngle + GetFireAngleDeviation();
        Projectile curBullet = bullet.GetComponent<Projectile>();
        curBullet.SetBullet(controlHero.direction, fireAngle, currBulletSpeed);
        curBullet.BulletFadeIn(0.05f);
        curBullet.SetExistTime(currExitTime);
        // The muzzle particle uses the deviated angle so that it matches the bullet.
        AddProjectileFireParticle(curCharge, fireAngle);

        controlHero.ExecuteAction();
        CheckPushForce(curCharge);
    }
}
