/*
 * Charged-shot turret: Fire needs a paid press, and optionally a completed charge, and turns the
 * built charge into one bullet whose speed, lifetime and DestructibleWeapon charge rate grow with
 * it, then disarms and starts the normalFireRate cooldown.
 */
using UnityEngine;

[System.Obsolete("Use TurretControl instead")]
public class ControlTurretCharge : ControlTurret
{
	public float fullchargeBulletSpeed;
	public float fullchargeBulletExistTime;
	public Transform fireAnchor2;
	
	public override void Fire()
	{
		if( !canCharge )
			return;
		if( fullChargeOnly && !chargeComplete )
			return;
		
		anim.SetTrigger("Fire");

		isAttack = true;
		musicManager.PlayShot( sfx_fire, transform.position );

		
		// Linear blend by the charge fraction, which Charge keeps between 0 and 1: with
		// bulletSpeed 10, fullchargeBulletSpeed 20 and half of fullChargeTime charged, speed is 10
		// + 10 × 0.5 = 15, and lifetime blends the same way.
		float exitTime = bulletExistTime + ( ( fullchargeBulletExistTime - bulletExistTime ) * ( curCharge / fullChargeTime ) ) ;
		float speed = bulletSpeed + ( ( fullchargeBulletSpeed - bulletSpeed ) * ( curCharge / fullChargeTime ) ) ;
		
		bullet = Instantiate( ammoPrefab, fireAnchor.position, Quaternion.identity ) as GameObject;
		bullet.transform.localScale = bullet.transform.localScale * (int)weaponDirection;
		Projectile bulletInfo = bullet.GetComponent<Projectile>();
		bulletInfo.SetBullet(weaponDirection, weaponAngle, speed );
		bulletInfo.SetExistTime(exitTime);
		DestructibleWeapon damager = bullet.GetComponent<DestructibleWeapon>();
		// The same fraction goes to the bullet's DestructibleWeapon.
		damager.SetChargeRate( curCharge / fullChargeTime );
		
		bulletInfo = bullet.GetComponent<Projectile>();
		bulletInfo.SetBullet(weaponDirection, weaponAngle, speed);
		bulletInfo.SetExistTime(exitTime);
		damager = bullet.GetComponent<DestructibleWeapon>();
		damager.SetChargeRate( curCharge / fullChargeTime );
		
		AddProjectileFireParticle();

		Invoke("FinishFire", normalFireRate);
		
		ResetCharge();
	}

	protected override void AddProjectileFireParticle()
	{
		if( fireParticleNormal != null)
		{
			GameObject fireParticle = Instantiate(fireParticleNormal,transform.position, Quaternion.identity);
			// One muzzle flash at fireAnchor, removed after 0.3 seconds.
			fireParticle.transform.parent = fireAnchor;
			fireParticle.transform.localPosition = fireParticleOffset;
			fireParticle.transform.localEulerAngles = Vector3.zero;
			fireParticle.transform.localScale = Vector3.one;
			Destroy( fireParticle, 0.3f );
		}

	}
}
