/*
 * Fires a melee hitbox that lives for normalFireRate. A full charge also spawns a
 * chargeAttackField, offset on x by (int)direction, that lasts shieldExistTime.
 */
using UnityEngine;

public class HeroWeaponBartShotgun : HeroWeapon {
	protected GameObject melee;
	public GameObject chargeAttackField;
	public float shieldExistTime = 2f;


	public override void Fire(float curCharge, bool sweetSpot)
	{
		controlHero.ExecuteAction();
		string sfx = curCharge > fullChargeTime ? sfx_chargefire : sfx_fire;
		MusicManager.S.PlayShot(sfx, transform.position);

		melee = InstantiateAmmoPrefab();
		DestructibleWeapon des = melee.GetComponentInChildren<DestructibleWeapon>();
		// Passes the charge fraction, for example 0.5 at half of fullChargeTime.
		des.SetChargeRate(curCharge / fullChargeTime, sweetSpot);
		// FinishFire can remove the hitbox before this timer ends.
		Destroy(melee, normalFireRate);

		//Bart Gun Shield
		if (curCharge >= fullChargeTime)
		{
			GameObject bartGunShield = Instantiate(chargeAttackField);
			bartGunShield.transform.position = transform.position + new Vector3((int)controlHero.direction, 0.0f, 0.0f);
			Destroy(bartGunShield,shieldExistTime);
		}

	}

	public override void FinishFire()
	{
		if (melee != null) {
			Destroy(melee);
		}
	}


}
