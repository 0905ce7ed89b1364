/*
 * Straight boomerang: it flies horizontally at angle 0, turns back once farther than
 * boomerangRange from the launch point, and then returns along the x axis until it nears its owner
 * or hits the return layer.
 */
using UnityEngine;

//기본 1차선
public class ProjectileBoomerangType1 : ProjectileBoomerang {

	private int turnBackDir = 1;

	public override void SetBoomerang(FlyBackType flyBackType, Directions fireToward, float speed)
	{
		this.flybackType = flyBackType;
		startPoint = weaponOwner.transform.position;
		float fireAngle = 0f;
		SetBullet (fireToward, fireAngle, speed);
		FlyForward ();
	}

	protected override void FlyForward()
	{
		InvokeRepeating ("UpdateFlyForwardDirection", 0f, updateDirectionTimer);
	}

	protected override void TurnBack()
	{
		isTurningBack = true;
		// Reverses the horizontal sign: moving left (negative x) returns right, and the reverse.
		turnBackDir = boomerangRigid.velocity.x < 0f ? 1 : -1;
		InvokeRepeating ("UpdateFlyBackDirection", 0f, updateDirectionTimer);
	}

	protected override void UpdateFlyBackDirection()
	{
		if (weaponOwner == null)
		{
			DestroyProjectile();
			return;
		}

		// The original speed is reapplied every tick, horizontally only.
		boomerangRigid.velocity = speed * Vector2.right * turnBackDir;
		CheckDestroyRange ();
	}

	
	protected override void CheckTurnBackRange()
	{
		float _distance = Vector2.Distance (startPoint, transform.position);
		
		if (_distance > boomerangRange)
		{
			CancelInvoke("UpdateFlyForwardDirection");
			TurnBack ();
		}
	}
	
}
