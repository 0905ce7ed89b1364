/*
 * Switch that also drives a wind animation, setting the animator's Active flag on press and
 * clearing it on release.
 */
using UnityEngine;

public class InteractiveWindSwitch : InteractiveSwitch
{
	public Animator windAnim;

	protected override void ActiveTargetObjects()
	{
		base.ActiveTargetObjects();
		windAnim.SetBool("Active", true);
	}
	
	protected override void Reactivate()
	{
		if (isBeenInteractive == false)
			return;
		
		base.Reactivate();
		windAnim.SetBool("Active", false);
	}
}
