/*
 * Two hero abilities are driven by the hero's sub-ability input events. ResourceMagnetAbility runs
 * a per-frame coroutine while the button is held. When the hero is grounded, still, not aiming,
 * not attacking and not on a ledge, the coroutine pulls resources within magnetRadius toward the
 * hero, up to a cap, and collects those that come very close. SetAuraActive is the one switch for
 * the aura's side effects (sound, animation, stamina recharge, mine damage, layer, invincibility,
 * effects), and releasing the button, Deactivate and a blocked frame all go through it.
 * TriggerWeaponAbility fires the current weapon's ability and then spends the hero's full
 * maxStamina. Activate subscribes the handlers and Deactivate removes them.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourceMagnetAbility : BaseHeroAbility
{
	/// <summary>
	/// When true, each collected resource adds gainStaminaAmount stamina, and the recharge-time
	/// override is not applied.
	/// </summary>
	public bool gainStaminaFromResources;
	/// <summary>
	/// Distance in the XY plane within which resources are picked up and kept; also the radius used
	/// to find resource mines.
	/// </summary>
	public float magnetRadius = 10.0f;
	/// <summary>
	/// Speed ramps linearly from base to max over speedRampUpTime seconds after the hold begins,
	/// and Lerp clamps it at max afterwards; with 4, 10 and 5 seconds, the speed at 2.5 s is 7.
	/// </summary>
	public float magnetSpeedBase = 4.0f;
	public float magnetSpeedMax = 10.0f;
	public float speedRampUpTime = 5.0f;
	public float gainStaminaAmount = 1.0f;
	/// <summary>
	/// Applied while the aura is on, but only when gainStaminaFromResources is false.
	/// </summary>
	public float staminaRechargeTimeOverride = 1.0f;
	/// <summary>
	/// Seconds between mine damage ticks; zero or less turns mine damage off.
	/// </summary>
	public float damageResourceMinesRate = 1.0f;
	/// <summary>
	/// Cap on resources held at once; the search for new ones stops when the list reaches it.
	/// </summary>
	public int maxResourcesToChannel = 10;

	public GameObject auraFxPrefab;
	public GameObject itemDamagePrefab;

	/// <summary>
	/// SetAuraActive compares against this and returns early on an unchanged value, so its on and
	/// off effects run once per change.
	/// </summary>
	bool _isAuraActive;
	/// <summary>
	/// Non-null while the magnet coroutine runs, which stops repeated input-down events from
	/// starting a second one.
	/// </summary>
	Coroutine checkRadiusCoroutine;
	GameObject auraFxGO;
	ParticleSystem.EmissionModule auraFxEmission;

	Coroutine damageCoroutine;
	/// <summary>
	/// Filled once when the aura turns on and not refreshed while it stays on.
	/// </summary>
	List<DestructibleInteractiveResourceMine> resourceMinesInRange;

	/// <summary>
	/// Maps each pulled resource to the pooled DestructibleWeapon parented under it, so that object
	/// can be returned when the resource is released.
	/// </summary>
	Dictionary<Resource, DestructibleWeapon> itemDamageMap;
	/// <summary>
	/// hitTimes read from the prefab and written back onto each instance before it returns to the
	/// pool.
	/// </summary>
	int itemDamageHitTimes;
	List<Resource> _channeledResources;
	bool isItemDamageEnabled = true;	// whether to do damage to nearby weapons on magnet

	public override bool IsActivated { get { return _isAuraActive; } }

	public override void Activate(Hero hero)
	{
		// Other hero types get only an error log; base.Activate and the subscriptions are skipped.
		if (hero.GetHeroType() != HeroTypes.KAIIM)
		{
			Debug.LogError("Only Kaiim can use ResourceMagnetAbility");
			return;
		}

		base.Activate(hero);

		var resourceManager = Singleton<ResourceManager>.Instance;
		// Item damage defaults to on when no ResourceManager exists.
		isItemDamageEnabled = resourceManager != null ? resourceManager.isResourceMagnetItemDamageEnabled : true;

		hero.subAbilityInputDownEvent += OnSubAbilityInputDown;
		hero.subAbilityInputUpEvent += OnSubAbilityInputUp;
	}

	public override void Deactivate()
	{
		_hero.subAbilityInputDownEvent -= OnSubAbilityInputDown;
		_hero.subAbilityInputUpEvent -= OnSubAbilityInputUp;

		// Stopped first, since the coroutine calls SetAuraActive each frame and would switch the
		// aura back on.
		if (checkRadiusCoroutine != null)
		{
			_hero.StopCoroutine(checkRadiusCoroutine);
			checkRadiusCoroutine = null;
		}
		SetAuraActive(false);

		// The effect object is created lazily in SetAuraActive and destroyed only here.
		if (auraFxGO != null) { Destroy(auraFxGO); }

		if(_channeledResources != null) { _channeledResources.Clear(); }

		base.Deactivate();
	}

	bool CanUseAbility()
	{
		// Horizontal speed above 0.01 counts as moving and blocks the ability.
		if (!_hero.grounded || _hero.isAim || _hero.isAttack || Mathf.Abs(_hero.rigidBody2D.velocity.x) > 0.01f || _hero.IsGrabbingLedge())
		{
			return false;
		}
		return true;
	}

	void OnSubAbilityInputDown()
	{
		if (checkRadiusCoroutine == null)
		{
			checkRadiusCoroutine = _hero.StartCoroutine(CheckRadius());
		}
	}

	void OnSubAbilityInputUp()
	{
		if (checkRadiusCoroutine != null)
		{
			// Stopping from outside skips the coroutine's own nulling at its end, so the handle is
			// cleared here.
			_hero.StopCoroutine(checkRadiusCoroutine);
			checkRadiusCoroutine = null;
			SetAuraActive(false);
		}
	}

	System.Collections.IEnumerator CheckRadius()
	{
		// Resources closer than half the collider's width are collected rather than pulled; a
		// collider 1.2 wide collects within 0.6.
		float autoCollectRadius = 0.5f * _hero.bodyCollider.bounds.size.x;

		if(_channeledResources == null) { _channeledResources = new List<Resource>(); }
		_channeledResources.Clear();

		// Timing starts at each press, so every hold begins at base speed; the ramp keeps counting
		// on blocked frames.
		float startTime = Time.time;

		while (_hero != null)
		{
			var canUseAbility = CanUseAbility();
			// A blocked frame turns the aura off, which also releases every channelled resource
			// through RemoveAllItemDamage.
			SetAuraActive(canUseAbility);

			if(!canUseAbility)
			{
				yield return null;
				continue;
			}

			if (Singleton<ResourceManager>.Instance == null)
			{
				yield return null;
				continue;
			}

			// The cast to Vector2 drops z, so distances are measured in the XY plane.
			Vector3 heroPos = (Vector2)_hero.transform.position;
			
			float t = (Time.time - startTime) / speedRampUpTime;
			float speed = Mathf.Lerp(magnetSpeedBase, magnetSpeedMax, t);

			// Update channeled resources.
			int numChanneledResources = _channeledResources.Count;
			for (int channelIndex = 0; channelIndex < numChanneledResources; channelIndex++)
			{
				var resource = _channeledResources[channelIndex];
			
				bool unGrabResource = false;

				if (resource == null || !resource.isActiveAndEnabled)
				{
					unGrabResource = true;
				}
				else 
				{
					var pos = resource.transform.position;
					var relative = heroPos - pos;
					float distance = ((Vector2)relative).magnitude;

					// There are three bands: closer than autoCollectRadius collects, closer than
					// magnetRadius pulls, and anything farther is released.
					if (distance < autoCollectRadius)
					{
						resource.CollectResource(_hero);

						if (gainStaminaFromResources)
						{
							_hero.stamina.IncreaseStamina(gainStaminaAmount);
						}
						
						unGrabResource = true;
					}
					else if (distance < magnetRadius)
					{
						// relative points from the resource to the hero, so the force pulls inward
						// with magnitude equal to the current speed.
						resource.AddMagneticForce(relative.normalized * speed);
						TryAddItemDamage(resource);
					}
					else 
					{
						unGrabResource = true;						
					}
				}

				if(unGrabResource)
				{
					if(resource != null) { resource.ResetMagneticForce(); }
					TryRemoveItemDamage(resource);

					// Removing in place shifts later items down, so the index and count step back
					// to revisit this slot.
					_channeledResources.RemoveAt(channelIndex);
					channelIndex--;
					numChanneledResources--;
				}
			}

			// Find new resources to channel.
			if (_channeledResources.Count < maxResourcesToChannel)
			{
				var activeResources = Singleton<ResourceManager>.Instance.GetActiveResources();
			
				float maxRadius = magnetRadius;
				
				foreach (var resource in activeResources)
				{
					if(!resource.CanBeChanneled()) { continue; }

					if (_channeledResources.Contains(resource)) { continue; }
					
					var relative = heroPos - resource.transform.position;
					float distance = ((Vector2)relative).magnitude;
					
					if (distance < maxRadius)
					{
						_channeledResources.Add(resource);
						// The scan stops as soon as the cap is reached.
						if (_channeledResources.Count == maxResourcesToChannel) { break; }
					}
				}
			}

			yield return null;
		}

		// Reached only if _hero becomes null; clearing the handle lets the next input-down start
		// again.
		checkRadiusCoroutine = null;
	}

	void TryAddItemDamage(Resource resource)
	{
		if(!isItemDamageEnabled) { return; }

		// Created lazily on the first pull, with the hit count read once from the prefab's
		// component.
		if(itemDamageMap == null) 
		{
			itemDamageMap = new Dictionary<Resource, DestructibleWeapon>();
			itemDamageHitTimes = itemDamagePrefab.GetComponent<DestructibleWeapon>().hitTimes;
		}

		// Called every frame a resource is pulled, so resources that already have a damage object
		// return here.
		if(itemDamageMap.ContainsKey(resource)) { return; }

		var damageGO = PoolManager.S.GetObject(itemDamagePrefab, Vector3.zero);

		// Passing false keeps the local zero position, so the damage object sits at the resource's
		// origin.
		damageGO.transform.SetParent(resource.transform, false);

		var dw = damageGO.GetComponent<DestructibleWeapon>();
		itemDamageMap.Add(resource, dw);

		Rigidbody2D rb = resource.GetComponent<Rigidbody2D>();
		// The velocity is zeroed once, at attach time, leaving the magnetic force to drive the
		// resource.
		if (rb != null) { rb.velocity = Vector2.zero; }		
	}

	void TryRemoveItemDamage(Resource resource)
	{
		if(itemDamageMap == null || !itemDamageMap.ContainsKey(resource)) { return; }

		var dw = itemDamageMap[resource];
		if(dw != null)
		{
			dw.hitTimes = itemDamageHitTimes;
			PoolManager.S.PutObject(itemDamagePrefab, dw.gameObject);
		}

		// The entry is dropped even when its damage object is already gone.
		itemDamageMap.Remove(resource);
	}

	void RemoveAllItemDamage()
	{
		// Used when the aura turns off: it resets forces and returns damage objects for all
		// non-null channelled resources, then empties both collections.
		if(_channeledResources != null)
		{
			for(int i=0, size=_channeledResources.Count; i<size; i++)
			{
				var resource = _channeledResources[i];
				if(resource != null)
				{
					resource.ResetMagneticForce();
					TryRemoveItemDamage(resource);
				}	
			}
			_channeledResources.Clear();
		}

		if(itemDamageMap != null)
		{
			// Also clears entries left for resources that are null and so were skipped above.
			itemDamageMap.Clear();
		}
	}

	void SetAuraActive(bool isAuraActive)
	{
		if (_isAuraActive == isAuraActive) { return; }

		_isAuraActive = isAuraActive;

		if (isAuraActive)
		{
			_hero.heroAudio.PlaySfxEvent(_hero.heroAudio.sfx_attackCharge, _hero.transform.position);
			_hero.anim.SetTrigger("Action");
			_hero.anim.SetBool("Block", true);

			if(!gainStaminaFromResources)
			{
				_hero.stamina.SetStaminaRechargeTime(staminaRechargeTimeOverride);		
			}

			if(damageResourceMinesRate > 0.0f)
			{
				if(resourceMinesInRange == null) { resourceMinesInRange = new List<DestructibleInteractiveResourceMine>(); }
				// Mines are found once, at the moment of turning on; mines that enter range later
				// are not damaged until the aura turns on again.
				HeroManager.S.FindResourceMinesInRadius(_hero.transform.position, magnetRadius, ref resourceMinesInRange);

				if(resourceMinesInRange.Count > 0)
				{
					damageCoroutine = _hero.StartCoroutine(DamageResourceMines());
				}
			}
		}
		else
		{
			_hero.heroAudio.StopSfxEvent();
			_hero.anim.SetBool("Block", false);

			_hero.stamina.ResetStaminaRechargeTime();	

			RemoveAllItemDamage();	

			if(damageCoroutine != null)
			{
				_hero.StopCoroutine(damageCoroutine);
				damageCoroutine = null;
			}
		}

		// The effect is instantiated on the first state change and parented at the hero's origin.
		if (auraFxGO == null)
		{
			auraFxGO = GameObject.Instantiate(auraFxPrefab) as GameObject;
			auraFxGO.transform.SetParent(_hero.transform, false);
			auraFxGO.transform.localPosition = Vector3.zero;
			auraFxEmission = auraFxGO.GetComponentInChildren<ParticleSystem>().emission;
		}

		auraFxEmission.enabled = isAuraActive;

		// Layer and invincibility are only changed while the hero is not following another hero.
		if (!_hero.IsFollowingOthers())
		{
			if (isAuraActive)
			{
				_hero.gameObject.layer = Layers.PlayerIgnore;
				_hero.destructibleHero.SetIsInvincible(true);
			}
			else
			{
				_hero.gameObject.layer = Layers.Player;
				_hero.destructibleHero.SetIsInvincible(false);
			}
		}

		if (_hero.dashImage != null)
		{
			if (isAuraActive)
			{
				_hero.dashImage.StartGenerateSpriteRender();
			}
			else
			{
				_hero.dashImage.StopGenerateSpriteRender();
			}
		}
	}

	System.Collections.IEnumerator DamageResourceMines()
	{
		while(_hero != null)
		{
			// The first tick waits a full interval after the aura turns on.
			yield return new WaitForSeconds(damageResourceMinesRate);

			foreach(var resourceMine in resourceMinesInRange)
			{
				// Each tick deals 1 damage, only to mines whose boulder trigger is enabled.
				if(resourceMine.resourceBase.boulderTrigger.enabled)
				{
					resourceMine.TakeDamage(1);
				}	
			}
		}
	}
}

/// <summary>
/// Fires the current weapon's ability on input, then spends maxStamina.
/// </summary>
public class TriggerWeaponAbility : BaseHeroAbility
{
	public override void Activate(Hero hero)
	{
		base.Activate(hero);

		hero.subAbilityInputDownEvent += OnSubAbilityInput;
	}

	public override void Deactivate()
	{
		_hero.subAbilityInputDownEvent -= OnSubAbilityInput;

		base.Deactivate();
	}

	void OnSubAbilityInput()
	{
		// Weapons without IEquipmentwithAbility only log a warning, and no stamina is spent.
		var iEquipmentwithAbility = _hero.currentWeapon as IEquipmentwithAbility;
		if (iEquipmentwithAbility == null)
		{
			Debug.LogWarning("Zula's TriggerWeaponAbility only works with weapons that implement IEquipmentwithAbility");
			return;
		}

		// fire the weapon
		iEquipmentwithAbility.Attack();

		// and use up her stamina
		var stamina = _hero.stamina;
		// Passes the full maximum to SpendStamina rather than the current amount.
		stamina.SpendStamina(stamina.maxStamina);
	}
}
