/*
 * Gives a built block a shield child that absorbs a set number of hits. After the count runs out,
 * the block re-arms the shield after a delay. Hits arrive through Attack, for example from
 * BlockForceFieldTrigger.
 */
using UnityEngine;

public class BlockBounceShield : Block,IEquipmentwithAbility{

	public GameObject bounceShieldPrefab;
	protected GameObject currentShield;
	protected float bounceShieldCurrentUse = 0;
	public float bounceShieldResetTime = 5.0f;
	public int bounceShieldUseTime = 2;

	public override void SetBlock()
	{
		base.SetBlock();
		ResetShield();
	}

	public override void Attack()
	{
		// With bounceShieldUseTime 2, the second Attack brings the count to 0 and schedules
		// ResetShield 5 seconds later; any further hit below zero schedules one more.
		bounceShieldCurrentUse -= 1;
		if (bounceShieldCurrentUse <= 0)
		{
			Invoke("ResetShield", bounceShieldResetTime);
		}
	}

	protected void ResetShield()
	{
		// An existing shield is reused, so re-arming only rebinds it and refills the count.
		if (currentShield == null)
			currentShield = Instantiate(bounceShieldPrefab, transform.position, Quaternion.identity) as GameObject;
		currentShield.transform.parent = this.transform;
		currentShield.GetComponent<DestructibleWeaponEquipment>().bindEquipment = this;
		bounceShieldCurrentUse = bounceShieldUseTime;
	}



}
