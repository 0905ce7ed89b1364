/*
 * Aura that, once set, heals its bound building by regenHealth every regenRate seconds, starting
 * immediately, while IsGetDamage is true.
 */
using UnityEngine;

public class AuraRegenHealth : Aura {

	public int regenHealth = 1;
	public float regenRate = 1f;

	public override void SetAura (DestructibleBuilding targetBuilding) {
		base.SetAura(targetBuilding);
		InvokeRepeating("RegenBuildingHealth", 0f, regenRate);
	}

	protected void RegenBuildingHealth() {
		if (bindBuilding.IsGetDamage ()) {
			bindBuilding.IncreaseHealth(regenHealth);
		}
	}
}
