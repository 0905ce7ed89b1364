/*
 * While fire is held, fires one vertically jittered bullet each time the previous shot's cooldown
 * has passed, spending stamina per bullet.
 */
using UnityEngine;

public class HeroWeaponCluMachineGun : HeroWeaponProjectile {
    protected bool isFiring;

    public override void HoldFire() {
        if (!isFiring) {
            controlHero.stamina.SpendStamina(staminaAttackCost);
            Fire(0f);
        }
    }

    public override void Fire(float curCharge) {
        isFiring = true;
        AddProjectileFireParticle(curCharge, controlHero.fireAngle);
        // FinishFire is invoked by name after normalFireRate and clears isFiring, which sets the
        // fire rate. Renaming that method breaks this call.
        Invoke("FinishFire", normalFireRate);
        MusicManager.S.PlayShot(sfx_fire, transform.position);

        GameObject bullet = InstantiateAmmoPrefab();
        // Each bullet gets a random vertical jitter of up to ±0.2 units.
        bullet.transform.position += new Vector3(0.0f, Random.Range(-0.2f, 0.2f));
        Projectile curBullet = bullet.GetComponent<Projectile>();
        curBullet.SetBullet(controlHero.direction, controlHero.fireAngle, bulletSpeed);
        curBullet.BulletFadeIn(0.1f);
        curBullet.SetExistTime(bulletExistTime);

        controlHero.ExecuteAction();
        controlHero.FinishAttack();
    }

    public override void FinishFire() {
        isFiring = false;
    }
}
