/*
 * A shuriken-throwing ninja built on the sword thief: it adds sounds to the charge, attack and
 * landing steps, optionally jumps straight up as its attack move, and fires a fan of three
 * spinning shurikens. Fire schedules FinishAttack 0.1 s later, which also plays the landing sound.
 */
using UnityEngine;

public class EnemyNinjaShuriken : EnemyThiefSword {
    public GameObject shuriken;

    [Range(0, 90)]
    public float shootAngle = 0f;

    public bool isStandAttack;

    public float weaponSpeed = 5f;
    public float weaponExistTime = 1.5f;

    public float jumpSpeed = 20f;

    [FMODUnity.EventRef]
    public string sfxAttackCharge = "event:/enemy/ninja_shuriken/attack_charge";
    [FMODUnity.EventRef]
    public string sfxJump = "event:/enemy/ninja_shuriken/jump";
    [FMODUnity.EventRef]
    public string sfxLand = "event:/enemy/ninja_shuriken/land";

    protected override void Charge() {
        base.Charge ();
        musicManager.PlayShot(sfxAttackCharge, transform.position);
    }

    protected override void Attack() {
        base.Attack();
        musicManager.PlayShot(sfxAttack, transform.position);
    }

    protected void Fire() {
        // Fans three shots: facing right with shootAngle 30 gives 30, 0 and -30 degrees; facing
        // left gives 150, 180 and 210 with the flipped direction.
        for (int i = 0; i < 3; i++) {
            GameObject bullet = Instantiate(shuriken, transform.position, Quaternion.identity);

            Projectile projectile = bullet.GetComponent<Projectile>();
            float angle = 0;

            if (direction > 0) {
                angle = shootAngle;
                projectile.SetBullet(direction, angle - i * angle, weaponSpeed);
            } else {
                angle = 180 - shootAngle;
                projectile.SetBullet(DirectionUtil.Flip(direction), angle + i * shootAngle, weaponSpeed);
            }

            projectile.SetExistTime(weaponExistTime);
            // Spins each shuriken at four turns per second.
            bullet.GetComponent<Rigidbody2D>().angularVelocity = 1440;
        }

        Invoke("FinishAttack", 0.1f);
    }

    protected override void AttackMove() {
        // Stand-attack ninjas skip the jump and stay grounded.
        if (isStandAttack) return;

        isMovementOverride = true;

        rigidBody2D.isKinematic = false;
        rigidBody2D.velocity = new Vector2(0, jumpSpeed);

        musicManager.PlayShot(sfxJump, transform.position);

        // ResetVars after responseTime ends the movement override started here.
        Invoke("ResetVars", responseTime);
    }

    protected override void FinishAttack() {
        base.FinishAttack();
        musicManager.PlayShot(sfxLand, transform.position);
    }
}
