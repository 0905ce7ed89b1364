/*
 * Rifle soldier that stops and arms when a target enters its front view field, then fires
 * projectiles with a random accuracy offset inside a set band. CheckAttack attacks again while
 * isAttacking is still set and otherwise resumes walking. CheckAfterAttack ends the attack once
 * the front field is empty. Offensive knockback is ignored while it is attacking.
 */
using UnityEngine;

public class EnemySoldierRifle1 : EnemyGround {

    public GameObject weaponProjectil;

    [HideInInspector]
    public float accuracyMod;
    public float baseBulletAccuracy;
    public float bulletExistTime;
    public float bulletSpeed;

    public Transform firePoint;

    [FMODUnity.EventRef]
    public string sfxArm = "event:/enemy/grenadier_soldier/arm";
    [FMODUnity.EventRef]
    public string sfxShoot = "event:/enemy/grenadier_soldier/shoot";

    public void CheckAttack() {
        if (isAttacking) {
            Attack();
        } else {
            ResumeMovement();
        }
    }

    protected override void Attack() {
        musicManager.PlayShot(sfxArm, firePoint.position);
        
        base.Attack();
        StopMovement(true, false);
    }

    protected void Fire() {
        musicManager.PlayShot(sfxShoot, firePoint.position);

        // The range is symmetric: baseBulletAccuracy 2 and accuracyMod 1 give a value between -3
        // and 3.
        float accuracy = Random.Range(-(baseBulletAccuracy + accuracyMod), baseBulletAccuracy + accuracyMod);
        GameObject bullet = Instantiate<GameObject>(weaponProjectil, firePoint.position, Quaternion.identity);
        // Multiplying the scale by the direction's integer value flips the bullet when that value
        // is negative.
        bullet.transform.localScale *= (int)direction;
        Projectile projectile = bullet.GetComponent<Projectile>();
        projectile.SetExistTime(bulletExistTime);
        projectile.SetBullet(direction, accuracy, bulletSpeed);
    }

    protected override void FinishAttack() {
        base.FinishAttack();
        ResumeMovement();
    }

    public void CheckAfterAttack() {
        if(frontViewField.targets.Count == 0) {
            FinishAttack();
        }
    }

    protected override void SeeFrontTargetIn(GameObject target) {
        base.SeeFrontTargetIn(target);
        // The count is read after the base call, which may have changed the target list.
        if (frontViewField.targets.Count > 0 && !isAttacking) {
            Attack();
        }
    }

    public override void OffensiveKnockBack() {
        if (isAttacking) {
            return;
        }
        base.OffensiveKnockBack();
    }
}
