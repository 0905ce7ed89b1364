/*
 * Twin-barrel charged rifle: Fire spends the built charge on two identical bullets, one from
 * fireAnchor and one from fireAnchor2. Each bullet's speed and lifetime are blended between the
 * normal and full-charge values by the charge fraction, and a muzzle flash appears at each barrel.
 */
using UnityEngine;

[System.Obsolete("Use TurretControl instead")]
public class ControlTurretRifle : ControlTurret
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

		
		// A charge fraction of 0 gives bulletSpeed and bulletExistTime, and 1 gives the
		// full-charge values; with bulletExistTime 1, fullchargeBulletExistTime 3 and a 25%
		// charge, lifetime is 1 + 2 × 0.25 = 1.5 seconds.
		float exitTime = bulletExistTime + ( ( fullchargeBulletExistTime - bulletExistTime ) * ( curCharge / fullChargeTime ) ) ;
		float speed = bulletSpeed + ( ( fullchargeBulletSpeed - bulletSpeed ) * ( curCharge / fullChargeTime ) ) ;
		
		bullet = Instantiate( ammoPrefab, fireAnchor.position, Quaternion.identity ) as GameObject;
		bullet.transform.localScale = bullet.transform.localScale * (int)weaponDirection;
		Projectile bulletInfo = bullet.GetComponent<Projectile>();
		bulletInfo.SetBullet(weaponDirection, weaponAngle, speed );
		bulletInfo.SetExistTime(exitTime);
		DestructibleWeapon damager = bullet.GetComponent<DestructibleWeapon>();
		damager.SetChargeRate( curCharge / fullChargeTime );

		
		// The second barrel reuses the same speed, lifetime and charge fraction, so both shots
		// differ only in their origin.
		bullet = Instantiate( ammoPrefab, fireAnchor2.position, Quaternion.identity ) as GameObject;
		bullet.transform.localScale = bullet.transform.localScale * (int)weaponDirection;
		bulletInfo = bullet.GetComponent<Projectile>();
		bulletInfo.SetBullet(weaponDirection, weaponAngle, speed);
		bulletInfo.SetExistTime(exitTime);
		damager = bullet.GetComponent<DestructibleWeapon>();
		damager.SetChargeRate( curCharge / fullChargeTime );
		
		AddProjectileFireParticle();

		Invoke("FinishFire", normalFireRate);
		
		// Disarms the weapon and clears the charge after both bullets are out, so the next shot
		// needs a new paid press.
		ResetCharge();
	}

	protected override void AddProjectileFireParticle()
	{
		if( fireParticleNormal != null)
		{
			GameObject fireParticle = Instantiate(fireParticleNormal,transform.position, Quaternion.identity);
			fireParticle.transform.parent = fireAnchor;
			fireParticle.transform.localPosition = fireParticleOffset;
			fireParticle.transform.localEulerAngles = Vector3.zero;
			fireParticle.transform.localScale = Vector3.one;
			Destroy( fireParticle, 0.3f );

			fireParticle = Instantiate(fireParticleNormal,transform.position, Quaternion.identity);
			// The second flash follows fireAnchor2, so each barrel shows its own flash.
			fireParticle.transform.parent = fireAnchor2;
			fireParticle.transform.localPosition = fireParticleOffset;
			fireParticle.transform.localEulerAngles = Vector3.zero;
			fireParticle.transform.localScale = Vector3.one;
			Destroy( fireParticle, 0.3f );
		}
	}
}
