/*
 * A ground enemy that, on seeing a target ahead while walking, charges for chargeTime and then
 * rolls. The roll has three stages: a fixed burst velocity for 0.25 s, rolling at rollSpeed for
 * rollTime, then a cooldown at walking speed. After the cooldown it charges again at the first
 * front target, or goes back to Walking if there is none. _state both gates detection, which acts
 * only while Walking, and picks the base speed in SetSpeedByRate.
 */
using UnityEngine;
using System.Collections;
using FMODUnity;
using FMOD.Studio;

public class EnemyBugRolyPolyRoller : EnemyGround
{
	protected enum EnemyState
	{
		Walking,
		Charging,
		Rolling,
		Cooldown,
	}

	// If true, the enemy will track the closest hero and change the charge direction
	// if that hero changes the enemy's relative position.
	[Tooltip("While charging, enemy tracks closest hero and flips if hero changes sides")]
    public bool smartCharge = false;

	public float chargeTime = 2f;
	public float rollTime = 2f;

	public float rollSpeed = 3f;
	public float cooldownTime = 1f;

	public Vector2 attackForce = new Vector2( 5f , 5f );

	[EventRef]
	public string sfx_startRolling = "event:/enemy/onisci_marsh/rp_roller_spin";
	[EventRef]
	public string sfx_aggro;
	[EventRef]
	public string sfx_startAttack;

	/// <summary>
	/// Defaults to Walking, the first enum value.
	/// </summary>
	protected EnemyState _state;

	protected EventInstance rollingSound;

	protected void OnDisable()
	{
		if (rollingSound != null && musicManager != null)
		{
			musicManager.ReleaseEventInstance(rollingSound);
			rollingSound = null;
		}
	}

	public override void SetSpeedByRate (float rate)
	{
		_currentSpeedRate = rate;

		// Charging and Cooldown use the walking speed as the base before the rate is applied.
		switch (_state)
		{
			case EnemyState.Walking:
			case EnemyState.Charging:
			case EnemyState.Cooldown:
				speedH = originSpeed;
				break;
			case EnemyState.Rolling:
				speedH = rollSpeed;
				break;
		}
		// For example, rollSpeed 3 at rate 0.5 while Rolling gives speedH 1.5.
		speedH *= currentSpeedRate;
	}

	public override void ResetSpeed ()
	{
		SetSpeedByRate (1);
	}

	#region Detection

	protected override void SeeFrontTargetIn (GameObject target)
	{
		if (_state == EnemyState.Walking)
		{
			StartCoroutine(ChargeCoroutine (target));
		}
	}

	protected override void SeeRearTargetIn (GameObject target)
	{
        if (_state == EnemyState.Walking)
        {
            // Rear sightings are ignored once a charge has begun, so the roll is not interrupted.
            base.SeeRearTargetIn (target);
		}
	}

	#endregion

	#region Super Attack
	protected IEnumerator ChargeCoroutine( GameObject target ){
		_state = EnemyState.Charging;
		StopMovement();
		Attack();
		musicManager.PlayShot(sfx_startAttack, transform.position);

		if (smartCharge)
		{
			// Wait until charge up is complete.
			// The current target (focus) follows the closest target.
			GameObject currTarget = target;
			float timeElapsed = 0f;
			while (timeElapsed < chargeTime)
			{
				timeElapsed += Time.deltaTime;

				// With a single target the given one is kept; with several, it follows the
				// closest.
				if (this.frontViewField.targets.Count > 1)
				{
					var closest = this.frontViewField.GetClosestTarget();
					if (closest != null)
					{
						currTarget = closest;
					}
				}
				// currTarget can turn null if the target is destroyed mid-charge, and then the
				// facing is left as it is.
				if (currTarget != null)
				{
					// The sign of the X offset, −1 or 1, gives the side the target is on; a
					// mismatch with the facing turns the enemy.
					int dir_ = (int) Mathf.Sign(currTarget.transform.position.x - this.transform.position.x);
					if (dir_ != (int) this.direction)
					{
						this.Flip();
					}
				}

				yield return null;
			}
		}
		else
		{
			yield return new WaitForSeconds(chargeTime);
		}

		_state = EnemyState.Rolling;
		speedH = rollSpeed * currentSpeedRate;
		ResumeMovement();

		// Wait until charge is released
		StartCoroutine( AttackForceCoroutine() );
	}
	#endregion

	protected IEnumerator AttackForceCoroutine(){
		// The override lets the burst velocity act for 0.25 s before normal movement takes over.
		isMovementOverride = true;
		if (rollingSound == null)
		{
			// The rolling sound instance is created on the first roll and reused on later ones.
			rollingSound = musicManager.GetEventInstance(sfx_startRolling);
		}
        musicManager.SetEventPosition(rollingSound, transform.position);
		rollingSound.start();


		var hitforce = attackForce;
		hitforce.x *= (int)direction;
		rigidBody2D.velocity = hitforce;
		yield return new WaitForSeconds (0.25f);

		isMovementOverride = false;
		yield return new WaitForSeconds (rollTime);
		FinishAttack();

		if (rollingSound != null)
		{
			rollingSound.stop(STOP_MODE.ALLOWFADEOUT);
		}

		// wait for cooldown
		_state = EnemyState.Cooldown;
		speedH = originSpeed * currentSpeedRate;
		yield return new WaitForSeconds (cooldownTime);

		// Refresh
		if (frontViewField.targets.Count > 0)
		{
			// Charges again straight from Cooldown without passing through Walking.
			StartCoroutine(ChargeCoroutine( frontViewField.targets[0].gameObject ));
		}
		else
		{
			_state = EnemyState.Walking;
		}
	}

	public override void OffensiveKnockBack ()
	{
		base.OffensiveKnockBack ();
		musicManager.PlayShot(sfx_aggro, transform.position);
	}
}
