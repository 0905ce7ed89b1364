/*
 * A tower-defense base registers with the current EnemyLevel and takes damage when a non-ally
 * enemy touches it. If it survives the hit, it kills that enemy with an explosion that also kills
 * every enemy inside its explode collider. While the explosion effect is still playing, further
 * enemy contacts only kill the enemy and cost no health. Health comes either from the level's
 * shared tower pool or from this base's own Health, as GameManager chooses. Once tower defense
 * starts, a coroutine watches for the nearest enemy in warning range and shows a pooled offscreen
 * indicator, which each new hit or approach keeps alive by resetting its timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using Random = UnityEngine.Random;

public class TowerDefenseBase : MonoBehaviour
{
	public Health health;
	public GameObject explosionEffect;
	public float enemyWarningDistance = 2;

	public Collider2D explodeCollider;

	protected bool isDead;
	/// <summary>
	/// Non-null only while the ShowOffscreenDamageIndicator coroutine holds a pooled indicator, so
	/// that a second one is never started.
	/// </summary>
	private OffscreenIndicator _offscreenDamageIndicator;
	/// <summary>
	/// Seconds the current indicator has been shown; each new hit or warning resets it to zero to
	/// extend the display.
	/// </summary>
	private float _offscreenDamageTimeElapsed;
	/// <summary>
	/// Holds the pooled skip-player-phase trigger while it is enabled, and null otherwise.
	/// </summary>
	private GameObject _skipPlayerPhaseTrigger;

	/// <summary>
	/// Together with _explosionDuration, this sets the window after an explosion in which touching
	/// enemies die without harming the base.
	/// </summary>
	private float _lastExplodeTime;
	private float _explosionDuration = .5f;

	protected void Start()
	{
		var em = EnemyLevelManager.S;

		if (em == null || em.enemyLevel == null)
		{
			Debug.LogWarning(this + " is in a scene with no EnemyLevelManager and/or EnemyLevel; disabling.");
			enabled = false;
		}
		else
		{
			em.enemyLevel.RegisterTower(this);
			// The enemy-warning coroutine starts from this event, so the base watches for enemies
			// only once tower defense has begun.
			em.enemyLevel.TowerDefenseStartedEvent += OnTowerDefenseStarted;
		}
		
		// Disable the explode collider initially then read the explosion
		// duration from the effect prefab.
		explodeCollider.enabled = false;
		explodeCollider.isTrigger = true;
		// This duration also sets how long controllers rumble in DoExplosion.
		_explosionDuration = PoolManager.S.TryGetEffectDuration(explosionEffect, 1f);
	}

	private void OnTowerDefenseStarted()
	{
		StartCoroutine(CheckForEnemiesInRange());
	}

	protected void OnCollisionEnter2D(Collision2D collision)
	{
		// Solid collisions take the same path as trigger contacts.
		OnTriggerEnter2D(collision.collider);
	}

	protected void OnTriggerEnter2D(Collider2D collider)
	{
		// Contacts during a conversation are dropped entirely, including the health pickups
		// handled below.
		if (DialogController.S.IsConversationActive())
		{
			Debug.LogWarning($"{name} conversation is active; ignoring OnTriggerEnter2D {collider}");
			return;
		}
		var em = EnemyLevelManager.S;
	
		if (em == null || em.enemyLevel == null)
		{
			Debug.LogWarning(this + " is in a scene with no EnemyLevelManager and/or EnemyLevel; ignoring OnTriggerEnter2D " + collider);
			return;
		}

		var col = collider.gameObject;
		if (col.layer.Equals(Layers.Enemy))
		{
			if (!em.enemyLevel.isTowerDefenseStarted)
			{
				Debug.LogWarning(this + " is being attacked by " + collider + " before tower defense has started");
				return;
			}

			// Hits that arrive after the game already has a result are ignored, so a finished
			// level cannot lose any more health.
			if (GameManager.S.GetEndGameResult() != EndGameType.None)
			{
				Debug.LogWarning(this.name + " is being attacked by " + collider + " after tower defense has ended");
				return;
			}

			// Hit a player enemy then die
			var enemy = Destructible.TryGetDestructible(col) as DestructibleEnemy;
			if (enemy == null)
			{
				Debug.LogWarning($"{gameObject.name}: DestructibleEnemy is missing on {col.name} ignoring collision");
				return;
			}
			
			// Allies and enemies that are already dead never hurt the base.
			if (enemy.isPlayerAlly)
				return;
			if (enemy.currentEnemy != null && enemy.currentEnemy.isDead)
				return;

			// With a duration of 0.5, an enemy arriving 0.3 s after the last explosion is killed
			// here and the base loses nothing. At 0.6 s it deals damage and sets off a new
			// explosion.
			var explodeTimeElapsed = Time.time - _lastExplodeTime;
			if (explodeTimeElapsed < _explosionDuration)
			{
				// Bombs set from previous explode effect will kill enemies
				// but not harm the player
				enemy.KillEnemy();
				return;
			}

			// The hit that kills the base ends the game instead of exploding; any hit that leaves
			// the base alive kills the enemy through an explosion.
			if (!isDead)
			{
				TakeDamage(1);
				
				if (isDead)
				{
					EnemyLevelManager.S.enemyLevel.TryEndGame(this, enemy);

				    Singleton<MetricsManager>.Instance.SetDeathCauseAndLocation(name + " hit by " + enemy.name, transform.position);
				}
				else
				{
					DoExplosion(enemy);
				}

			}
		}

		// A trap-layer object carrying a KoboReganHealthTrigger heals the shared pool or this
		// base, then its kobo's Die is called.
		if (col.layer.Equals(Layers.Trap))
		{
			var koro = col.GetComponent<KoboReganHealthTrigger>();
			if (koro != null)
			{
				if (GameManager.S.isTowerHealthShared)
				{
					em.enemyLevel.AddTowerHealth(koro.regainHealth);
				}
				else
				{
					health.AddHP(koro.regainHealth);
				}
				koro.kobo.Die();
			}
		}
	}

	/// <summary>
	/// Both branches set isDead from the result, so under shared health this base's death follows
	/// the pool rather than its own Health.
	/// </summary>
	public void TakeDamage(int damage)
	{
		if (GameManager.S.isTowerHealthShared)
		{
			isDead = EnemyLevelManager.S.enemyLevel.SubtractTowerHealth(damage);
		}
		else
		{
			health.AddHP(-damage);
			// At zero HP or below the base counts as dead; for example, currHP 1 minus a damage of
			// 1 gives 0 and sets isDead.
			isDead = health.currHP <= 0;
		}
	}

	/// <summary>
	/// The enemy's position is read before KillEnemy so that the blast centers where the enemy
	/// stood.
	/// </summary>
	public void DoExplosion(DestructibleEnemy triggerEnemy)
	{
		var explodePosition = triggerEnemy.transform.position;
		triggerEnemy.KillEnemy();

		DoExplosion(explodePosition);
	}
	
	public void DoExplosion(Vector3 explodePosition)
	{
		// Marks the start of the grace window checked in OnTriggerEnter2D.
		_lastExplodeTime = Time.time;

		var explosion = PoolManager.S.TryPlayPooledEffect(explosionEffect, explodePosition);

		// Do rumble
		var inputMgr = InputManager.S;
		var playerCount = inputMgr.playerCount;
		var damageMgr = Singleton<DamageManager>.Instance;
		// Each player's controller rumbles for the explosion's duration.
		for (var p = 0; p < playerCount; p++)
		{
			inputMgr.StartControllerRumble(p, damageMgr.tdBaseDamageRumbleStrength, _explosionDuration);
		}

		// Do offscreen or screenwide damage indicator
		TryShowOffscreenDamageIndicator(explosion.transform);
		
		// If the indicator exists and its renderer is on, its glow flashes; otherwise the whole
		// screen gets a vignette in the damage color.
		if (_offscreenDamageIndicator != null && _offscreenDamageIndicator.meshRenderer.enabled)
		{
			_offscreenDamageIndicator.TryShowGlowEffect(damageMgr.tdBaseDamageColor);
		}
		else
		{
			damageMgr.ShowScreenVignette(damageMgr.tdBaseDamageColor);
		}

		// Activate explosion box collider for kill actions
		explodeCollider.transform.position = explodePosition;
		explodeCollider.enabled = true;
		var explodeMask =  1 << Layers.Enemy;
		Singleton<DamageManager>.Instance.GetOverlapAreaResults(
			explodeCollider,
			explodeMask,
			out var results,
			out var hitCount
		);
		// Only the first hitCount entries of results belong to this query.
		for (var h = 0; h < hitCount; h++)
		{
			var enemy = Destructible.TryGetDestructible(results[h].gameObject) as DestructibleEnemy;
			if (enemy != null)
			{
				enemy.KillEnemy();
			}
		}
		explodeCollider.enabled = false;
	}

	protected void TryShowOffscreenDamageIndicator(Transform target)
	{
		// For split screen games, skip offscreen damage indicator; too many things
		// are happening and it doesn't add too much on a small screen
		if(CameraManager.S.GetIsScreenSplit())
			return;

		// Reset timer for a fresh full indicator time instead of flickering
		_offscreenDamageTimeElapsed = 0;
		
		// Only one indicator coroutine runs at a time. A new target just retargets the existing
		// one, and the alert sound plays only when a new indicator appears.
		if (_offscreenDamageIndicator == null)
		{
			StartCoroutine(ShowOffscreenDamageIndicator(target));
			var music = MusicManager.S;
			music.PlayShot(music.sfx_tdBaseAlert);
		}
		else
		{
			// Just update to the new target and re-prioritize it
			_offscreenDamageIndicator.SetTarget(target);
			_offscreenDamageIndicator.priority = OffscreenIndicator.Priority.High;
		}
	}

	protected IEnumerator ShowOffscreenDamageIndicator(Transform target)
	{
		var damageManager = Singleton<DamageManager>.Instance;

		// The indicator comes from the pool and goes back to it once its timer runs out.
		var indicatorGO = PoolManager.S.GetObject(
			damageManager.offscreenIndicatorPrefab,
			Vector3.zero
		);
			
		_offscreenDamageIndicator = indicatorGO.GetComponent<OffscreenIndicator>();
		_offscreenDamageIndicator.SetTarget(target);
		_offscreenDamageIndicator.SetBorderColor(damageManager.tdBaseDamageColor);
		_offscreenDamageIndicator.priority = OffscreenIndicator.Priority.High;

		// Because other calls reset the elapsed time to zero, the loop ends only after
		// offscreenDamageIndicatorDuration passes with no new hit or warning.
		while (_offscreenDamageTimeElapsed < damageManager.offscreenDamageIndicatorDuration)
		{
			yield return null;
			_offscreenDamageTimeElapsed += Time.deltaTime;
		}

		// Return to pool
		PoolManager.S.PutObject(
			damageManager.offscreenIndicatorPrefab,
			_offscreenDamageIndicator.gameObject
		);
		// Clearing the field lets the next TryShowOffscreenDamageIndicator start a fresh
		// coroutine.
		_offscreenDamageIndicator = null;
	}

	protected IEnumerator CheckForEnemiesInRange()
	{
		var enemies = EnemyLevelManager.S.tdEnemies;
		var _transform = transform;
		
		// Half the collider's width serves as its radius: a 3-wide collider with
		// enemyWarningDistance 2 gives a trigger distance of 1.5 + 2 = 3.5.
		var explodeColliderRadius = explodeCollider.bounds.size.x * .5f;
		var triggerDistance = explodeColliderRadius + enemyWarningDistance;

		// Runs once per frame until the base dies, skipping null entries when finding the nearest
		// enemy.
		while (!isDead)
		{
			var thisPos = (Vector2) _transform.position;
			Enemy closestEnemy = null;
			var closestDistance = float.MaxValue;

			foreach (var enemy in enemies)
			{
				if (enemy == null) continue;
				
				var dist = Vector2.Distance(thisPos, enemy.transform.position);
				if (dist < closestDistance)
				{
					closestDistance = dist;
					closestEnemy = enemy;
				}
			}

			// closestEnemy is set whenever any enemy is within range, and each frame in range
			// resets the indicator timer.
			if (closestDistance <= triggerDistance)
			{
				TryShowOffscreenDamageIndicator(closestEnemy.transform);
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Enabling takes a pooled trigger at the base's position and disabling returns it; calling
	/// again with the current state does nothing.
	/// </summary>
	public void SetSkipPlayerPhaseTriggerEnabled(bool enabled, EnemyLevel el)
	{
		var pm = PoolManager.S;
		if (enabled && _skipPlayerPhaseTrigger == null)
		{
			_skipPlayerPhaseTrigger = pm.GetObject(pm.skipPlayerPhaseTrigger, transform.position);
		} 
		else if (!enabled && _skipPlayerPhaseTrigger != null)
		{
			pm.PutObject(pm.skipPlayerPhaseTrigger, _skipPlayerPhaseTrigger);
			_skipPlayerPhaseTrigger = null;
		}
	}
}
