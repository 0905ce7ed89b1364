/*
 * A lever that, when pressed, triggers every item in activeItems and tweens its switch body toward
 * a sunk position. After reactiveTime seconds it deactivates the items, tweens the body back and
 * re-arms. With oneTimeUse, only the first press activates, later entries show no prompt, and the
 * body stays sunk after deactivation.
 */
using UnityEngine;

public class TriggeredLeverTurn : TriggeredObject
{
	public ActiveObject[] activeItems;

	public float reactiveTime;

	public float tirggeredTime;

	private bool isStuck;

	public GameObject switchBody;

	public Directions sinkDirection;

	public float sinkDistance = 0.3f;

	protected Vector3 originPosition;

	protected Vector3 sinkPosition;

	public bool oneTimeUse;

	private bool usedSwitch;

	/// <summary>
	/// sinkPosition is the origin moved sinkDistance along sinkDirection: origin (2, 1) with DOWN
	/// and 0.3 gives (2, 0.7). Any other direction leaves it equal to the origin.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		if (switchBody != null)
		{
			originPosition = switchBody.transform.position;
			sinkPosition = originPosition;
			if (sinkDirection == Directions.UP)
			{
				sinkPosition.y += sinkDistance;
			}
			else if (sinkDirection == Directions.DOWN)
			{
				sinkPosition.y -= sinkDistance;
			}
			else if (sinkDirection == Directions.LEFT)
			{
				sinkPosition.x -= sinkDistance;
			}
			else if (sinkDirection == Directions.RIGHT)
			{
				sinkPosition.x += sinkDistance;
			}
		}
	}

	protected virtual void ActivateSwitch()
	{
		LeanTween.cancel(base.gameObject);
		isBeenTriggered = true;
		ActiveObject[] array = activeItems;
		foreach (ActiveObject activeObject in array)
		{
			activeObject.ActiveTrigger();
		}
		if (switchBody != null)
		{
			LeanTween.move(switchBody, sinkPosition, 0.5f);
		}
		// ResetLever runs after reactiveTime seconds and both deactivates the items and re-arms
		// the trigger.
		Invoke("ResetLever", reactiveTime);
	}

	protected void DeactivateSwitch()
	{
		LeanTween.cancel(base.gameObject);
		ActiveObject[] array = activeItems;
		foreach (ActiveObject activeObject in array)
		{
			activeObject.DeactiveTrigger();
		}
		if (!oneTimeUse && switchBody != null)
		{
			LeanTween.move(switchBody, originPosition, 0.5f);
		}
	}

	public override void DoTrigger()
	{
		// Without oneTimeUse every press activates; with it, only the first does.
		if (!oneTimeUse || !usedSwitch)
		{
			base.DoTrigger();
			ActivateSwitch();
			usedSwitch = true;
		}
	}

	private void ResetLever()
	{
		DeactivateSwitch();
		ResetTrigger();
	}

	/// <summary>
	/// A used one-time lever ignores entering heroes, so no hint appears and currentHero is not
	/// set.
	/// </summary>
	public override void HeroTriggerIn(Hero targetHero)
	{
		if (!oneTimeUse || !usedSwitch)
		{
			base.HeroTriggerIn(targetHero);
		}
	}

	/// <summary>
	/// Unlike the base Update, a press is not filtered on isBeenTriggered here; the oneTimeUse
	/// check in DoTrigger is the only gate.
	/// </summary>
	protected override void Update()
	{
		if (currentHero != null && currentHero.IsControlledByPlayer() && GameManager.S.currentGameStatus == GameStatuses.IN_GAME)
		{
			InputManager s = InputManager.S;
			if (s.GetButtonDown(s.triggerAction, currentHero.playerIndex))
			{
				DoTrigger();
			}
		}
	}
}
