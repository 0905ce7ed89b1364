/*
 * Fires one bullet at base speed, where charge only sets the bullet's charge rate, then pushes the
 * hero.
 */
using UnityEngine;

public class HeroWeaponCluShotGun : HeroWeaponProjectile
{
    public override void Fire(float curCharge, bool sweetSpot)
    {
        MusicManager.S.PlayShot(sfx_fire, transform.position);
        AddProjectileFireParticle(curCharge, controlHero.fireAngle);
        GameObject bullet = InstantiateAmmoPrefab();

        Projectile curBullet = bullet.GetComponent<Projectile>();
        curBullet.SetBullet(controlHero.direction, controlHero.fireAngle, bulletSpeed);
        curBullet.SetExistTime(bulletExistTime);

        DestructibleWeapon curWeapon = bullet.GetComponent<DestructibleWeapon>();
        curWeapon.SetChargeRate(curCharge / fullChargeTime, sweetSpot);

        controlHero.ExecuteAction();

        // The integer value of the direction enum scales pushForce.x.
        Vector2 forceVector = new Vector2((int)controlHero.direction * pushForce.x, pushForce.y);
        // XOR toggles FreezePositionX before the force is applied: it clears the freeze if set and
        // sets it if clear.
        controlHero.rigidBody2D.constraints ^= RigidbodyConstraints2D.FreezePositionX;
        controlHero.AddVelForce(forceVector);
    }
}
