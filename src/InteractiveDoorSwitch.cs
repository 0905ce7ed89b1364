/*
 * Pressable switch that triggers its targets and tweens a visible body sinkDistance along
 * sinkDirection, then back on release.
 */
using UnityEngine;

public class InteractiveDoorSwitch : InteractiveSwitch
{
	public GameObject switchBody;
	public Directions sinkDirection;
	public float sinkDistance = 0.4f;
	public float sinkTweenTime = 0.5f;

	private Vector3 originalPosition;
	private Vector3 sinkPosition;

	protected override void Start()
    {
    	base.Start();
    	originalPosition = switchBody.transform.position;
    	Vector3 sinkVector = DirectionUtil.GetUnitVector(sinkDirection);
    	// Example: with the default 0.4, the sunk body sits 0.4 units from its start along the
    	// unit vector of sinkDirection.
    	sinkPosition = originalPosition + sinkVector * sinkDistance;
    }

	protected override void ActiveTargetObjects()
	{
		foreach (ActiveObject activeObject in activeObjects)
		{
			activeObject.ActiveTrigger();
		}
		if (switchBody != null)
		{
			// Ignores time scale, so the press still animates while a door's camera focus holds
			// timeScale at 0.
			LeanTween.move(switchBody, sinkPosition, sinkTweenTime).setIgnoreTimeScale(true);
		}
		if (isOneTimeSwitch)
		{
			// Destroys only this component after the sink tween, so the body stays sunk.
			Destroy(this, sinkTweenTime);
		}
		else if (reactivateTime > 0)
		{
			Invoke("Reactivate", reactivateTime);
		}
		else
		{
			// Released on the next frame, after DoInteractive has pressed the bound switches too.
			Invoke("Reactivate", 0f);
		}
	}
	
	protected override void Reactivate()
	{
		if (isBeenInteractive == false)
			return;
		
		base.Reactivate();
		if (switchBody != null)
		{
			LeanTween.move(switchBody, originalPosition, sinkTweenTime);
		}
	}
}
