/*
 * A flying enemy that fires aimed projectiles at the closest tracked target while any target is in
 * view. SeeTargetIn adds the target and calls CheckAttack if the enemy is idle. Attack sets
 * isAttacking and isStopMovement, spawns and aims a bullet, then schedules RestAttack after
 * FireRate seconds. RestAttack clears isAttacking and calls CheckAttack again, so firing repeats
 * until targets is empty and movement resumes.
 */
using UnityEngine;

public class EnemyFlyShootProjectile : EnemyFlying, IViewField {

	public GameObject weaponProjectil;
	public float bulletSpeed = 10f;
	public float bulletExistTime;
	public float FireRate = 2.0f;
	public Transform firePoint;
	public AudioClip s_playerDamaged;
	public AudioClip s_baseDamaged;

	//Use this for initialization
	protected override void Start() {
		base.Start();
	}

	protected override void Attack() {

		// The isAttacking guard stops a call made during the FireRate wait from firing an extra
		// bullet or scheduling a second RestAttack.
		if (isAttacking) {
			return;
		}

		isAttacking = true;
		isStopMovement = true;

		if(targets.Count>0)
		{
			var bullet = Instantiate(weaponProjectil, firePoint.position, Quaternion.identity);
			// When (int)direction is negative, multiplying by it mirrors the bullet's scale.
			bullet.transform.localScale *= (int)direction;
			var Proj = bullet.GetComponent<Projectile>();
			Proj.SetExistTime(bulletExistTime);
			Proj.toward = direction;
            GameObject target = GetClosestTarget();
            // The aim runs from the enemy's own position, not from firePoint, to the closest
            // target. Normalizing it makes bulletSpeed the bullet's actual speed.
            Vector3 move_direction = target.transform.position - transform.position;
            move_direction.Normalize();

            bullet.GetComponent<Rigidbody2D>().velocity = move_direction* bulletSpeed;
        }
        // This is scheduled even when no bullet was spawned, so isAttacking stays true for
        // FireRate seconds either way.
        Invoke("RestAttack", FireRate);
	}

	protected void CheckAttack() {
		if (targets.Count != 0) {
			this.CancelInvoke("CheckAttack");
			Attack();
		} else {
			isStopMovement = false;
		}
	}

	void RestAttack()
    {
        isAttacking = false;
        CheckAttack();
	}

    public void SeeTargetIn(int viewFieldNum, GameObject target) {
		TryAddTarget(target);
		if (!isAttacking) {
			CheckAttack();
		}
    }

    public void SeeTargetOut(int viewFieldNum, GameObject target) {
		TryRemoveTarget(target);
    }
};
