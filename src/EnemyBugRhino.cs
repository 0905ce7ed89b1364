/*
 * A hopping enemy that attacks when its front view field sees a target while it is hopping. It
 * waits to be grounded, makes a big jump, and after landing chases for chaseDuration at
 * attackRunningSpeed before going back to hopping. _state gates each phase: sightings start the
 * attack coroutine only from Hopping, and Land halts movement only while Hopping, so the jump and
 * chase keep their motion. A stun stops the coroutine and restores hopping.
 */
using UnityEngine;
using System.Collections;

public class EnemyBugRhino : EnemyHopping
{
	protected const string kAnimParam_Walk = "Walk";

	protected enum EnemyState
	{
		Hopping,
		BigJump,
		Chasing,
	}

	public float bigJumpSpeed = 20f;
	public float bigJumpForceDuration;

	public float attackRunningSpeed = 4f;
	public float chaseDuration = 4f;

	protected EnemyState _state;
	protected Coroutine _attackCoroutine;

	protected override void Start()
	{
		base.Start();
		anim.SetBool(kAnimParam_Walk, false);
	}

	public override void DefensiveKnockBack (Vector2 force, Directions toward)
	{
		base.DefensiveKnockBack (force, toward);
		// Hopping resumes after knock-back only if the enemy is not stunned and is not mid-attack.
		SetHopping(!isStunned && _state == EnemyState.Hopping);
	}

	#region Attack

	protected override void Attack()
	{
		anim.SetBool(kAnimParam_Walk, true);

		speedH = attackRunningSpeed;
		ResumeMovement();

		SetHopping(false);
		_state = EnemyState.Chasing;
	}

	protected override void FinishAttack()
	{
		base.FinishAttack ();

		StopMovement();
		anim.SetBool(kAnimParam_Walk, false);

		SetHopping(true);
		_state = EnemyState.Hopping;
	}

	#endregion

	#region Landings
	public override void Land ()
	{
		Vector3 dustPosition = transform.position;
		dustPosition.y -= 0.65f;
		PoolManager.S.TryPlayPooledEffect(landingDust, dustPosition, -1f);

		if (_state == EnemyState.Hopping)
		{
			StopMovement();
			rigidBody2D.velocity = Vector2.zero;
			// Kinematic only when grounded on a diagonal platform, so the body does not slide down
			// the slope between hops.
			rigidBody2D.isKinematic = (isOnDiagonalPlatform && grounded);
		}
	}
	#endregion

	#region front view field implementation

	protected override void SeeFrontTargetIn(GameObject target)
	{
		if (_state == EnemyState.Hopping && frontViewField.targets.Count > 0)
		{
			_attackCoroutine = StartCoroutine(AttackCoroutine());
		}
	}

	#endregion

	public override void GetStun(float stunTime)
	{
		base.GetStun(stunTime);
		CancelAttack();
	}

	protected void CancelAttack()
	{
		if (_attackCoroutine != null)
		{
			StopCoroutine(_attackCoroutine);
			_attackCoroutine = null;
		}

		StopMovement();
		anim.SetBool(kAnimParam_Walk, false);
		_state = EnemyState.Hopping;
		// Hopping restarts only if the stun has already ended.
		SetHopping(!isStunned);
	}

	protected IEnumerator AttackCoroutine()
	{
		_state = EnemyState.BigJump;
		// It must be grounded before the jump; then it waits to leave the ground and land again,
		// because grounded can still be true on the frames just after Jump.
		while (!grounded)
			yield return null;

		Jump(bigJumpSpeed, 0f, bigJumpForceDuration);
		while (grounded)
			yield return null;
		while (!grounded)
			yield return null;

		Attack();
		yield return new WaitForSeconds(chaseDuration);

		FinishAttack();
	}
}
