/*
 * Automatic turret: while armed, each HoldFire call that finds no shot in progress pays
 * staminaAttackCost and fires one bullet, so normalFireRate sets the gap between shots until
 * stamina runs out.
 */
using UnityEngine;

[System.Obsolete("Use TurretControl instead")]
public class ControlTurretMachineGun : ControlTurret
{
		
	public override void HoldFire()
	{
		if( !isAttack && canCharge )
		{
			if(!tired)
			{
				LeanTween.color( guiStaminaFill, staminaColor, 0 );
				LeanTween.color( guiStaminaBar, staminaColor, 0 );
			}
			if( CheckStamina( staminaAttackCost ) )
			{
				SpendStamina( staminaAttackCost );
				Fire();
			}
		}
	}
	
	public override void Fire()
	{
		if( !canCharge )
			return;

		anim.SetTrigger("Fire");

		isAttack = true;
		
		// With normalFireRate 0.1, FinishFire reopens HoldFire after 0.1 seconds, allowing up to
		// ten shots a second.
		Invoke("FinishFire", normalFireRate);
		
		musicManager.PlayShot( sfx_fire, transform.position );
		
		bullet = Instantiate( ammoPrefab, fireAnchor.position, Quaternion.identity ) as GameObject;
		bullet.transform.localScale = bullet.transform.localScale * (int)weaponDirection;
		// Vertical jitter of up to 0.3 units spreads the stream.
		bullet.transform.position += new Vector3( 0, Random.Range( -0.3f, 0.3f ), 0 );
		Projectile bulletInfo = bullet.GetComponent<Projectile>();
		bulletInfo.SetBullet(weaponDirection, weaponAngle, bulletSpeed);
		bulletInfo.SetExistTime(bulletExistTime);


		AddProjectileFireParticle();
	}
	
	
}
