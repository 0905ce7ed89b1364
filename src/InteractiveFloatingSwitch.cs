/*
 * Switch whose bodies surround a base; when pressed, each body sinks toward the base along its
 * dominant axis and returns on release.
 */
using UnityEngine;

public class InteractiveFloatingSwitch : InteractiveSwitch
{
	public GameObject[] switchBodies;
	public Transform switchBase;
	public float sinkDistance = 0.2f;
	public float sinkTweenTime = 0.5f;

	private Vector3[] originalPositions;
	private Vector3[] sinkPositions;

	protected override void Start()
	{
		base.Start();
		if (switchBodies != null)
		{
			int numBodies = switchBodies.Length;
			originalPositions = new Vector3[numBodies];
			sinkPositions = new Vector3[numBodies];
			for (int i = 0; i < numBodies; i++)
			{
		    	var origPos = switchBodies[i].transform.position;
		    	var relativeLocation = origPos - switchBase.position;
		    	Vector3 sinkDirection;
				// The dominant axis sets the sink direction toward the base: a body at (1, 0.3)
				// from the base sinks left by sinkDistance. Equal offsets use the vertical axis,
				// and a body with zero vertical offset on that branch sinks up.
				if (Mathf.Abs(relativeLocation.x) > Mathf.Abs(relativeLocation.y))
				{
		    		sinkDirection = relativeLocation.x > 0 ? Vector3.left : Vector3.right;
				}
				else
				{
		    		sinkDirection = relativeLocation.y > 0 ? Vector3.down : Vector3.up;
				}
		    	originalPositions[i] = origPos;
		    	sinkPositions[i] = origPos + sinkDirection * sinkDistance;
			}
		}
    }

	protected override void ActiveTargetObjects()
	{
		foreach (ActiveObject activeObject in activeObjects)
		{
			activeObject.ActiveTrigger();
		}
		if (switchBodies != null)
		{
			for (int i = 0; i < switchBodies.Length; i++)
			{
				// Ignores time scale, so the bodies still animate while timeScale is 0.
				LeanTween.move(switchBodies[i], sinkPositions[i], sinkTweenTime).setIgnoreTimeScale(true);
			}
		}
		if (isOneTimeSwitch)
		{
			// Destroys only this component after the tween; the bodies stay sunk.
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
		if (switchBodies != null)
		{
			for (int i = 0; i < switchBodies.Length; i++)
			{
				// The return tween uses scaled time, unlike the press.
				LeanTween.move(switchBodies[i], originalPositions[i], sinkTweenTime);
			}
		}
	}
}
