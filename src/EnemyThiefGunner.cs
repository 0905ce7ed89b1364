/*
 * A gunner version of the boomerang thief: every attack move is a jump, and it fires a straight
 * bullet with a limited lifetime instead of a boomerang.
 */
using UnityEngine;

public class EnemyThiefGunner : EnemyThiefBoomerang {
    public float bulletExistTime;

    protected override void AttackMove() {
        // Jumps against its facing when attacking forward, and along its facing while backing up,
        // moving away from the target in both stances.
        int jumpDir = isBackup ? (int)direction : -(int)direction;
        StartCoroutine(JumpCoroutine(new Vector2(jumpVelocity.x * jumpDir,jumpVelocity.y)));
    }    

    public override void Fire() {
        GameObject bullet = Instantiate(projectilePrefab, fireAnchor.position, Quaternion.identity);
        Projectile projectile = bullet.GetComponent<Projectile>();

        // While backing up the target is behind, so the shot goes in the flipped direction.
        Directions bulletDirection = isBackup ? DirectionUtil.Flip(direction) : direction;
        projectile.SetBullet(bulletDirection, 0, bulletSpeed);
        projectile.SetExistTime(bulletExistTime);
        musicManager.PlayShot(sfxAttack, fireAnchor.position);
    }
}
