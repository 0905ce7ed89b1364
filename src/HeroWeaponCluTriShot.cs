/*
 * Fires a fan of bullets, one per entry in bulletAngles, with speed, lifetime and charge rate
 * scaled by charge, plus a kick at full charge. Fire only stores the charge and sweet spot. The
 * bullets come from FireProjectile, which runs right away unless the hero is waiting for a
 * fire-projectile event.
 */
using UnityEngine;

public class HeroWeaponCluTriShot : HeroWeaponProjectile
{
    /// <summary>
    /// Each angle is added to the aim, so for rotations in degrees 350 acts as -10, and the three
    /// bullets go straight, 10 up and 10 down.
    /// </summary>
    public float[] bulletAngles = new float[] { 0.0f, 10.0f, 350.0f };
    public float fullchargeBulletSpeed;
    public float fullchargeBulletExistTime;
    /// <summary>
    /// Stored so that a later FireProjectile call uses the charge from the Fire call before it.
    /// </summary>
    protected float curCharge;
    protected bool sweetSpot;

    public override void Fire(float curCharge, bool sweetSpot)
    {
        this.curCharge = curCharge;
        this.sweetSpot = sweetSpot;

        controlHero.ExecuteAction();
        if (!controlHero.waitForFireProjectileEvent)
        {
            FireProjectile();
        }
    }

    public override void FireProjectile() {
        for (int t=0; t<bulletAngles.Length; ++t) {
            // Sound and particle are played once per bullet.
            MusicManager.S.PlayShot(sfx_fire, transform.position);
            GameObject bullet = InstantiateAmmoPrefab();

            float currExitTime = bulletExistTime + (fullchargeBulletExistTime - bulletExistTime) * (curCharge / fullChargeTime);
            float currBulletSpeed = bulletSpeed + (fullchargeBulletSpeed - bulletSpeed) * (curCharge / fullChargeTime);
            float fireAngle = controlHero.fireAngle + bulletAngles[t];
            Projectile curBullet = bullet.GetComponent<Projectile>();
            curBullet.SetBullet(controlHero.direction, fireAngle, currBulletSpeed);
            curBullet.BulletFadeIn(0.1f);
            curBullet.SetExistTime(currExitTime);

            DestructibleWeapon curWeapon = bullet.GetComponent<DestructibleWeapon>();
            curWeapon.SetChargeRate(curCharge / fullChargeTime, sweetSpot);
            AddProjectileFireParticle(curCharge, fireAngle);
        }

        // Give a little kick when fully charged
        if (curCharge >= fullChargeTime)
        {
            Vector2 forceVector = new Vector2((int)controlHero.direction * pushForce.x, pushForce.y);
            controlHero.rigidBody2D.constraints ^= RigidbodyConstraints2D.FreezePositionX;
            controlHero.AddVelForce(forceVector);
        }
        CheckPushForce(curCharge);
    }
}
