/*
 * Single-shot turret with no charging, since HoldFire does nothing. Each paid TriggerWeapon press
 * allows one bullet through Fire, after which ResetCharge disarms it and FinishFire ends the
 * cooldown after normalFireRate.
 */
using UnityEngine;

[System.Obsolete("Use TurretControl instead")]
public class ControlTurretAuto : ControlTurret
{
	public override void HoldFire()
	{
	}

	
	public override void Fire()
	{
		if( !canCharge )
			return;
		if( fullChargeOnly && !chargeComplete )
			return;

		anim.SetTrigger("Fire");

		isAttack = true;
		musicManager.PlayShot( sfx_fire, transform.position );
		
		bullet = Instantiate( ammoPrefab, fireAnchor.position, Quaternion.identity ) as GameObject;
		// The bullet's scale is multiplied by the facing's integer value so it matches the
		// turret's side.
		bullet.transform.localScale = bullet.transform.localScale * (int)weaponDirection;
		Projectile bulletInfo = bullet.GetComponent<Projectile>();
		bulletInfo.SetBullet(weaponDirection, weaponAngle, bulletSpeed);
		bulletInfo.SetExistTime(bulletExistTime);
		DestructibleWeapon damager = bullet.GetComponent<DestructibleWeapon>();
		damager.SetChargeRate( curCharge / fullChargeTime );
		
		AddProjectileFireParticle();
		
		Invoke("FinishFire", normalFireRate);
		ResetCharge();
	}
	
	
}
