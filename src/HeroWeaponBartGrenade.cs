/*
 * Adds a lobbed grenade to the inherited hammer swing. Fire runs the hammer attack first, and
 * above a charge threshold it starts a coroutine that spawns an unpooled grenade after
 * grenadeFireDelay, so the grenade lines up with the swing.
 */
using UnityEngine;
using System.Collections;

public class HeroWeaponBartGrenade : HeroWeaponBartHammer {
	public GameObject grenadePrefab;   
	public float grenadeSpeed;
	public float fullchargeGrenadeSpeed; 
	public float grenadeExistTime;
	public float grenadeFireAngle = 45f;
	public float grenadeFireDelay = 0.25f;
	public float grenadeFireMinCharge = 0.2f;

	public override void Fire(float curCharge, bool sweetSpot)
	{
		base.Fire(curCharge, sweetSpot);
		// The threshold scales with full charge: with fullChargeTime 1 and grenadeFireMinCharge
		// 0.2, at least 0.2 of charge is needed.
		if (curCharge >= fullChargeTime * grenadeFireMinCharge) {
			StartCoroutine(FireGrenade(curCharge));
		}
	}

	// Chain grenade instantiation with the shovel animation
	private IEnumerator FireGrenade(float curCharge) 
	{
		yield return new WaitForSeconds(grenadeFireDelay);
		Vector3 g_pos = fireAmmoPosition;

		if (controlHero.direction == Directions.LEFT) {
			// Mirrors the spawn offset so the grenade appears on the side the hero faces.
			g_pos.x *= -1;
		}     


		GameObject newGrenade = Instantiate(grenadePrefab, transform.position + g_pos, Quaternion.identity);
		// Speed interpolates by charge fraction: with speeds 10 and 20 and half charge, the result
		// is 10 + 10 * 0.5 = 15.
		float speed = grenadeSpeed + (fullchargeGrenadeSpeed - grenadeSpeed) * (curCharge / (fullChargeTime));
		Projectile projectile = newGrenade.GetComponent<Projectile>();
		projectile.SetBullet(controlHero.direction, grenadeFireAngle, speed);
		newGrenade.GetComponent<DestructibleWeapon>().WaitAndDestroy(grenadeExistTime);
	}
}
