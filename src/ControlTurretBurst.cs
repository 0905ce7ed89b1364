/*
 * Burst turret whose Fire, when not tired, pays for a press, switches the flame control on and
 * blocks charging, then spends another attack cost if it can. Fire also schedules WeaponReset two
 * seconds later, which switches the flame off and re-arms charging.
 */
using UnityEngine;

[System.Obsolete("Use TurretControl + TurretFlameThrower or TurretLaser instead")]
public class ControlTurretBurst : ControlTurret
{

	public ActiveObject flameThrowerControl;
	
	public override void Fire()
	{
		if( fullChargeOnly && !chargeComplete )
			return;
		
		if( !tired )
		{
			TriggerWeapon();
			isAttack = true;
			
			flameThrowerControl.ActiveTrigger();
			canCharge = false;
		}
		
		if( isAttack )
		{
			if(!tired)
			{
				LeanTween.color( guiStaminaFill, staminaColor, 0 );
				LeanTween.color( guiStaminaBar, staminaColor, 0 );
			}
			if( CheckStamina( staminaAttackCost ) )
			{
				SpendStamina( staminaAttackCost );
			}
		}
		Invoke ("WeaponReset", 2.0f);
	}
	
	
	
	public void ShootProjectile()
	{
		bullet = Instantiate( ammoPrefab, fireAnchor.position, Quaternion.identity ) as GameObject;
		bullet.transform.localScale = bullet.transform.localScale * (int)weaponDirection;
		
		// Each projectile gets up to 0.1 units of random vertical offset, which spreads the
		// stream.
		bullet.transform.position += new Vector3( 0, Random.Range( -0.1f, 0.1f ), 0 );
		Projectile bulletInfo = bullet.GetComponent<Projectile>();
		bulletInfo.SetBullet(weaponDirection, weaponAngle, bulletSpeed);
		bulletInfo.SetExistTime(bulletExistTime);
	}
	
	public override void WeaponReset()
	{
		base.WeaponReset();
		canCharge = true;
		flameThrowerControl.DeactiveTrigger();
	}
	
}
