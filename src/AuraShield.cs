/*
 * Shield aura: SetAura fills the pool; AbsorbDamage subtracts each hit and destroys the aura once
 * the pool reaches zero.
 */
using UnityEngine;

public class AuraShield : Aura {

	public float shieldAmount = 20f;
	private float currentShieldAmount;


	public override void SetAura (DestructibleBuilding targetBuilding) {
		base.SetAura(targetBuilding);
		currentShieldAmount = shieldAmount;
	}

	public override void AbsorbDamage(int damage) {
		currentShieldAmount -= damage;
		if (currentShieldAmount <= 0) {
			DestroyAura();
		}
	}
}
