/*
 * Runs a ground enemy that stops and lobs a projectile when a target is seen. It then resumes
 * after fireRate seconds and attacks again while any target remains.
 */
using UnityEngine;

public class EnemyThrowGrenade : EnemyGround, IViewField
{
	public float bulletSpeed;

	public float bulletExistTime;

	public GameObject ammoPrefab;

	public float verticalBulletSpeed = 15f;

	public float fireRate = 1f;

	protected override void Attack()
	{
		if (!isAttacking)
		{
			isAttacking = true;
			isStopMovement = true;
			GameObject gameObject = Object.Instantiate(ammoPrefab, base.transform.position, Quaternion.identity);
			// The launch angle is atan(vertical / horizontal) converted to degrees; 15 and 15 give
			// 45 degrees.
			float angle = Mathf.Atan(verticalBulletSpeed / bulletSpeed) * 57.29578f;
			Projectile component = gameObject.GetComponent<Projectile>();
			component.SetBullet(direction, angle, bulletSpeed);
			gameObject.GetComponent<DestructibleWeapon>().WaitAndDestroy(bulletExistTime);
			// backToNormal clears the attack flags and calls CheckAttack, which fires again if
			// targets remain. This makes the attack repeat.
			Invoke("backToNormal", fireRate);
		}
	}

	protected void CheckAttack()
	{
		if (targets.Count != 0)
		{
			CancelInvoke("CheckAttack");
			Attack();
		}
		else
		{
			isStopMovement = false;
		}
	}

	protected void backToNormal()
	{
		isAttacking = false;
		isStopMovement = false;
		CheckAttack();
	}

	public void SeeTargetIn(int viewFieldNum, GameObject target)
	{
		TryAddTarget(target);
		if (!isAttacking)
		{
			Attack();
		}
	}

	public void SeeTargetOut(int viewFieldNum, GameObject target)
	{
		TryRemoveTarget(target);
	}
}
