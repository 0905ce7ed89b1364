/*
 * Adds a selectable transform object to the shovel-blade swing. Once charging reaches
 * fullChargeTime, icons cycle every changePeriod. A fully charged Fire passes the object currently
 * shown to the destructible, then the cycling stops.
 */
using UnityEngine;


public class HeroWeaponBartResourceHammer : HeroWeaponShovelBlade
{
	protected int currentObjectNum;
	public GameObject[] transformObjects;
	public float changePeriod = 0.5f;
	public SpriteRenderer[] objectIcons;

	public override void TriggerWeapon()
	{
		// -1 means nothing is selected yet, so the first tick shows index 0.
		currentObjectNum = -1;
		InvokeRepeating("ChangeTransformObject", fullChargeTime, changePeriod);
	}

	protected void ChangeTransformObject(){
		if (currentObjectNum != -1)
		{
			objectIcons[currentObjectNum].enabled=false;
		}
		currentObjectNum++;
		// The index wraps: with three objects it runs 0, 1, 2, 0. objectIcons is indexed the same
		// way.
		if (currentObjectNum == transformObjects.Length)
		{
			currentObjectNum = 0;
		}
		ShowTransformIcon();
	}
	private void ShowTransformIcon()
	{
		objectIcons[currentObjectNum].enabled = true;
	}

	public override void Fire(float curCharge, bool sweetSpot)
	{
		base.Fire(curCharge, sweetSpot);
		if (curCharge>= fullChargeTime)
		{
			DestructibleWeaponBartResource des = destructible as DestructibleWeaponBartResource;
			des.SetTransformObject(transformObjects[currentObjectNum]);
		}
		if (currentObjectNum != -1){
			objectIcons [currentObjectNum].enabled = false;
		}
		CancelInvoke ("ChangeTransformObject");
	}
	public override void FinishFire()
	{
		base.FinishFire();
		if (currentObjectNum != -1){
			objectIcons [currentObjectNum].enabled = false;
		}
		CancelInvoke ("ChangeTransformObject");
	}

}
