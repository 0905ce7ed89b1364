/*
 * A carriable Kobo. A pickup notifies the kobo unless alreadyTriggered is set, Active makes the
 * kobo drop, and KoboDie resets the carrying hero's pickup.
 */
using UnityEngine;

public class TriggeredPickableKobo : TriggeredPickableItem
{
	public bool alreadyTriggered;

	public KoboNormal kobo;

	protected override void Start()
	{
		base.Start();
		if (alreadyTriggered)
		{
			DoTrigger();
			KoboTriggered();
		}
	}

	public override void DoTrigger()
	{
		// base.DoTrigger repeats this same check before performing the pickup.
		if (!(currentHero == null) && currentHero.CanPickupObject(isHeavyObject))
		{
			if (!alreadyTriggered)
			{
				kobo.PickedUp();
			}
			base.DoTrigger();
		}
	}

	public override void Active()
	{
		base.Active();
		kobo.DropDown();
	}

	public void KoboDie()
	{
		if (currentHero != null)
		{
			currentHero.PickupReset();
		}
	}
}
