/*
 * Curved boomerang: it flies out horizontally and turns back past 70% of boomerangRange. It then
 * sweeps its heading by deltaAngleDegree each tick according to flybackType until a bound is
 * passed, and after that homes straight at the owner in NORMAL mode.
 */
using UnityEngine;

//반구형 타입
public class ProjectileBoomerangType2 : ProjectileBoomerang {

	public override void SetBoomerang(FlyBackType _flyBackType, Directions _fireToward, float _speed)
	{
		flybackType = _flyBackType;
		startPoint = weaponOwner.transform.position;
		float _fireAngle = 0f;
		SetBullet (_fireToward, _fireAngle, _speed);
		FlyForward ();
	}
	
	protected override void FlyForward()
	{
		InvokeRepeating ("UpdateFlyForwardDirection", 0f, updateDirectionTimer);
	}
	
	protected override void TurnBack()
	{
		isTurningBack = true;
		turnBackAngle = Vector2.Angle (Vector2.right, boomerangRigid.velocity);
		InvokeRepeating ("UpdateFlyBackDirection", 0f, updateDirectionTimer);
	}

	protected override void UpdateFlyBackDirection()
	{
		if (weaponOwner == null)
		{
			DestroyProjectile();
			return;
		}

		//현재 방향이랑 뒤쫓아 오는거리랑 비교해서 색적
		Vector2 _dirToWeaponOwner = (weaponOwner.transform.position - transform.position);
		_dirToWeaponOwner.Normalize ();

		// Each branch calls SetBullet with RIGHT and the current angle, so the angle alone sets
		// the heading. Example: UP_RIGHT from 90 with delta 30 fires at 90, 60 and 30; at 0 it
		// switches to NORMAL and homes on the following tick.
		if (flybackType == FlyBackType.UP_RIGHT) 
		{
			if( turnBackAngle > 0) 
			{
				SetBullet(Directions.RIGHT, turnBackAngle, speed);
				turnBackAngle -= deltaAngleDegree;
			}
			else
				flybackType = FlyBackType.NORMAL;
		}
		else if (flybackType == FlyBackType.UP_LEFT) 
		{
			// Turns counterclockwise until the heading reaches 210 degrees.
			if ( turnBackAngle < 210)
			{
				SetBullet(Directions.RIGHT, turnBackAngle, speed);
				turnBackAngle += deltaAngleDegree;
			}
			else
				flybackType = FlyBackType.NORMAL;
		}
		else if (flybackType == FlyBackType.DOWN_RIGHT) 
		{
			if ( turnBackAngle < 360)
			{
				SetBullet(Directions.RIGHT, turnBackAngle, speed);
				turnBackAngle += deltaAngleDegree;
			}
			else
				flybackType = FlyBackType.NORMAL;
		}
		else if (flybackType == FlyBackType.DOWN_LEFT) 
		{
			// Turns clockwise into negative angles, down to -180.
			if ( turnBackAngle > -180)
			{
				SetBullet(Directions.RIGHT, turnBackAngle, speed);
				turnBackAngle -= deltaAngleDegree;
			}
			else
				flybackType = FlyBackType.NORMAL;
		}
		else if (flybackType == FlyBackType.NORMAL) 
		{
			// Re-aimed at the owner on each tick, at constant speed.
			boomerangRigid.velocity = speed * _dirToWeaponOwner;
		}
		CheckDestroyRange ();
	}

	//사거리 70퍼센트 넘어섰으면
	protected override void CheckTurnBackRange()
	{
		float _distance = Vector2.Distance (startPoint, (Vector2)transform.position);
		
		// Example: boomerangRange 6 starts the turn beyond 4.2 units from the launch point.
		if (_distance > boomerangRange * 0.7f) 
		{
			CancelInvoke("UpdateFlyForwardDirection");
			TurnBack ();
		}
	}
}
