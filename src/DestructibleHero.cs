/*
 * Handles damage to the hero. Enemy-layer collisions and trigger hits both go through
 * GotTriggerin, which lands at most one hit per frame, fills a reused ImpactSet with damage and
 * knockback, and passes it to the Hero. Fire, poison, ice and spider webs share one effect slot:
 * currentDamageEffect with its coroutine, end time and particle, all torn down by
 * ClearCurrentDamageEffect. Slow is tracked apart from that slot as one projectile source, timed
 * with Invoke, plus a list of field sources. A single UpdateSlowRate coroutine keeps the hero
 * slowed while any source remains.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 618

public class DestructibleHero : DestructibleHealth
{
	/// <summary>
	/// Only the x component gets its sign flipped in GetKnockbackForce; the y component is applied
	/// as given.
	/// </summary>
	public Vector2 baseKnockback = new Vector2(10f, 0f);
	/// <summary>
	/// When on, any positive non-lethal hit deals heartDamage, or HeroGUI.kHealthPerHeart when
	/// heartDamage is 0 or less, whatever the source's own damage.
	/// </summary>
	public bool oneDamageMode;
	public int heartDamage;
	protected Hero hero;
	protected BoxCollider2D bodyCollider;
	protected DamageEffect currentDamageEffect;
	protected IEnumerator damageEffectCoroutine;
	/// <summary>
	/// Zero means no timed effect is running. The coroutines reset it to 0 on exit, and the
	/// same-element refresh branches in CheckAttackSet require it to be above 0.
	/// </summary>
	protected float damageEffectEndTime;
	protected GameObject damageEffectParticle;

	/// <summary>
	/// Last projectile that applied slow; FinishSlow clears it once the slow duration passes after
	/// the latest projectile hit.
	/// </summary>
	protected DestructibleDamage _slowWeaponDestructible = null;
	/// <summary>
	/// Slow fields the hero is touching. Entries leave on GotTriggerOut or when they become null or
	/// inactive.
	/// </summary>
	protected List<DestructibleDamage> _slowFieldDestructibles = new List<DestructibleDamage>();
	/// <summary>
	/// Non-null while UpdateSlowRate runs, so a second slow hit only adds a source instead of
	/// starting another coroutine.
	/// </summary>
	protected Coroutine _slowEffectCoroutine = null;

	/// <summary>
	/// One instance is overwritten on every hit, so each branch must set every field it relies on.
	/// </summary>
	protected ImpactSet impactData = new ImpactSet();
	/// <summary>
	/// Time.frameCount of the last hit that landed; -1 means no hit yet.
	/// </summary>
	protected int lastHitFrame = -1;
	protected int _tweenID = -1;

	protected override void Start ()
	{
		base.Start ();
		hero = GetComponent<Hero>();
		bodyCollider = GetComponent<BoxCollider2D>();
	}
	
	protected override void OnCollisionEnter2D (Collision2D coll)
	{		
		if (!enabled) return;

		var g = coll.gameObject;
		var d = Destructible.TryGetDestructible(g);
		if (d == null )
			return;	 
		
		if (g.layer == Layers.Enemy)
		{			
			// Unlike GotTriggerin, this check also rejects instant-death contacts while the hero
			// is invincible.
			if (_isInvincible || IsHitThisFrame())
				return;

			var dmgDestructible = d as DestructibleDamage;
			if (dmgDestructible != null)
			{
				GotTriggerin(dmgDestructible);
			}
		}
	}

	protected void OnCollisionExit2D(Collision2D collision)
	{
		var g = collision.gameObject;
		if (g.layer == Layers.Enemy) 
		{
			var d = Destructible.TryGetDestructible(g);
			if (d != null)
			{
				var dmgDestructible = d as DestructibleDamage;
				if (dmgDestructible != null)
				{
					GotTriggerOut(dmgDestructible);
				}
			}
		}
	}

	private Vector2 GetKnockbackForce(DestructibleDamage collisionDestruct)
	{
		Vector2 knockback = baseKnockback;

		// Calculate the enemy hit hero's knockback force including enemy's knockback if has
		if ((collisionDestruct.damageType & DamageTypes.DAMAGE_KNOCKBACK) != 0)
			knockback += collisionDestruct.knockBackForce;

		// Decide the horizontal direction of knockback
		float forceXMultipler = collisionDestruct.transform.position.x >= this.transform.position.x ? -1f : 1f;
		// Example: enemy at x=3, hero at x=1, base (10,0) gives (-10,0), pushing the hero left.
		// Equal x also pushes left.
		knockback.x *= forceXMultipler;

		return knockback;
	}
	
	public bool IsHitThisFrame()
	{
		return lastHitFrame == Time.frameCount;
	}
	
	public override void TakeDamage (int damage)
	{
		// Hero damage only enters through GotTriggerin; this override just warns.
		Debug.LogWarning(name + " doesn't handle TakeDamage, use GotTriggerin instead");
	}

	public override void GotTriggerin (DestructibleDamage collisionDestruct)
	{
		// Instant death ignores invincibility but still obeys the one-hit-per-frame limit and the
		// respawn check.
		if ((!collisionDestruct.isInstantDeath && _isInvincible) || 
			IsHitThisFrame() ||
			hero.IsRespawning())
			return;

		// A successful down-attack bounce consumes the contact with no damage and no slow.
		if (hero.TryDownAttackBounce(collisionDestruct))
			return;
		
		int actualDamage = collisionDestruct.GetDamage();

		if (collisionDestruct.isInstantDeath)
		{
			lastHitFrame = Time.frameCount;
			dmgTaken = actualDamage;

			impactData.instantDeath = true;
			impactData.damage = dmgTaken;
			impactData.damageEffect = collisionDestruct.damageType;
			impactData.force = GetKnockbackForce(collisionDestruct);

			// Optional component on the damage source that sets where the hero revives.
			var revivePointOverride = collisionDestruct.GetComponent<RevivePointOverride>();
			if (revivePointOverride != null)
			{
				hero.SetRevivePoint(revivePointOverride.revivePoint);
			}

			hero.ApplyDamage(impactData);
		}
		else
		{
			// Process one damage mode
			if (oneDamageMode && actualDamage > 0)
				dmgTaken = heartDamage > 0 ? heartDamage : HeroGUI.kHealthPerHeart;
			else
				dmgTaken = actualDamage;

			// Prepare parameters of apply damage to hero
			if (dmgTaken > 0)
			{
				// Only positive damage stamps the frame and plays the hit effect, so a zero-damage
				// contact does not block another hit in the same frame.
				lastHitFrame = Time.frameCount;
				PlayHitEffect();

				impactData.instantDeath = false;
				impactData.damage = dmgTaken;
				impactData.canbeBlocked = collisionDestruct.canBeBlocked;
				impactData.damageEffect = collisionDestruct.damageType;
				impactData.force = GetKnockbackForce(collisionDestruct);

				// Apply damage
				hero.ApplyDamage(impactData);

				// If enemy has attack set, collect enemy's attack information
				if (collisionDestruct.IsDamageElementSet())
				{
					// Elemental effects can start only from a non-lethal hit that dealt damage.
					CheckAttackSet(collisionDestruct.GetDamageElement(), collisionDestruct.overrideEffectRate);
				}
			}
		}

		// Slow is applied whatever the damage was, including zero and instant death.
		if(collisionDestruct.MatchesDamageElement(DamageElements.SLOW))
		{
			SlowStatusEffect slowEffect = Singleton<DamageManager>.Instance.slowEffectParams;

			// Each new projectile hit restarts the FinishSlow timer. Field sources stay until
			// GotTriggerOut removes them or they go inactive.
			if(collisionDestruct.GetComponent<Projectile>() != null)
			{
				_slowWeaponDestructible = collisionDestruct;
				CancelInvoke("FinishSlow");
				Invoke("FinishSlow", slowEffect.duration);
			}

			else if(!_slowFieldDestructibles.Contains(collisionDestruct))
			{
				_slowFieldDestructibles.Add(collisionDestruct);
			}


			if(_slowEffectCoroutine == null)
			{
				_slowEffectCoroutine = StartCoroutine(UpdateSlowRate());
			}
		}
		
		// Shared health is read after damage was applied, to record who caused a death.
		if(HeroManager.S.sharedHealth.currHP <= 0)
		{
			Singleton<MetricsManager>.Instance.SetDeathCauseAndLocation(name + " hit by " + collisionDestruct.name,  transform.position);
		}
		
	}

	/// <summary>
	/// Fire and ice cancel each other. A repeat of the running element only extends its end time
	/// and keeps the existing coroutine and particle. A different element clears the old effect
	/// first. Each element rolls against its own effectRate unless overrideEffectRate is set.
	/// </summary>
	protected void CheckAttackSet(DamageElements newDamageElement, bool overrideEffectRate)
	{		
		if (MatchesDamageElement(newDamageElement, DamageElements.FIRE))
		{
			var fireEffect = Singleton<DamageManager>.Instance.fireEffectParams;
			// Ice is removed even when the fire roll then fails.
			if (currentDamageEffect != null && MatchesDamageElement(currentDamageEffect.damageElement, DamageElements.ICE))
			{
				ClearCurrentDamageEffect();
			}
			if (overrideEffectRate || Random.value < fireEffect.effectRate)
			{
				if (currentDamageEffect != null)
				{
					// Only reset the time of damage if current damage is also Fire
					if (MatchesDamageElement(currentDamageEffect.damageElement, DamageElements.FIRE) && damageEffectEndTime > 0)
					{
						// Extending works because RoutineAttackEffect rereads damageEffectEndTime
						// on each loop.
						damageEffectEndTime = Time.time + fireEffect.duration;
						return;
					}
					
					ClearCurrentDamageEffect();
				}
				currentDamageEffect = new DamageEffect(newDamageElement);
				damageEffectCoroutine = RoutineAttackEffect(fireEffect.heroDamage, fireEffect.damageFrequency);
				damageEffectEndTime = Time.time + fireEffect.duration;

				// Parented to the hero so the particle follows it. ClearCurrentDamageEffect
				// destroys it.
				damageEffectParticle = Instantiate(fireEffect.targetFxPrefab, transform.position, Quaternion.identity);
				damageEffectParticle.transform.parent = transform;
				StartCoroutine(damageEffectCoroutine);

				MusicManager.S.PlayShot(fireEffect.impactSFX);
			}
		}
		else if (MatchesDamageElement(newDamageElement, DamageElements.POISON))
		{
			var poisonEffect = Singleton<DamageManager>.Instance.poisonEffectParams;
			if (overrideEffectRate || Random.value < poisonEffect.effectRate)
			{
				if (currentDamageEffect != null)
				{
					// Only reset the time of damage if current damage is also poison type
					if (MatchesDamageElement(currentDamageEffect.damageElement, DamageElements.POISON) && damageEffectEndTime > 0)
					{
						damageEffectEndTime = Time.time + poisonEffect.duration;
						return;
					}
					
					ClearCurrentDamageEffect();
				}
				currentDamageEffect = new DamageEffect(newDamageElement);
				// Poison starts only a timer and a particle here; it deals no periodic damage in
				// this class.
				damageEffectCoroutine = WaitThenClearDamageEffect(poisonEffect.duration);
				damageEffectParticle = Instantiate(poisonEffect.targetFxPrefab, transform.position, Quaternion.identity);
				damageEffectParticle.transform.parent = transform;

				StartCoroutine(damageEffectCoroutine);

				MusicManager.S.PlayShot(poisonEffect.impactSFX);
			}
		}
		else if (MatchesDamageElement(newDamageElement, DamageElements.ICE))
		{
			var iceEffect = Singleton<DamageManager>.Instance.iceEffectParams;
			if (currentDamageEffect != null)
			{
				if (MatchesDamageElement(currentDamageEffect.damageElement, DamageElements.FIRE))
				{
					ClearCurrentDamageEffect();
				}
			}
			if (overrideEffectRate || Random.value < iceEffect.effectRate)
			{
				if (currentDamageEffect != null)
				{
					if (MatchesDamageElement(currentDamageEffect.damageElement, DamageElements.ICE) && damageEffectEndTime > 0)
					{
						damageEffectEndTime = Time.time + iceEffect.duration;
						return;
					}
					
					ClearCurrentDamageEffect();
				}
				currentDamageEffect = new DamageEffect(newDamageElement);
				damageEffectCoroutine = WaitThenClearDamageEffect(iceEffect.duration);
				StartCoroutine(damageEffectCoroutine);

				// Freezes the hero; ClearCurrentDamageEffect undoes this with ResumeAction and
				// animator speed 1.
				hero.SetSlidable(true);
				hero.StopMovement(false, false, false);
				hero.SetAnimatorSpeed(0f);

				damageEffectParticle = Instantiate(iceEffect.targetFxPrefab, transform.position, Quaternion.identity);
				damageEffectParticle.transform.parent = transform;
			}
			// Unlike fire and poison, the ice sound plays even when the roll fails.
			MusicManager.S.PlayShot(iceEffect.impactSFX);
		}
	}
	
	protected IEnumerator RoutineAttackEffect(int damage, float frequency)
	{
		// The end time is checked before each wait, so one tick can land after it. Example:
		// frequency 0.5 and duration 2 give ticks at about 0.5, 1.0, 1.5 and 2.0.
		while (Time.time < damageEffectEndTime)
		{
			yield return (new WaitForSeconds(frequency));
			hero.GetEffectDamage(damage);
		}
		damageEffectEndTime = 0f;
		ClearCurrentDamageEffect();
	}

	public override void GotTriggerOut(DestructibleDamage collisionDestruct)
	{
		if(collisionDestruct.MatchesDamageElement(DamageElements.SLOW))
		{
			// Also drops destroyed or inactive fields, which never send an exit.
			_slowFieldDestructibles.RemoveAll(sf => sf == null || sf == collisionDestruct || !sf.gameObject.activeInHierarchy);
		}
	}
	
	protected void FinishSlow()
	{
		_slowWeaponDestructible = null;
	}

	protected IEnumerator UpdateSlowRate()
	{
		SlowStatusEffect slowEffect = Singleton<DamageManager>.Instance.slowEffectParams;

		// Slow is applied for at least slowEffect.duration, then held each frame while any
		// projectile or field source remains.
		hero.SetRunSpeedByRate(slowEffect.moveSpeedMultiplier);
		hero.SetJumpSpeedByRate(slowEffect.jumpSpeedMultiplier);
		// The tint applies only when its alpha is above 0.
		if(slowEffect.tintColor.a > 0f)	ChangeColor(slowEffect.tintColor);

		// Damage flashes are off while slowed and are turned back on when the slow ends.
		flashDamageColor = false;
		GameObject slowFX = null;
		if(slowEffect.targetFxPrefab != null)
		{
			// The pooled effect is parented to rootTransform and returned to the pool at the end.
			slowFX = PoolManager.S.GetObject(slowEffect.targetFxPrefab, rootTransform.position);
			slowFX.transform.SetParent(rootTransform, true);
		}

		MusicManager.S.PlayShot(slowEffect.impactSFX);

		yield return new WaitForSeconds(slowEffect.duration);
		while(_slowWeaponDestructible != null || _slowFieldDestructibles.Count > 0)
		{
			yield return null;
			_slowFieldDestructibles.RemoveAll(sf => sf == null || !sf.gameObject.activeInHierarchy);
		}
		hero.ResetRunSpeed();
		hero.ResetJumpSpeed();
		ResetColor();
		flashDamageColor = true;
		if(slowFX != null)
		{
			PoolManager.S.PutObject(slowEffect.targetFxPrefab, slowFX);
			slowFX = null;
		}
		// Clearing this lets the next slow hit start a new coroutine.
		_slowEffectCoroutine = null;
	}

	public void SetTemporaryInvincibility(bool flashColor = true)
	{
		// Does nothing while already invincible, so the running timer is not restarted.
		if (_isInvincible)
			return;

		if (flashColor)
		{
			FlashColor(Color.red);
			InvincibleColor(HeroManager.S.invincibleColor, changeColorDuration);
		}
		
		if (_invincibleCoroutine != null)
			StopCoroutine(_invincibleCoroutine);
		
		_invincibleCoroutine = StartCoroutine(TemporaryInvincibility(invincibleTime));
	}

	public void InvincibleColor(Color newColor, float delay)
	{
		// Ping-pongs the sprite between its current color and newColor after the delay. The id is
		// kept so ResetInvincibility can cancel it.
		var tween = LeanTween.value (entitySprite.gameObject, UpdateSpriteColor, entitySprite.color, newColor, changeColorDuration);
		tween.setDelay (delay);
		tween.setLoopPingPong ();

		_tweenID = tween.id;
	}
	
	protected override void ResetInvincibility()
	{
		if (_tweenID > -1)
		{
			LeanTween.cancel (_tweenID);
			_tweenID = -1;
		}

		ResetColor ();

		// Turning the collider off for one frame lets contacts that still overlap register a new
		// OnCollisionEnter2D once invincibility ends.
		StartCoroutine(ResetBodyCollider());
	}
	
	protected IEnumerator ResetBodyCollider()
	{
		bodyCollider.enabled = false;
		yield return null;
		bodyCollider.enabled = true;
	}
	
	protected IEnumerator StuckInSpiderWeb(float stuckTime)
	{
		yield return (new WaitForSeconds(stuckTime));
		ExitSpiderWeb();
	}
	
	protected IEnumerator WaitThenClearDamageEffect(float duration)
	{
		// Sets the end time itself so the poison and ice refresh branches can extend it while the
		// loop polls each frame.
		damageEffectEndTime = Time.time + duration;
		while (Time.time < damageEffectEndTime)
		{
			yield return null;
		}
		damageEffectEndTime = 0f;
		ClearCurrentDamageEffect();
	}
	
	public virtual void EnterSpiderWeb(GameObject web, float stuckTime, ISpiderWeb spiderWeb)
	{
		// Replaces any running effect. With stuckTime 0 or less, no timer starts and the hero
		// stays stuck until ExitSpiderWeb is called.
		if (currentDamageEffect != null)
		{
			ClearCurrentDamageEffect();
		}
		if (stuckTime > 0)
		{
			damageEffectCoroutine = StuckInSpiderWeb(stuckTime);
			StartCoroutine(damageEffectCoroutine);
			damageEffectEndTime = Time.time + stuckTime;
		}
		// An effect with no element keeps the slot occupied, and storing the web as the particle
		// makes ExitSpiderWeb destroy it.
		currentDamageEffect = new DamageEffect();
		damageEffectParticle = web;
		hero.EnterSpiderWeb(spiderWeb);
	}
	
	public virtual void ExitSpiderWeb()
	{
		if (currentDamageEffect != null)
		{
			ClearCurrentDamageEffect();
		}
		if (damageEffectParticle != null)
		{
			Destroy(damageEffectParticle);
		}
		hero.ExitSpiderWeb();
	}
	
	public void ClearCurrentDamageEffect()
	{
		// Returns at once when no effect is set, so no particle is destroyed in that case.
		if (currentDamageEffect == null)
			return;
			
		if (damageEffectCoroutine != null)
		{
			StopCoroutine(damageEffectCoroutine);
			damageEffectEndTime = 0f;
		}
		if (damageEffectParticle != null)
		{
			Destroy(damageEffectParticle);
		}
		// Ice undoes the freeze; a stun-type effect only resumes action.
		if (MatchesDamageElement(currentDamageEffect.damageElement, DamageElements.ICE))
		{
			hero.ResumeAction();
			hero.SetAnimatorSpeed(1f);
		}
		else if ((currentDamageEffect.damageType & DamageTypes.DAMAGE_STUN) != 0)
		{
			hero.ResumeAction();
		}
		// Any effect clear also frees the hero from a web.
		if (hero.isStuckbySpiderWeb)
		{
			hero.ExitSpiderWeb();
		}
		currentDamageEffect = null;
	}
	
	public DamageEffect GetCurrentDamageEffect()
	{
		return currentDamageEffect;
	}
}
