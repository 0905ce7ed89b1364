/*
 * Handles damage to an object driven by a KoboNormal. Enemy-layer collisions knock it back and
 * damage it, with isGetHit guarding against re-entry; other collisions go to the kobo.
 * GotTriggerin applies knockback, slow and damage. All health loss goes through TakeDamage, which
 * also updates building-part sprites and calls CheckDie. Elemental effects share
 * currentDamageEffect, its coroutine, particle and end time, where a non-zero end time marks a
 * running timer. Slow counts field sources and times projectile sources with Invoke, and whichever
 * ends first restores the other's rate.
 */
#pragma warning disable 618

using System.Collections;
using UnityEngine;

public class DestructibleKobo : DestructibleHealth
{
	protected KoboNormal kobo;
	/// <summary>
	/// Set while a collision hit is processed. TakeDamage clears it through ResetVar, and the early
	/// returns clear it too.
	/// </summary>
	bool isGetHit = false;
	private BoxCollider2D bodyCollider;
	public MultiSpritePartSet spritePartSet;
	bool isWithBuildingParts = false;
	public SpriteRenderer[] buildingParts;
	public BuildingPart[] partSets;
	public bool oneDamageMode;
	protected DamageEffect currentDamageEffect;
	protected IEnumerator damageEffectCoroutine;

	protected float damageEffectEndTime;

	protected GameObject damageEffectParticle;

	protected bool isBeenSlow = false;
	protected int slowCount = 0;
	/// <summary>
	/// Rates kept so FinishSlow and GotTriggerOut can switch back to the source still active.
	/// </summary>
	protected float fieldSlowRate = 0f;
	protected float projectileSlowRate = 0f;

	protected override void Start ()
	{
		base.Start ();
		kobo = GetComponent<KoboNormal>();
		bodyCollider = GetComponent<BoxCollider2D>();
		// When no part set is assigned but both arrays have entries, one is built at runtime.
		if (spritePartSet == null && buildingParts.Length > 0 && partSets.Length > 0){
			spritePartSet = gameObject.AddComponent<MultiSpritePartSet>();
			spritePartSet.InitFromBuildingParts(buildingParts, partSets);
		}
		isWithBuildingParts = spritePartSet != null;
	}
	
	protected override void OnCollisionEnter2D (Collision2D collision)
	{		
		if (!enabled) 
			return;
		
		var g = collision.gameObject;
		if (g.layer == Layers.Enemy)
		{			
			if ( !isGetHit )
			{
				isGetHit = true;
				// This fixed knockback happens before the source is checked, so enemies that deal
				// no damage still push it.
				Vector2 forceSize = new Vector2(5f, 5f);
				int direction = collision.transform.position.x >= transform.position.x ? -1 : 1;
				kobo.DefensiveKnockBack(forceSize, direction);
				
				var sharedHealth = Destructible.TryGetDestructible(g) as DestructibleDamage;
				if (sharedHealth == null)
				{
					isGetHit = false;
					return;
				}
				dmgTaken = sharedHealth.GetDamage();
				if (dmgTaken <= 0)
				{
					isGetHit = false;
					return;
				}

				TakeDamage(dmgTaken);
				if (sharedHealth.IsDamageElementSet())
				{
					CheckAttackSet(sharedHealth.GetDamageElement(), sharedHealth.overrideEffectRate);
				}
			}
		}
		else if ( kobo != null )
		{
			// Collisions with non-enemy objects are passed on to the kobo
			kobo.HitObject(collision);
		}
	}
	
	public  override void GotTriggerin(DestructibleDamage collisionDestruct)
	{
		if (NotEnoughTimeSinceLastDamage())
			return;
		
		if (!isDie)
		{			
			if ((collisionDestruct.damageType & DamageTypes.DAMAGE_KNOCKBACK) != 0)
			{
				Vector2 forceSize = collisionDestruct.knockBackForce;
				if (forceSize == Vector2.zero)
					forceSize = new Vector2(5f, 1f);
				if( forceSize.x > 0 )
				{
					// Uses a strict comparison, so at equal x the push goes right, unlike the >=
					// in OnCollisionEnter2D.
					int direction = collisionDestruct.transform.position.x > transform.position.x ? -1 : 1;
					kobo.DefensiveKnockBack(forceSize, direction);
				}
			}

			if(collisionDestruct.MatchesDamageElement(DamageElements.SLOW))
			{
				SlowStatusEffect slowEffect = Singleton<DamageManager>.Instance.slowEffectParams;

				if(collisionDestruct.GetComponent<Projectile>() != null)
				{
					CancelInvoke("FinishSlow");
					Invoke("FinishSlow", slowEffect.duration);

					projectileSlowRate = slowEffect.moveSpeedMultiplier;
				}
				
				else
				{
					// Field sources are counted, not stored; GotTriggerOut decrements the count.
					slowCount += 1;
					
					fieldSlowRate = slowEffect.moveSpeedMultiplier;
				}
				
				// Only the first slow source sets the speed; later ones just update the counters.
				if(!isBeenSlow)
				{
					isBeenSlow = true;
					kobo.SetSpeedByRate(slowEffect.moveSpeedMultiplier);
				}
			}

			// Instant death deals maxHP.
			int damage = collisionDestruct.isInstantDeath ? health.maxHP : collisionDestruct.GetDamage();
			TakeDamage(damage);
		}
	}
	
	protected void CheckAttackSet(DamageElements newDamageElement, bool overrideEffectRate)
	{		
		if (MatchesDamageElement(newDamageElement, DamageElements.FIRE))
		{
			var fireEffect = Singleton<DamageManager>.Instance.fireEffectParams;
			if (currentDamageEffect != null && currentDamageEffect.damageElement == DamageElements.ICE)
			{
				ClearCurrentDamageEffect();
			}

			if (overrideEffectRate || Random.value < fireEffect.effectRate)
			{
				if (currentDamageEffect != null && currentDamageEffect.damageElement != DamageElements.FIRE)
				{
					ClearCurrentDamageEffect();
				}
				currentDamageEffect = new DamageEffect(newDamageElement);
				// Any running timer, whatever its element, is just extended, and the new coroutine
				// and particle are skipped.
				if (damageEffectEndTime != 0f)
				{
					damageEffectEndTime = Time.time + fireEffect.duration;
				}
				else 
				{
					damageEffectCoroutine = RoutineAttackEffect(fireEffect.damage, fireEffect.damageFrequency);
					damageEffectEndTime = Time.time + fireEffect.duration;
					if (fireEffect.targetFxPrefab != null)
					{
						damageEffectParticle = Instantiate(fireEffect.targetFxPrefab, transform.position, Quaternion.identity);
						damageEffectParticle.transform.parent = transform;
					}
					StartCoroutine(damageEffectCoroutine);
				}
			}
		}
		else if (MatchesDamageElement(newDamageElement, DamageElements.POISON))
		{
			var poisonEffect = Singleton<DamageManager>.Instance.poisonEffectParams;
			if (overrideEffectRate || Random.value < poisonEffect.effectRate)
			{
				if (currentDamageEffect != null && currentDamageEffect.damageElement != DamageElements.POISON)
				{
					ClearCurrentDamageEffect();
				}
				currentDamageEffect = new DamageEffect(newDamageElement);	
				if (damageEffectEndTime != 0f)
				{
					damageEffectEndTime = Time.time + poisonEffect.duration;
				}
				else
				{
					// Poison reuses Frozen as a timer; it deals no periodic damage.
					damageEffectCoroutine = Frozen(poisonEffect.duration);
					damageEffectEndTime = Time.time + poisonEffect.duration;
					if (poisonEffect.targetFxPrefab != null)
					{
						damageEffectParticle = Instantiate(poisonEffect.targetFxPrefab, transform.position, Quaternion.identity);
						damageEffectParticle.transform.parent = transform;
					}
					
					StartCoroutine(damageEffectCoroutine);
				}
			}
		}
		else if (MatchesDamageElement(newDamageElement, DamageElements.ICE))
		{
			var iceEffect = Singleton<DamageManager>.Instance.iceEffectParams;
			if (currentDamageEffect != null && currentDamageEffect.damageElement == DamageElements.FIRE)
			{
				ClearCurrentDamageEffect();
			}

			if (overrideEffectRate || Random.value < iceEffect.effectRate)
			{
				if (currentDamageEffect != null)
				{
					ClearCurrentDamageEffect();
				}
				
				// Ice always clears the previous effect and restarts, with no refresh path.
				damageEffectCoroutine = Frozen(iceEffect.duration);
				StartCoroutine(damageEffectCoroutine);
				damageEffectEndTime = Time.time + iceEffect.duration;
				currentDamageEffect = new DamageEffect(newDamageElement);

				kobo.SetSlidable(true);
				kobo.StopMovement(false, false);
				kobo.SetAnimatorSpeed(0f);

				if (iceEffect.targetFxPrefab != null)
				{
					damageEffectParticle = Instantiate(iceEffect.targetFxPrefab, transform.position, Quaternion.identity);
					damageEffectParticle.transform.parent = transform;
				}
			}
		}
	}
	
	protected IEnumerator RoutineAttackEffect(int damage, float frequency)
	{
		// The first tick waits one interval. Example: frequency 1 and duration 3 give ticks at
		// about 1 and 2.
		yield return (new WaitForSeconds(frequency));
		while (Time.time < damageEffectEndTime)
		{
			TakeDamage(damage);
			
			yield return (new WaitForSeconds(frequency));
		}
		damageEffectEndTime = 0f;
		// Only the particle is removed; currentDamageEffect stays set.
		Destroy(damageEffectParticle);
	}
	
	public override void GotTriggerOut(DestructibleDamage collisionDestruct)
	{
		// Only field sources decrement the count; projectile slow ends through FinishSlow.
		if(collisionDestruct.MatchesDamageElement(DamageElements.SLOW) && collisionDestruct.GetComponent<Projectile>() == null)
		{
			slowCount -= 1;
			
			if(slowCount == 0)
			{
				kobo.ResetSpeed();
				isBeenSlow = false;
				
				// A pending projectile timer keeps the object slowed at the projectile rate.
				if(IsInvoking("FinishSlow"))
				{
					isBeenSlow = true;
					kobo.SetSpeedByRate(projectileSlowRate);
				}
			}
		}
	}
	
	public override void TakeDamage ( int damage)
	{		
		// Clears the collision latch on every call, even when no damage follows.
		ResetVar ();
		if (oneDamageMode)
		{
			// This also turns zero or negative damage into 1.
			damage = 1;
		}
		if (damage > 0)
		{
			_lastDamageTime = Time.time;
			health.AddHP(-damage);
			PlayHitEffect(5f);
			CheckDie();
			if( entitySprite != null && flashDamageColor )
				FlashColor(damageColor);

			// Update the sprite of part which belongs to the body
			if (isWithBuildingParts)
				spritePartSet.UpdatePartSprites(health.GetHealthPercent());
		}
	}
	
	protected override void CheckDie ()
	{
		if (health.currHP <= 0 && !isDie ) 
		{
			isDie = true;
			PlayDieEffect(0.5f);
			if (kobo != null)
			{
				kobo.Die();
			}
			else
			{
				// Without a KoboNormal, the object itself is destroyed.
				Destroy (gameObject);
			}
		}
	}
	
	protected void FinishSlow()
	{
		kobo.ResetSpeed();
		isBeenSlow = false;
		
		if(slowCount > 0)
		{
			isBeenSlow = true;
			// A field is still in contact, so its rate is applied again.
			kobo.SetSpeedByRate(fieldSlowRate);
		}
	}
	
	private void ChangeIgnoreCollider()
	{
		gameObject.layer = Layers.PlayerIgnore;
	}
	
	protected IEnumerator ResetBodyCollider()
	{
		bodyCollider.enabled = false;
		yield return null;
		bodyCollider.enabled = true;
	}
	private void ResetVar()
	{
		isGetHit = false;
	}

	protected IEnumerator StuckbySpiderWeb(float stuckTime)
	{
		yield return (new WaitForSeconds(stuckTime));
		ExitSpiderWeb();
	}
	
	protected IEnumerator Frozen(float freezeTime)
	{
		yield return (new WaitForSeconds(freezeTime));
		// A non-zero end time sends ClearCurrentDamageEffect down its stop-and-reset branch, which
		// sets it back to 0.
		damageEffectEndTime = Time.time + freezeTime;
		ClearCurrentDamageEffect();
	}
	
	public virtual void EnterSpiderWeb(GameObject web, float stuckTime)
	{
		// The old effect is cleared only while a timer is running.
		if (damageEffectEndTime != 0f)
		{
			ClearCurrentDamageEffect();
		}
		if (stuckTime > 0)
		{
			damageEffectCoroutine = StuckbySpiderWeb(stuckTime);
			StartCoroutine(damageEffectCoroutine);
			damageEffectEndTime = Time.time + stuckTime;
		}
		currentDamageEffect = new DamageEffect();
		damageEffectParticle = web;
		// With stuckTime 0 or less, it stays stopped until ExitSpiderWeb is called.
		kobo.StopMovement(true, false);
		kobo.StopAttack();
	}
	
	public virtual void ExitSpiderWeb()
	{
		if (damageEffectEndTime != 0f)
		{
			ClearCurrentDamageEffect();
		}
		kobo.ResumeMovement();
		kobo.ResumeAttack();
	}
	
	public void ClearCurrentDamageEffect()
	{
		// The coroutine is stopped only when the end time is non-zero. After a fire tick loop
		// finishes, the end time is already 0.
		if (damageEffectEndTime != 0f)
		{
			StopCoroutine(damageEffectCoroutine);
			damageEffectEndTime = 0f;
		}
		if (damageEffectParticle != null)
		{
			Destroy(damageEffectParticle);
		}

		// Ice undoes the freeze; a stun-type effect only resumes action.
		if (currentDamageEffect != null && (currentDamageEffect.damageElement & DamageElements.ICE) != 0)
		{
			kobo.ResumeAction();
			kobo.SetAnimatorSpeed(1f);
		}
		else if (currentDamageEffect != null && (currentDamageEffect.damageType & DamageTypes.DAMAGE_STUN) != 0)
		{
			kobo.ResumeAction();
		}
		currentDamageEffect = null;
	}
	
	public DamageEffect GetCurrentDamageEffect()
	{
		return currentDamageEffect;
	}
}
