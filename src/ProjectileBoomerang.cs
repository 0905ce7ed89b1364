/*
 * Base for boomerangs that fly out, turn back when they touch a whatIsReturn layer or pass a
 * range, and are destroyed on reaching their owner. Steering runs on InvokeRepeating timers every
 * updateDirectionTimer seconds rather than per frame. Subclasses supply SetBoomerang and
 * CheckTurnBackRange and may override the turn-back steps. The owner from SetWeaponOwner is what
 * the return is measured against, and losing it destroys the boomerang.
 */
using UnityEngine;

public class ProjectileBoomerang : Projectile {

	protected GameObject weaponOwner;

	//Test Flow
	public float boomerangRange = 6f;
	public float updateDirectionTimer = 0.2f;
	public float deltaAngleDegree = 30f;

	//Flow
	protected bool isTurningBack;
	protected float turnBackAngleInit = 60f;
	protected Rigidbody2D boomerangRigid;
	
	//Layer
	public LayerMask whatIsReturn;

	//Flow
	protected Vector2 startPoint;
	protected float turnBackAngle;

	public enum FlyBackType 
	{
		NORMAL = 0,
		UP_RIGHT,
		UP_LEFT,
		DOWN_RIGHT,
		DOWN_LEFT,
	} 

	protected FlyBackType flybackType;

	public enum BoomerType
	{
		TYPE_1 = 0,
		TYPE_2,
	}
	
	protected override void Awake ()
	{
		base.Awake ();
		boomerangRigid = this.gameObject.GetComponent<Rigidbody2D> ();
	}

	public void SetWeaponOwner(GameObject _owner)
	{
		weaponOwner = _owner;
	}

	public virtual void SetBoomerang(FlyBackType flyBackType, Directions fireToward, float speed)
	{
	}

	/// <summary>
	/// Replaces the base hit handling, so no status effects or collision particles apply. The first
	/// qualifying hit turns the boomerang back, and the next one, while returning, ends it.
	/// </summary>
	protected override void OnTriggerEnter2D (Collider2D collider)
	{
		GameObject _target = collider.gameObject;

		//첫 시작 타격 무시
		if(((1 << _target.layer) & whatIsReturn) == 0)
			return;

		//부메랑이 타겟의 역방향일때
		if(!isTurningBack)
		{
			TurnBack ();
		}
		//부메랑이 타겟에게 왔을때
		else
		{
			//부메랑 초기화
			isTurningBack = false;
			CancelInvoke ("UpdateFlyBackDirection");

			// 타겟에게 왔을 때 부메랑 파괴
			DestroyProjectile();
		}
	}

	protected virtual void FlyForward()
	{
		InvokeRepeating ("UpdateFlyForwardDirection", 0f, updateDirectionTimer);
	}

	protected virtual void TurnBack()
	{
		isTurningBack = true;
		// Unsigned angle in degrees (0 to 180) between world right and the current velocity, the
		// starting heading for curved returns.
		turnBackAngle = Vector2.Angle (Vector2.right, (boomerangRigid.velocity));
		InvokeRepeating ("UpdateFlyBackDirection", 0f, updateDirectionTimer);
	}

	protected virtual void UpdateFlyForwardDirection()
	{
		CheckTurnBackRange ();
	}

	protected virtual void UpdateFlyBackDirection()
	{
		if (weaponOwner == null)
		{
			DestroyProjectile();
			return;
		}

		CheckDestroyRange ();
	}

	protected void CheckDestroyRange()
	{
		float _distance = Vector2.Distance (weaponOwner.transform.position, transform.position);
		
		// Within 0.5 units of the owner the return counts as complete.
		if (_distance < 0.5f) 
		{
			//부메랑 초기화
			isTurningBack = false;
			CancelInvoke ("UpdateFlyBackDirection");
			
			// 사거리에서 되돌아오면 부메랑 파괴
			DestroyProjectile();
		}
	}

	protected virtual void CheckTurnBackRange()
	{
	}
}
