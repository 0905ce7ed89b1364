/*
 * Lets a hero take control of an object without defining what the control does. DoTrigger hands
 * control to the hero and raises ControlStartEvent. Update raises ControlUpdateEvent each frame
 * while controlled and ends control on a trigger-exit press. EndControl releases the hero, re-arms
 * the trigger and raises ControlStopEvent, so listeners on these events supply the behaviour.
 */
using System;
using UnityEngine;

public class TriggeredControlItem : TriggeredObject
{
	public bool moveHeroToTrigger = true;

	protected int _triggerStartFrame;

	public event Action ControlStartEvent;
	public event Action ControlStopEvent;
	public event Action ControlUpdateEvent;

	public override void DoTrigger()
	{
		// When the hero must be moved to the trigger, an airborne hero cannot take control; the
		// press is ignored and the trigger stays armed.
		if (moveHeroToTrigger && !currentHero.grounded)
		{
			return;
		}
		currentHero.StartControl(moveHeroToTrigger);
		base.DoTrigger();
		// Update only checks exit presses in later frames, so input read in the frame control
		// began cannot end it at once.
		_triggerStartFrame = Time.frameCount;
		if (this.ControlStartEvent != null)
		{
			this.ControlStartEvent();
		}
	}

	public override void EndControl()
	{
		base.EndControl();
		ResetTrigger();
		if (this.ControlStopEvent != null)
		{
			this.ControlStopEvent();
		}
	}

	protected override void Update()
	{
		if (!isBeenTriggered)
		{
			// Not under control yet: the base listens for the trigger press.
			base.Update();
			return;
		}
		if (!currentHero.IsControlledByPlayer() || GameManager.S.currentGameStatus != GameStatuses.IN_GAME)
		{
			return;
		}
		if (Time.frameCount > _triggerStartFrame)
		{
			InputManager s = InputManager.S;
			int playerIndex = currentHero.playerIndex;
			if (s.GetButtonDown(s.triggerExitAction, currentHero.playerIndex) || s.GetButtonDown(s.triggerExitActionAlt, playerIndex))
			{
				// Ending is delayed one frame, and the return skips this frame's update event.
				GameManager.S.DelayOneFrame(EndControl);
				return;
			}
		}
		if (this.ControlUpdateEvent != null)
		{
			this.ControlUpdateEvent();
		}
	}
}
