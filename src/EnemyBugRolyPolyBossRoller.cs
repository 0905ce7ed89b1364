/*
 * A rolling minion that attacks as soon as it starts. Its speed is spinSpeed while its front view
 * field has a closest target, otherwise originSpeed, times the given rate.
 */
using UnityEngine;

public class EnemyBugRolyPolyBossRoller : EnemyGround
{
	public float spinSpeed = 3f;

	protected override void Start()
	{
		base.Start();
		Attack();
	}

	public override void SetSpeedByRate (float rate)
	{
		_currentSpeedRate = rate;
		bool preAttack = this.frontViewField != null && this.frontViewField.GetClosestTarget() != null;
		float speed_ = preAttack ? spinSpeed : originSpeed;
		speedH = speed_ * rate;
	}

	public override void ResetSpeed ()
	{
		// Rate 1 recomputes the speed with no slow-down or speed-up.
		SetSpeedByRate (1);
	}

	public void ExitSpinspeed(){
		ResetSpeed ();
	}
}
