/*
 * Lobs a grenade whose forward speed rises with charge while its vertical speed stays fixed, so
 * stronger throws fly on flatter arcs.
 */
using UnityEngine;

public class HeroWeaponGrenadeLauncher : HeroWeaponProjectile
{
    public float fullchargeBulletSpeed;
    public float verticalBulletSpeed = 5.0f;

    public override void Fire(float curCharge, bool sweetSpot)
    {
        MusicManager.S.PlayShot(sfx_fire, transform.position);
        AddProjectileFireParticle(curCharge, 0.0f);
        GameObject bullet = InstantiateAmmoPrefab();

        float currBulletSpeed = bulletSpeed + (fullchargeBulletSpeed - bulletSpeed) * (curCharge / fullChargeTime);
        // The launch angle comes from the two speeds: vertical 5 and forward 5 give 45°, while
        // forward 10 gives about 26.6°.
        float currAngle = Mathf.Atan(verticalBulletSpeed / currBulletSpeed) * Mathf.Rad2Deg;
        Projectile curBullet = bullet.GetComponent<Projectile>();
        curBullet.SetBullet(controlHero.direction, currAngle, currBulletSpeed);
        
        DestructibleWeapon curWeapon = bullet.GetComponent<DestructibleWeapon>();
        curWeapon.WaitAndDestroy(bulletExistTime);

        controlHero.ExecuteAction();
        CheckPushForce(curCharge);
    }
}
