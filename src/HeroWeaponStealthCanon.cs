/*
 * Fires a bullet on trigger and detonates it on release or when a timer runs out. TriggerWeapon
 * spawns it and schedules AutoFire after bulletExistTime; Fire waits out any charge still missing
 * below minChargeTime. AutoFire explodes the bullet and clears it, so later calls do nothing.
 */
using UnityEngine;

public class HeroWeaponStealthCanon : HeroWeaponProjectile
{
    public float minChargeTime;
    protected GameObject bullet;
    #region Heroweapon Methods
    public override void TriggerWeapon()
    {
        controlHero.anim.SetFloat("Charge", 0.1f);

        MusicManager.S.PlayShot(sfx_fire, transform.position);

        // Shoot projectile
        bullet = InstantiateAmmoPrefab();
        Invoke("AutoFire", bulletExistTime);
        Projectile projectile = bullet.GetComponent<Projectile>();
        projectile.SetBullet(controlHero.direction, controlHero.fireAngle, bulletSpeed);
        projectile.BulletFadeIn(0.1f);
    }
    public override void Fire(float curCharge, bool sweetSpot)
    {
        // Without a live bullet the release is ignored and the pending AutoFire stays scheduled.
        if (bullet == null) return;
        CancelInvoke("AutoFire");

        if (curCharge < minChargeTime)
        {
            // Only the missing charge is waited out: with minChargeTime 0.5, releasing at 0.2 s
            // detonates 0.3 s later.
            Invoke("AutoFire", minChargeTime - curCharge);
            return;
        }
        AddProjectileFireParticle(curCharge);
        AutoFire();
    }
    #endregion

    private void AutoFire()
    {
        if (bullet == null){
             return;
        }
        controlHero.ExecuteAction();
        bullet.GetComponentInChildren<BombTrigger1>().Explode();
        // Cleared so a later Fire or timer call returns early.
        bullet = null;
    }
}
