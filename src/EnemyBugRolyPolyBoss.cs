/*
 * A ground boss that spawns minions while a target is in its front view field. TryAttack runs on
 * sighting, on landing and when the cooldown ends. It calls Attack only when the boss is grounded,
 * not attacking and not cooling down. Attack halts the boss and triggers the Spawn animation
 * unless maxMinions live minions already exist. MinionSpawn adds one minion per call, and
 * FinishAttack resumes walking and starts the spawnCooldown timer. The looping walk sound starts
 * on enable and on resume, stops on stop and is released on disable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using FMOD.Studio;

public class EnemyBugRolyPolyBoss : EnemyGround
{
	// Series mechanic of spawning minions

	// The gameObject in charge of this enemy's minions.
	public GameObject minionPrefab;
	public Transform spawnAnchor;
	private List<GameObject> _minions = new List<GameObject>();

	public float spawnCooldown = 8f;
	public int maxMinions = 10;

	protected Coroutine _cooldownCoroutine;

	public string sfx_aggro = "event:/enemy/onisci_marsh/rp_boss_aggro";
	public string sfx_spawn = "event:/enemy/onisci_marsh/rp_boss_spit";
	public string sfx_walk = "event:/enemy/onisci_marsh/rp_boss_walk_lp";

	protected EventInstance walkSound;

	protected void OnEnable()
	{
		musicManager = MusicManager.S;
		walkSound = musicManager.GetEventInstance(sfx_walk);
		if (!isStopMovement)
		{
			musicManager.SetEventPosition(walkSound, transform.position);
			walkSound.start();
		}
	}

	#region Attack methods
	protected override void Attack()
	{
		StopMovement(true);

		// Destroyed minions compare equal to null and are dropped before counting, so dead ones
		// free their slots.
		_minions.RemoveAll(m => m == null);
		if (_minions.Count >= maxMinions)
		{
			// Do not attack
			return;
		}

		isAttacking = true;
		musicManager.PlayShot(sfx_aggro, transform.position);
		anim.SetTrigger("Spawn");
	}

    protected override void FinishAttack()
    {
		isAttacking = false;
		ResumeMovement();
		// The coroutine handle also serves as the cooldown flag: TryAttack refuses while it is
		// set, and Cooldown clears it before retrying.
		_cooldownCoroutine = StartCoroutine(Cooldown());
	}
	#endregion

	public void MinionSpawn()
	{
        if (!this._isDead){
		    musicManager.PlayShot(sfx_spawn, transform.position);
		    GameObject instance = GameObject.Instantiate(minionPrefab, spawnAnchor.position, Quaternion.identity) as GameObject;
            EnemyGround instanceEnemy = instance.GetComponent<EnemyGround>();
            // The new minion faces the boss's direction and copies its spawned-for-TD flag.
            instanceEnemy.direction = direction;
            instanceEnemy.SetIsSpawnedForTD(isSpawnedForTD);
		    _minions.Add(instance);
        }
	}

	public override void StopMovement()
	{
		base.StopMovement();
		if (walkSound != null)
			walkSound.stop(STOP_MODE.ALLOWFADEOUT);
	}

	public override void ResumeMovement()
	{
		base.ResumeMovement();
		if (walkSound != null)
		{
			musicManager.SetEventPosition(walkSound, transform.position);
			walkSound.start();
		}
	}

	protected void OnDisable()
	{
		MusicManager inst = MusicManager.S;
		if (inst != null && walkSound != null)
		{
			walkSound.stop(STOP_MODE.ALLOWFADEOUT);
			// Set to null after release, so that StopMovement and ResumeMovement skip it.
			inst.ReleaseEventInstance(walkSound);
			walkSound = null;
		}
	}

	#region detection

	protected override void SeeFrontTargetIn (GameObject target)
	{
		TryAttack();
	}

	public override void Land()
	{
		TryAttack();
	}

	#endregion

	protected IEnumerator Cooldown()
	{
		yield return new WaitForSeconds(spawnCooldown);
		_cooldownCoroutine = null;
		TryAttack();
	}

	protected void TryAttack()
	{
		if (!isAttacking && grounded && frontViewField.targets.Count > 0 && _cooldownCoroutine == null)
		{
			Attack();
		}
	}
}
