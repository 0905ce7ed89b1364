using UnityEngine;

/// <summary>
/// Lever that keeps its active items on only while the hero holds the trigger button: pressing it
/// activates them, releasing it (or the hero leaving) deactivates them and frees the lever.
/// </summary>
public class TriggeredLeverHold : TriggeredObject
{
	public ActiveObject[] activeItems;

	protected virtual void ActivateSwitch()
	{
		foreach (ActiveObject activeObject in activeItems)
		{
			activeObject.ActiveTrigger();
		}
	}

	protected virtual void DeactivateSwitch()
	{
		foreach (ActiveObject activeObject in activeItems)
		{
			activeObject.DeactiveTrigger();
		}
	}

	public override void DoTrigger()
	{
		base.DoTrigger();
		ActivateSwitch();
	}

	private void ReleaseLever()
	{
		DeactivateSwitch();
		ResetTrigger();
	}

	protected override void Update()
	{
		if (isBeenTriggered)
		{
			InputManager s = InputManager.S;
			if (currentHero == null || !s.GetButton(s.triggerAction, currentHero.playerIndex))
			{
				ReleaseLever();
			}
			return;
		}
		base.Update();
	}
}
