/*
 * A hold lever that drives moving platforms. Start puts every MovingPlatform in activeItems into
 * hold mode stopping at its last point, and warns about items that are not platforms.
 * ActivateSwitch sets each platform's direction and, for a player-controlled hero on an unsplit
 * screen, fetches a pooled offscreen indicator aimed at a platform. DeactivateSwitch returns that
 * indicator to the pool.
 */
using UnityEngine;

public class TriggeredLeverLerp : TriggeredLeverHold
{
	private OffscreenIndicator _offscreenIndicator;
	public MovingPlatformDirection platformDirection = MovingPlatformDirection.Forward;

	protected override void Start()
	{
		base.Start();
		foreach (ActiveObject activeItem in activeItems)
		{
			MovingPlatform movingPlatform = activeItem as MovingPlatform;
			if (movingPlatform != null)
			{
				movingPlatform.machineType = MachineTypes.SWITCH_HOLD;
				movingPlatform.stopAtLastPoint = true;
			}
			else
			{
				Debug.LogWarning(name + ": activeItem " + activeItem + " is not MovingPlatform");
			}
		}
	}

	protected override void ActivateSwitch()
	{
		foreach (ActiveObject activeItem in activeItems)
		{
			MovingPlatform movingPlatform = activeItem as MovingPlatform;
			if (movingPlatform != null)
			{
				movingPlatform.SetDirection(platformDirection);
				// The _offscreenIndicator null check allows one indicator at a time, aimed at the
				// first platform that reaches this line; later platforms in the loop get none.
				if (!CameraManager.S.GetIsScreenSplit() && currentHero != null && currentHero.IsControlledByPlayer() && _offscreenIndicator == null)
				{
					GameObject o = PoolManager.S.GetObject(HeroManager.S.offscreenIndicatorPrefab, Vector3.zero);
					_offscreenIndicator = o.GetComponent<OffscreenIndicator>();
					_offscreenIndicator.SetTarget(movingPlatform.platformTransform);
					_offscreenIndicator.SetBorderColor(Color.clear);
					_offscreenIndicator.priority = OffscreenIndicator.Priority.Low;
				}
			}
		}
		base.ActivateSwitch();
	}

	protected override void DeactivateSwitch()
	{
		base.DeactivateSwitch();
		if (_offscreenIndicator != null)
		{
			PoolManager.S.PutObject(HeroManager.S.offscreenIndicatorPrefab, _offscreenIndicator.gameObject);
			// Cleared so the next activation fetches a fresh indicator.
			_offscreenIndicator = null;
		}
	}
}
