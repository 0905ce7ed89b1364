/*
 * An object a hero can carry. DoTrigger acts only when currentHero can lift an object of this
 * weight: it hands objectRoot to the hero via ObjectPicked, then runs the base trigger. Active
 * restores the original parent, re-enables the interact collider and, if canReset is set, re-arms
 * the trigger.
 */
using UnityEngine;

public class TriggeredPickableItem : TriggeredObject
{
	public bool canReset;

	public Transform objectRoot;

	public Collider2D InteractCollider;

	public bool isHeavyObject;

	protected Transform originParent;

	protected override void Start()
	{
		base.Start();
		// Overrides any inspector value for lockHeroType.
		lockHeroType = HeroTypes.BART;
		// Remembered so Active can put the object back under it.
		originParent = base.transform.parent;
	}

	public override void DoTrigger()
	{
		if (!(currentHero == null) && currentHero.CanPickupObject(isHeavyObject))
		{
			ObjectPicked();
			base.DoTrigger();
		}
	}

	protected virtual void ObjectPicked()
	{
		currentHero.PickUpObject(objectRoot.gameObject);
	}

	public virtual void Active()
	{
		base.transform.parent = originParent;
		InteractCollider.enabled = true;
		if (canReset)
		{
			ResetTrigger();
		}
	}
}
