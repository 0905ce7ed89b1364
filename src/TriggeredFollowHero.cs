/*
 * Turns an object into a follower of the hero who triggers it. It either parents the object to the
 * hero at followOffset or enables its Movement to chase the hero. The component then disables
 * itself, so it triggers only once.
 */
using UnityEngine;

public class TriggeredFollowHero : TriggeredObject
{
	public Buildable buildable;

	public Movement movement;

	public Transform rootTransform;

	public Vector2 followOffset;

	public bool parentToHero;

	protected override void Start()
	{
		base.Start();
		// Movement stays off until triggered, so the object stands still before then.
		movement.enabled = false;
	}

	public override void DoTrigger()
	{
		if (buildable != null)
		{
			// If the hero refuses the follower, nothing changes and the trigger stays armed.
			if (!currentHero.TryAddFollower(buildable))
			{
				return;
			}
		}
		else
		{
			Debug.LogWarning(currentHero.name + " tried to add follower " + base.name + " but it doesn't have a Buildable component");
		}
		if (parentToHero)
		{
			rootTransform.SetParent(currentHero.transform, true);
			rootTransform.localPosition = followOffset;
			// A parented object rides the hero's transform, so its own speed is zeroed and only
			// its facing is matched to the hero's.
			movement.speed = 0f;
			if (!movement.IsSameDirection((int)currentHero.direction))
			{
				movement.ReverseDirection();
			}
		}
		else
		{
			movement.enabled = true;
			movement.speed = currentHero.runSpeed;
			movement.SetTargetHero(currentHero, followOffset);
		}
		// Cleared before base.DoTrigger so the base treats every listed hero, this one included,
		// as another hero and sends it out of the trigger.
		currentHero = null;
		base.DoTrigger();
		base.enabled = false;
	}
}
