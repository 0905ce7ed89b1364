/*
 * Runs a ground enemy that stops and fires projectile volleys at targets in its front view field,
 * and teleports behind targets in its rear view field. A front sighting starts AttackCoroutine,
 * which calls Attack, waits until FireProjectile has been called shotsPerAttack times, then waits
 * for the animator to return to the walking state. After attacksBeforeVulnerable attacks it runs
 * VulnerableCoroutine, the only window in which the body is not invincible. TeleportCoroutine
 * shares _state with the attack loop and moves the mech only while it is Walking.
 */
using System.Collections;
using UnityEngine;

public class EnemySpiderMech : EnemyGround
{
	private enum SpiderMechState
	{
		Walking = 0,
		Attacking = 1,
		Teleporting = 2,
		Vulnerable = 3
	}

	public GameObject teleportFxPrefab;

	public GameObject projectilePrefab;

	public Transform projectileAnchor;

	public float projectileSpeed = 10f;

	public float projectileExistTime = 3f;

	public float timeBetweenAttacks = 1f;

	public int attacksBeforeVulnerable = 3;

	public int shotsPerAttack = 3;

	public float vulnerableDuration = 10f;

	public float teleportCooldown = 10f;

	public float teleportOffsetX = 1f;

	[FMODUnity.EventRef]
	public string sfxMissileFire = "event:/enemy/spidermech/missile_fire";

	[FMODUnity.EventRef]
	public string sfxAggro = "event:/enemy/spidermech/aggro";

	[FMODUnity.EventRef]
	public string sfxLand = "event:/enemy/spidermech/land";

	[FMODUnity.EventRef]
	public string sfxRechargeLoop = "event:/enemy/spidermech/recharge_loop";

	/// <summary>
	/// Shared by both coroutines: teleports happen only in Walking, and new attacks start only from
	/// Walking.
	/// </summary>
	private SpiderMechState _state;

	/// <summary>
	/// Attacks since the last vulnerable window; it is reset to 0 after each one.
	/// </summary>
	private int _attackCount;

	/// <summary>
	/// Raised by FireProjectile; AttackCoroutine resets it and waits on it to know a volley is
	/// done.
	/// </summary>
	private int _shotCount;

	private int _walkingStateHash;

	private float _nextTeleportTime;

	private FMOD.Studio.EventInstance _sfxRechargeLoop;

	private Coroutine _attackCoroutine;

	private Coroutine _teleportCoroutine;

	private const string kAnimParam_Vulnerable = "Vulnerable";

	/// <summary>
	/// Whatever animator state is playing at Start is stored as the walking state, so
	/// AttackCoroutine can tell when an attack animation has ended. The body starts invincible.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		destructible.isInvincible = true;
		AnimatorStateInfo currentAnimatorStateInfo = anim.GetCurrentAnimatorStateInfo(0);
		_walkingStateHash = currentAnimatorStateInfo.fullPathHash;
	}

	/// <summary>
	/// Releasing the loop instance and clearing the field makes VulnerableCoroutine fetch a new
	/// instance next time.
	/// </summary>
	protected void OnDisable()
	{
		if (musicManager != null && _sfxRechargeLoop != null)
		{
			musicManager.ReleaseEventInstance(_sfxRechargeLoop);
			_sfxRechargeLoop = null;
		}
	}

	/// <summary>
	/// Only a Walking mech starts an attack, and the null check keeps a second attack loop from
	/// starting.
	/// </summary>
	protected override void SeeFrontTargetIn(GameObject target)
	{
		if (_state != SpiderMechState.Walking)
		{
			return;
		}
		if (_attackCoroutine == null)
		{
			musicManager.PlayShot(sfxAggro, base.transform.position);
			StopMovement();
			_attackCoroutine = StartCoroutine(AttackCoroutine());
		}
	}

	/// <summary>
	/// It can start in any state, but TeleportCoroutine itself waits until the mech is Walking.
	/// </summary>
	protected override void SeeRearTargetIn(GameObject target)
	{
		if (_teleportCoroutine == null)
		{
			_teleportCoroutine = StartCoroutine(TeleportCoroutine());
		}
	}

	private IEnumerator AttackCoroutine()
	{
		_state = SpiderMechState.Attacking;
		while (frontViewField.targets.Count > 0)
		{
			Attack();
			_attackCount++;
			_shotCount = 0;
			// This wait ends only through FireProjectile calls, so a volley that never fires keeps
			// the loop here.
			while (_shotCount < shotsPerAttack)
			{
				yield return null;
			}
			FinishAttack();
			while (anim.GetCurrentAnimatorStateInfo(0).fullPathHash != _walkingStateHash)
			{
				yield return null;
			}
			// With attacksBeforeVulnerable 3, attacks one and two are each followed by a
			// timeBetweenAttacks pause; attack three is followed by the vulnerable window and a
			// count reset, with no pause.
			if (_attackCount < attacksBeforeVulnerable)
			{
				yield return new WaitForSeconds(timeBetweenAttacks);
				continue;
			}
			yield return VulnerableCoroutine();
			_attackCount = 0;
		}
		_attackCoroutine = null;
		ResumeMovement();
		_state = SpiderMechState.Walking;
	}

	private IEnumerator VulnerableCoroutine()
	{
		_state = SpiderMechState.Vulnerable;
		anim.SetBool("Vulnerable", true);
		destructible.isInvincible = false;
		// Body contact deals no damage during the window, and the stored value is put back
		// afterwards. The body layer also switches from Enemy to Ground and back.
		int originalDamage = destructible.attackDamage;
		destructible.SetDamage(0);
		bodyCollider.gameObject.layer = Layers.Ground;
		if (_sfxRechargeLoop == null)
		{
			_sfxRechargeLoop = musicManager.GetEventInstance(sfxRechargeLoop);
		}
		musicManager.SetEventPosition(_sfxRechargeLoop, base.transform.position);
		_sfxRechargeLoop.start();
		yield return new WaitForSeconds(vulnerableDuration);
		if (_sfxRechargeLoop != null)
		{
			_sfxRechargeLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		}
		anim.SetBool("Vulnerable", false);
		destructible.isInvincible = true;
		destructible.SetDamage(originalDamage);
		bodyCollider.gameObject.layer = Layers.Enemy;
	}

	private IEnumerator TeleportCoroutine()
	{
		// This waits out the remaining cooldown, for example 3 s when _nextTeleportTime is 15 and
		// Time.time is 12.
		if (Time.time < _nextTeleportTime)
		{
			float num = _nextTeleportTime - Time.time;
			yield return new WaitForSeconds(num);
		}
		while (rearViewField.targets.Count > 0)
		{
			if (_state != SpiderMechState.Walking)
			{
				yield return null;
				continue;
			}
			int numTargets = rearViewField.targets.Count;
			// Targets are tried in list order; after the first successful teleport the loop waits
			// a full cooldown before trying again.
			for (int i = 0; i < numTargets; i++)
			{
				if (TryTeleportBehindTarget(rearViewField.targets[i].gameObject))
				{
					yield return new WaitForSeconds(teleportCooldown);
					break;
				}
			}
			yield return null;
		}
		_teleportCoroutine = null;
	}

	private bool TryTeleportBehindTarget(GameObject target)
	{
		Vector3 position = base.transform.position;
		Vector3 position2 = target.transform.position;
		Bounds bounds = bodyCollider.bounds;
		// num is +1 when the target is to the right or at the same x, and -1 when it is to the
		// left, so the mech lands on the target's far side.
		float num = Mathf.Sign(position2.x - position.x);
		Vector2 pointA = new Vector2(position2.x, bounds.min.y);
		// Example: target x 5, mech x 0, body width 2, offset 1. The checked area spans x 5 to 8
		// over the body's height, and any ground collider in it cancels the teleport. The new x is
		// 5 + (1 + 1) = 7.
		Vector2 pointB = new Vector2(position2.x + num * (bounds.size.x + teleportOffsetX), bounds.max.y);
		Collider2D[] overlapResults = Singleton<DamageManager>.Instance.overlapResults;
		int num2 = Physics2D.OverlapAreaNonAlloc(pointA, pointB, overlapResults, whatIsGround);
		if (num2 > 0)
		{
			return false;
		}
		// Only x changes; the mech keeps its own y and z.
		Vector3 vector = new Vector3(position2.x + num * (0.5f * bounds.size.x + teleportOffsetX), position.y, position.z);
		base.transform.position = vector;
		musicManager.PlayShot(sfxLand, vector);
		PoolManager s = PoolManager.S;
		s.TryPlayPooledEffect(teleportFxPrefab, position);
		s.TryPlayPooledEffect(teleportFxPrefab, vector);
		_nextTeleportTime = Time.time + teleportCooldown;
		return true;
	}

	public void FireProjectile()
	{
		// The x scale is multiplied by direction to mirror the projectile sprite to the facing
		// side.
		GameObject obj = Object.Instantiate(projectilePrefab, projectileAnchor.position, Quaternion.identity);
		Vector3 localScale = obj.transform.localScale;
		localScale.x *= (int)direction;
		obj.transform.localScale = localScale;
		Projectile component = obj.GetComponent<Projectile>();
		component.SetBullet(direction, 0f, projectileSpeed);
		component.SetExistTime(projectileExistTime);
		musicManager.PlayShot(sfxMissileFire, projectileAnchor.position);
		ProjectileRocket_Enemy projectileRocket_Enemy = component as ProjectileRocket_Enemy;
		if (projectileRocket_Enemy != null && frontViewField.targets.Count > 0)
		{
			// Rockets cycle through the front targets; with 2 targets, shots 0, 1 and 2 aim at
			// targets 0, 1 and 0.
			int index = _shotCount % frontViewField.targets.Count;
			projectileRocket_Enemy.SetTarget(frontViewField.targets[index].transform);
		}
		_shotCount++;
	}
}
