/*
 * Handles how an enemy takes hits and dies. Hits arrive through GotTriggerin or body collisions;
 * CalculateDamage weighs armor, armor penetration, a crit roll and random spread; TakeDamage then
 * shows text and effects, lowers health and calls CheckDie. Elemental statuses (fire, poison, ice,
 * stun, spider web) live in a dictionary keyed by element, and each entry's coroutine, particle
 * and end callback are torn down together by ClearDamageEffectInfo. Slow comes from timed
 * projectiles or from fields the enemy stands in, and UpdateSlowRate merges both sources. Start
 * must run first, because it finds the root, sprite, Enemy script and collision relays that later
 * calls use.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DestructibleEnemy:DestructibleDamage
{
	/// <summary>
	/// Relays whose collisionEnterEvent is routed to OnBodyCollisionEnter; Start adds the Enemy
	/// body relay and collidableSubobjects to whatever the inspector set, skipping duplicates.
	/// </summary>
	public List<CollisionRelay> bodyCollisions;
	public Health health;
	/// <summary>
	/// Armor in whole percent; CalculateDamage subtracts the attacker's armorPen from it and scales
	/// by 0.01, so 30 armor against 10 pen removes 20% of the damage.
	/// </summary>
	[Range(0, 100)]
	[HideInInspector]
	public int armorPercentage;

	/// <summary>
	/// When set, CalculateDamage always yields exactly 1 damage, ignoring armor, crits and instant
	/// death.
	/// </summary>
	public bool oneDamageMode;
	public Enemy currentEnemy; //if the script is not inside the enemy root object, need to specify here
	/// <summary>
	/// An invincible enemy still goes through knockback and GetHit in GotTriggerin, but its damage
	/// is forced to 0 and no stun or element is applied.
	/// </summary>
	public bool isInvincible;
	public bool isWithEnemyScript = true;
	/// <summary>
	/// vulnerableElement and vulnerableWeapon act as allow-lists in IsImmuneToDamage: if either is
	/// set, only matching hits do damage. immuneElement is passed to CanApplyDamageElement to
	/// decide if a hit's element may take effect.
	/// </summary>
	public DamageElements vulnerableElement;
	public DamageElements immuneElement;
	public WeaponTypes vulnerableWeapon;
	/// <summary>
	/// baseKnockback is added to every knockback; knockResistance is subtracted per axis from its
	/// magnitude, clamped at 0. stunResistance is subtracted from the incoming stun time.
	/// </summary>
	public Vector2 baseKnockback = Vector2.zero;
	public Vector2 knockResistance = Vector2.zero;
	public float stunResistance;

	public Transform enemyRoot; //and also this one
	/// <summary>
	/// Guards CheckDie and KillEnemy so death effects, Enemy.Die and destruction run only once.
	/// </summary>
	protected bool isDie;
	public SpriteRenderer entitySprite;
	/// <summary>
	/// Armed by CheckTransformToResource; CheckDie then spawns transferObject. TakeDamage clears it
	/// after each damaging hit, so it only covers the next hit that lowers health.
	/// </summary>
	protected bool isTransfertoResource;
	protected GameObject transferObject;
	
	//----damage effects----
	protected DamageEffectInfo _currentDamageEffect; //the current damage effect that can use the on death effects
	/// <summary>
	/// Entries are set to null rather than removed when an effect ends, so a present key does not
	/// mean an active effect; use IsDamageElementActive. Stun and spider web share the NONE key.
	/// </summary>
	protected Dictionary<DamageElements, DamageEffectInfo> _activeDamageElements
		= new Dictionary<DamageElements, DestructibleEnemy.DamageEffectInfo>();
	
	/// <summary>
	/// Bundles everything one status owns, so clearing it can stop the timer coroutine, destroy the
	/// particle and run the end callback together. endTime is read by the fire damage loop and can
	/// be pushed later by repeat hits.
	/// </summary>
	protected class DamageEffectInfo
	{
		public IEnumerator coroutine;
		public float endTime;
		public Action endCallback;
		public GameObject particle;
	}

	protected Vector3 damageEffectPositionOffset = Vector3.zero; //position offset for damage char particles
	public Transform stunParticleAnchor; //where to position stun particle
	protected GameObject stunStarObject; //the current stun star object in the pool
	protected Vector2 bounceForce = new Vector2(0, 15);

	/// <summary>
	/// _baseColor is what a damage flash returns to, and status tints replace it. _originalColor is
	/// the untinted colour restored when statuses or slow end. flashDamageColor is turned off while
	/// slowed so the slow tint is not flashed away.
	/// </summary>
	protected bool flashDamageColor = true;
	protected float changeColorDuration = 0.1f;
	public Color damageColor = Color.red;
	protected Color _baseColor = Color.white;
	protected Color _originalColor = Color.white;

	//---immunity---
	public bool isTornadoImmune;
	public bool isBubleImune;
	public bool isSpiderWebImune;

	protected GameObject spawnResource;
	public int baitConsumeRate;
	public bool isRobot;
	public bool isDialogTrigger;
	public bool isPlayerAlly;
	protected int _originalArmorPercentage;
	/// <summary>
	/// A slow from a projectile takes precedence over fields; _slowFieldDestructibles holds every
	/// slow field the enemy is currently inside, in entry order.
	/// </summary>
	protected DestructibleDamage _slowWeaponDestructible;
	protected GameObject _slowFX;
	/// <summary>
	/// When set, hits that it accepts through CanRedirectDamage are passed to it instead of hurting
	/// this enemy.
	/// </summary>
	protected EnemyDestructibleShield _redirectDestructible;

	protected List<DestructibleDamage> _slowFieldDestructibles = new List<DestructibleDamage>();

	public Color originalColor
	{
		get
		{
			return _originalColor;
		}
	}
	public event Action TakeDamageEvent;
	
	//===unity events===
	protected override void Start()
	{
		// base.Start runs first so anything the base class sets up (such as rootTransform, used
		// later by CheckDie) exists before this setup uses it.
		base.Start ();

		// The root is found automatically only when not assigned; the sprite, equipment colour and
		// Enemy lookups below all search under it.
		if(enemyRoot == null){
			enemyRoot = GetRoot();
		}

		if(Singleton<DamageManager>.Instance.isEquipmentColorEnabled && _equipmentColor == null)
		{
			_equipmentColor = enemyRoot.GetComponentInChildren<EquipmentColor>();
		}
		
		// The sprite's starting colour becomes both the original and the base colour, so later
		// tints and flashes return to whatever colour the sprite was authored with.
		_originalArmorPercentage = armorPercentage;
		if(entitySprite == null){
			entitySprite = enemyRoot.GetComponentInChildren<SpriteRenderer>();
		}
		if(entitySprite != null)
		{
			_originalColor = entitySprite.color;
			_baseColor = _originalColor;
		}

		health.SetUseHealthBar (true);
		// Healing from any source reaches OnHealthIncreased, which shows the heal text.
		health.hpIncreasedEvent += OnHealthIncreased;

		if(isWithEnemyScript && currentEnemy == null)
		{
			currentEnemy = enemyRoot.GetComponentInChildren<Enemy> ();
			if (currentEnemy == null)
			{
				Debug.LogWarning(this.gameObject.name + " can't find Enemy component");
			}
		}
		
		if(currentEnemy != null){
			// The Enemy body's relay is added before the subobject relays, and
			// TryAddBodyCollisionRelay skips duplicates, so a relay reached from both places is
			// subscribed only once.
			CollisionRelay baseBodyCollisionRelay = currentEnemy.body.GetComponent<CollisionRelay>();
			if(baseBodyCollisionRelay != null){
				TryAddBodyCollisionRelay(baseBodyCollisionRelay);
			}
		}
		if(collidableSubobjects != null){
			foreach(CollisionRelay cr in collidableSubobjects){
				TryAddBodyCollisionRelay(cr);
			}
		}
		
		// Subscription happens only after the list is complete; relays added later are not hooked
		// up.
		foreach(CollisionRelay cr in bodyCollisions){
			cr.collisionEnterEvent += OnBodyCollisionEnter;
		}
	}

	protected void TryAddBodyCollisionRelay(CollisionRelay cr){
		// Creates the list on demand so relays can be gathered even when none were set in the
		// inspector.
		if(bodyCollisions == null){ bodyCollisions = new List<CollisionRelay>(); }
		if(cr != null && !bodyCollisions.Contains(cr)){
			bodyCollisions.Add(cr);
		}
	}

	protected virtual void CheckDie ()
	{
		// Runs after every damaging TakeDamage; the isDie check makes the death sequence happen
		// once even if more hits land while HP stays at or below 0.
		if(health.currHP <= 0 && !isDie)
		{
			isDie = true;
			PlayDieEffect();
			var pool = PoolManager.S;
			// The stun stars come from the pool, so they are handed back instead of being left on
			// the dying enemy.
			if (stunStarObject != null){ pool.PutObject(pool.fxStun, stunStarObject); }

			if(isTransfertoResource){
				spawnResource = GameObject.Instantiate(transferObject,transform.position,Quaternion.identity) as GameObject;
				spawnResource.GetComponent<Rigidbody2D>().velocity = bounceForce; 
			}
			
			EnemyLevelManager enemyLevelManager = EnemyLevelManager.S;
			// Defeats are counted only when a level is loaded and an Enemy script exists, split by
			// whether the enemy was spawned for TD.
			if(enemyLevelManager != null && enemyLevelManager.enemyLevel != null && currentEnemy != null){
				// Only a destructible with an Enemy counts toward the defeat metrics.
				if(currentEnemy.isSpawnedForTD){
					Singleton<MetricsManager>.Instance.metricSet.tdEnemiesDefeated++;
				} else {
					Singleton<MetricsManager>.Instance.metricSet.explEnemiesDefeated++;
				}
			}

			if(currentEnemy != null){
				currentEnemy.Die();
			}
			// Heroes parented to this enemy are detached first so the destroy coroutine does not
			// take them with it.
			HeroManager.S.UnparentHeroesFromDestroyedObject(rootTransform);
			var cols = rootTransform.GetComponentsInChildren<Collider2D>();
			// Every collider under the root is retagged "Ignore" so the corpse stops counting for
			// anything that filters by tag.
			foreach (Collider2D col in cols) {
				col.gameObject.tag = "Ignore";
			}
			
			// A death callback, if set, takes over clean-up entirely; otherwise the root is
			// destroyed, but only if it is active, since StartCoroutine needs an active object.
			if(_onDeathCallback != null){
				_onDeathCallback();
			} else if(rootTransform.gameObject.activeInHierarchy) {
				StartCoroutine(DoDestroy(rootTransform));
			}
		}
	}

	public void CheckTransformToResource(GameObject targetObject)
	{
		// Only arms the flag; the resource appears only if the very next damaging hit kills the
		// enemy.
		isTransfertoResource = true;
		transferObject = targetObject;
	}

	protected IEnumerator RoutineAttackEffect(DamageElements element, int damage, float frequency){
		// The first tick comes after one full interval, and endTime is re-read on every loop, so a
		// hit that extends the fire also extends the ticking. With duration 3 and frequency 1
		// starting at t=0, damage lands at about t=1 and t=2, then the loop ends and the element
		// clears.
		yield return new WaitForSeconds(frequency);
		DamageEffectInfo damageEffectInfo = _activeDamageElements[element];
		while(Time.time < damageEffectInfo.endTime)
		{
			TakeDamage(damage);
			yield return new WaitForSeconds(frequency);
		}
		TryClearDamageElement(element);
	}

	protected IEnumerator WaitThenClearElementDamage(float waitTime, DamageElements element){
		// Plain timer used by poison and ice; it ends the element after a fixed wait and does not
		// look at endTime.
		yield return new WaitForSeconds(waitTime);
		TryClearDamageElement(element);
	}

	protected IEnumerator WaitThenClearCurrentDamageEffect(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		ClearCurrentDamageEffect();
	}

	/// <summary>
	/// End callbacks run from ClearDamageEffectInfo; each undoes the matching freeze: stun resumes
	/// actions, ice also restores animator speed 1, and the web resumes movement and attacks.
	/// </summary>
	protected void EndStun()
	{
		currentEnemy.ResumeAction();
	}
	
	protected void EndIceDamage(){
		currentEnemy.ResumeAction();
		currentEnemy.SetAnimatorSpeed(1);
	}
	
	protected void EndSpiderWeb()
	{
		currentEnemy.ResumeMovement();
		currentEnemy.ResumeAttack();
	}
	
	protected void ClearCurrentDamageEffect(){
		// Only the reference is dropped; the dictionary entry for that element keeps pointing at
		// the cleared info.
		if(_currentDamageEffect != null){
			ClearDamageEffectInfo(_currentDamageEffect);
			_currentDamageEffect = null;
		}
	}

	public bool IsDamageElementActive(DamageElements element){
		return _activeDamageElements.ContainsKey(element) && _activeDamageElements[element] != null;
	}

	public bool IsAnyDamageElementActive(){
		// True if any key still holds info; keys whose effect ended hold null.
		foreach(var element in _activeDamageElements.Keys){
			if(_activeDamageElements[element] != null){
				return true;
			}
		}
		
		return false;
	}
	
	protected void TryClearDamageElement(DamageElements element){
		if(IsDamageElementActive(element)){
			DamageEffectInfo damageEffectInfo = _activeDamageElements[element];
			// Clearing stops the timer, destroys the particle and runs the end callback; nulling
			// _currentDamageEffect when it is the same info keeps ClearCurrentDamageEffect from
			// clearing it a second time.
			ClearDamageEffectInfo(damageEffectInfo);
			if(_currentDamageEffect == damageEffectInfo){
				_currentDamageEffect = null;
			}
			_activeDamageElements[element] = null;

			// The tint is lifted only when the last status ends, so clearing ice while fire still
			// burns keeps the fire tint.
			if(!IsAnyDamageElementActive()){
				ChangeColor(_originalColor);
			}
		}
	}

	protected void ClearAllDamageElementsExcept(DamageElements elementToExclude){
		// Keys are copied first because writing null into the dictionary while iterating its Keys
		// would invalidate the enumerator. Unlike TryClearDamageElement, this does not reset the
		// sprite colour.
		List<DamageElements> elements = new List<DamageElements>(_activeDamageElements.Keys);
		foreach(var element in elements){
			if(element != elementToExclude && _activeDamageElements[element] != null){
				DamageEffectInfo damageEffectInfo = _activeDamageElements[element];
				ClearDamageEffectInfo(damageEffectInfo);
				if(_currentDamageEffect == damageEffectInfo){
					_currentDamageEffect = null;
				}
				_activeDamageElements[element] = null;
			}
		}
	}

	protected void ClearDamageEffectInfo(DamageEffectInfo info)
	{
		//destroy the coroutine if it's still around
		if(info.coroutine != null){
			// The coroutine is stopped first so its own clear step cannot run later against a
			// status that is already gone.
			StopCoroutine(info.coroutine);
		}
		
		//destroy the particle object
		if(info.particle != null){
			// For the spider web the particle is the web object passed in, so clearing the effect
			// destroys the web.
			Destroy(info.particle);
		}
		
		//call on death function for current attack effect
		if(info.endCallback != null)
		{
			info.endCallback();
		}
	}
	
	//===general functions===
	public void FlashColor(Color newColor){
		// Plays one ping-pong from _baseColor to the flash colour and back, so after the flash the
		// sprite rests on the base (possibly tinted) colour. Any running tween on this object is
		// cancelled first.
		LeanTween.cancel(gameObject);
		LTDescr tween = LeanTween.value(gameObject, UpdateSpriteColor, _baseColor, newColor, changeColorDuration);
		tween.setLoopPingPong(1);
	}
	
	public void SetOriginalColor(Color newColor){
		// The new original colour replaces the sprite and base colours only where they still show
		// the old original, so an active status tint is kept and the new colour shows once the
		// tint is lifted.
		if(entitySprite.color == _originalColor){
			entitySprite.color = newColor;
		}
		if(_baseColor == _originalColor){
			_baseColor = newColor;
		}
		_originalColor = newColor;
	}

	public void ChangeColor(Color newColor)
	{
		if(entitySprite == null){
			return;
		}
		// A fully transparent target is refused, because tinting to it would hide the sprite;
		// status effects rely on this by passing tint colours whose alpha is 0 when they have no
		// tint.
		if(newColor.a == 0){
			//Add this here so we know what changes color to col = 0
			Debug.LogWarning(this + " ignore ChangeColor " + newColor + ", color has 0 alpha");
			return;
		}
		// Setting _baseColor here makes later damage flashes return to this tint instead of the
		// original colour.
		_baseColor = newColor;
		LeanTween.cancel(gameObject);
		LeanTween.value(entitySprite.gameObject, UpdateSpriteColor, entitySprite.color, newColor, changeColorDuration);
	}

	public virtual void UpdateSpriteColor(Color color){
		if(entitySprite == null){
			return;
		}
		entitySprite.color = color;
	}

	protected virtual void ResetColor()
	{
		entitySprite.color = _baseColor;
	}

	public void PlayHitEffect(EquipmentColor.ColorType colorType){
		// The offset's x is multiplied by the world x-scale, so it mirrors when the enemy is
		// flipped: offset (0.5, 1) with lossyScale.x of -1 puts the effect at (-0.5, 1) from the
		// position.
		Vector2 n_hitLocOffset = hitLocOffset;
		n_hitLocOffset.x *= transform.lossyScale.x;
		Vector3 hitLocation = transform.position + (Vector3)n_hitLocOffset;


		// Blood is the default hit effect; a matching equipment colour swaps in that colour's hit
		// prefab from DamageManager.
		GameObject hitFx = PoolManager.S.fxBlood as GameObject;
		if(colorType != EquipmentColor.ColorType.None){
			hitFx = Singleton<DamageManager>.Instance.GetHitFxPrefab(colorType);
		}
		PoolManager.S.TryPlayPooledEffect(hitFx, hitLocation);
	}

	protected void PlayHitSfx(){
		// playSfxhitRate acts as a probability: a random value in 0..1 must not exceed it, so 0.25
		// plays the sound on roughly a quarter of hits.
		if(!string.IsNullOrEmpty(sfx_hit) && UnityEngine.Random.Range(0f, 1f) <= playSfxhitRate){
			MusicManager.S.PlayShot(sfx_hit, transform.position, null);
		}
	}

	public virtual void TakeDamage(int damage, EquipmentColor damageEquipColor = null)
	{
		dmgTaken = damage;
		EquipmentColor.ColorType colorType = EquipmentColor.ColorType.None;		
		
		// Text shows for 0 as well, so hits absorbed by immunity or invincibility still show a 0.
		// With equipment colours on, the number is skipped for 0 but the colour effect still
		// spawns.
		if(dmgTaken > -1){
			//damage text
			if(Singleton<DamageManager>.Instance.isEquipmentColorEnabled && _equipmentColor != null && damageEquipColor != null)
			{
				// A hit counts as a colour match only when the enemy's equipment colour gives
				// exactly 100% damage for the weapon's two colours; only a match changes the hit
				// effect's colour.
				bool isMatch = _equipmentColor.GetDamagePercent(damageEquipColor.colorType1, 
				                                                damageEquipColor.colorType2) == 1;
				if(dmgTaken > 0){
					ShowEquipmentColorDamageText(damageEquipColor, isMatch);
				}
				SpawnEquipmentColorDamageFx(damageEquipColor, isMatch);
				if(isMatch)
				{
					colorType = damageEquipColor.colorType1;
				}
			}
			else
			{
				ShowDamageText();
			}
		}
		
		PlayHitSfx();
		
		// A zero hit stops after the sound: no hit effect, health change, flash, event or death
		// check, and the resource flag stays armed.
		if(dmgTaken == 0){
			return;
		}

		_lastDamageTime = Time.time;

		//blood effect
		PlayHitEffect(colorType);

		health.AddHP(-damage);

		if(TakeDamageEvent != null){ TakeDamageEvent(); }
		
		if(entitySprite != null && flashDamageColor && damageColor != Color.clear){
			FlashColor(damageColor);
		}

		CheckDie();
		// Cleared after every damaging hit, so a resource transfer armed before the killing blow
		// is not reused by later hits.
		isTransfertoResource = false;
	}

	protected override void ShowDamageText()
	{
		// Text is skipped for off-screen sprites; enemies without a sprite always show it.
		if(entitySprite == null || entitySprite.isVisible){
			base.ShowDamageText();
		}
	}
	protected void ShowEquipmentColorDamageText(EquipmentColor damageEquipColor, bool isMatch)
	{
		if(entitySprite != null && !entitySprite.isVisible){ return; }
		
		DamageManager damageMgr = Singleton<DamageManager>.Instance;
		// Crits use the largest text, matches the medium size and mismatches the small size;
		// mismatched numbers are tinted with the shield colour and matches are white.
		int textSize = criticalHit ? 
			damageMgr.criticalHitTextSize : 
				isMatch ? damageMgr.mediumHitTextSize : damageMgr.smallHitTextSize;
		
		Color textColor = isMatch ? Color.white : _equipmentColor.GetShieldTint(damageEquipColor);
		Singleton<DamageManager>.Instance.ShowDamageText(transform, dmgTaken, textSize, textColor);
	}

	protected virtual void SpawnEquipmentColorDamageFx(EquipmentColor damageEquipColor, bool isMatch)
	{
		SpawnEquipmentColorDamageFx(rootTransform, damageEquipColor, isMatch);
	}
	
	protected void SpawnEquipmentColorDamageFx(Transform targetTransform, EquipmentColor damageEquipColor, bool isMatch)
	{
		PoolManager pool = PoolManager.S;
		// The particle size grows by 0.01 per point of damage: 50 damage gives a random scale
		// between 0.8 and 1.1, with the upper bound capped at 3.
		float maxScale = 3;
		float addScaleFromDmg = dmgTaken*0.01f;
		float minScale = 0.3f + addScaleFromDmg;
		float maxParticleScale = 0.6f + addScaleFromDmg;
		maxParticleScale = Mathf.Min(maxParticleScale, maxScale);
		if(criticalHit)
		{
			float particleScale = UnityEngine.Random.Range(minScale, maxParticleScale);
			pool.TryPlayPooledEffect(pool.fxCrit, targetTransform.position, particleScale);
		}
		
		// The shield burst marks a hit the equipment colour resisted, or one that did no damage;
		// it is pushed upward at 8 units and tinted white on a match or the shield colour
		// otherwise.
		if(!isMatch || dmgTaken == 0)
		{
			float particleScale = UnityEngine.Random.Range(minScale, maxParticleScale);
			GameObject go = pool.TryPlayPooledEffect(pool.fxShield, targetTransform.position, particleScale);			
			go.GetComponent<Rigidbody>().velocity = new Vector3(0, 8, 0);
			
			ParticleSystem.MainModule particleInfo = go.GetComponent<ParticleSystem>().main;
			particleInfo.startColor = isMatch ? Color.white : _equipmentColor.GetShieldTint(damageEquipColor);
		}
	}

	protected int GetCurrentArmorPercentage(){
		// Frozen enemies lose all armor while ice is active; armorPercentage itself is left
		// unchanged.
		if(IsDamageElementActive(DamageElements.ICE)){
			return 0;
		}
		return armorPercentage;
	}

	public void CalculateDamage(DestructibleDamage collisionDestruct)
	{
		// The flags are reset first because TakeDamage and the text read them afterwards, and the
		// early returns below must not keep a crit from an earlier hit.
		armorReduction = false;
		criticalHit = false;
		if(oneDamageMode){
			dmgTaken = 1;
			return;
		}
		if(collisionDestruct.isInstantDeath){
			// Instant death deals exactly the current HP, so TakeDamage brings health to 0 and
			// CheckDie fires.
			dmgTaken = health.currHP;
			return;
		}
		
		float armorPercent = 0;
		if(Singleton<DamageManager>.Instance.isEquipmentColorEnabled)
		{
			DestructibleWeapon dmgWeapon = collisionDestruct as DestructibleWeapon;
			if(dmgWeapon != null && _equipmentColor != null)
			{
				armorPercent = dmgWeapon.GetArmorPercentForEnemy(_equipmentColor);
			}
		}
		else
		{
			int currArmorPercent = GetCurrentArmorPercentage();
			int armorPen = collisionDestruct.armorPen;
			// Penetration above armor gives a negative value, which raises damage: 10 armor
			// against 30 pen adds 20%.
			armorPercent = (currArmorPercent - armorPen)*0.01f;
		}
		armorReduction = armorPercent > 0;
		
		float damagePercent = 0;
		int damageRangePercent = collisionDestruct.damageRangePercentage;
		int curCritChance = collisionDestruct.critChance;

		bool hasPoisonStatus = IsDamageElementActive(DamageElements.POISON);

		// The integer roll is 1..99, so a crit happens when it is below critChance: 100 always
		// crits and 1 never does. Any active poison forces a crit.
		int randCritChance = UnityEngine.Random.Range(1, 100);
		float critFactor = 1;
		if(hasPoisonStatus || randCritChance < curCritChance)
		{
			critFactor = Singleton<DamageManager>.Instance.critMultiplier;
			// A crit also takes the top of the damage range, while a normal hit rolls an integer
			// spread from -range up to range-1 percent.
			damagePercent = damageRangePercent*0.01f;
			criticalHit = true;
		}
		else
		{
			damagePercent = UnityEngine.Random.Range(-damageRangePercent, damageRangePercent)*0.01f;
			criticalHit = false;
		}
		
		int baseDamage = collisionDestruct.GetDamage();
		// With base 100, armor 30, pen 10 and a normal roll of +5%, this gives round(100 × (1 +
		// 0.05 − 0.2)) = 85; the same hit as a crit with range 10 and multiplier 2 gives round(100
		// × 0.9 × 2) = 180. The result is never below 1.
		int calDamage = Mathf.RoundToInt(baseDamage*(1+damagePercent-armorPercent)*critFactor);
		dmgTaken = Mathf.Max(1, calDamage);
	}

	/// <summary>
	/// Kills without going through health: no metrics, resource transfer, death callback or
	/// collider retagging as in CheckDie, and it destroys enemyRoot instead of rootTransform.
	/// </summary>
	public virtual void KillEnemy(){
		if(isDie){
			Debug.LogWarning(this + " is already dead");
			return;
		}

		isDie = true;
		PlayDieEffect();
		// Clears every element except the one under the enum's default value, then the current
		// effect, so the end callbacks run and particles are destroyed before death.
		ClearAllDamageElementsExcept(default(DamageElements));
		ClearCurrentDamageEffect();
		
		var pool = PoolManager.S;
		if (stunStarObject != null){ pool.PutObject(pool.fxStun, stunStarObject); }

		if(isWithEnemyScript){
			currentEnemy.Die();
		}
		if(enemyRoot != null){
			StartCoroutine(DoDestroy(enemyRoot));
		}
	}
	
	public virtual void IncreaseHealth(int increaseHp)
	{
		health.AddHP(increaseHp);
	}

	protected void OnHealthIncreased(int increaseHp)
	{
		IncreaseHealthText(increaseHp);
	}

	/// <summary>
	/// True whenever health is below its maximum, meaning the enemy has taken damage that was not
	/// yet healed.
	/// </summary>
	public bool IsGetDamage(){
		return !health.IsMaxHealth();
	}
	
	public int GetHP(){
		return health.currHP;
	}

	public void GetKnockBack(Vector2 force, Directions toward){
		currentEnemy.DefensiveKnockBack(force, toward);
	}
	
	protected bool IsImmuneToDamage(DestructibleDamage damage){
		// Immunity holds only when a vulnerability is set and the hit matches none of them. With
		// vulnerableElement FIRE and no weapon vulnerability, an ICE hit is immune and a FIRE hit
		// is not; with neither set, nothing is immune.
		bool hasAnyVulnerability = false;
		bool hasMatchingVunerability = false;
		if(vulnerableElement != DamageElements.NONE){
			hasAnyVulnerability = true;
			if(damage.MatchesDamageElement(vulnerableElement)){
				hasMatchingVunerability = true;
			}
		}
		if(!hasMatchingVunerability && vulnerableWeapon != WeaponTypes.NONE){
			hasAnyVulnerability = true;
			if(vulnerableWeapon == WeaponTypes.ALL){
				hasMatchingVunerability = true;
			} else if((vulnerableWeapon & damage.weaponType) != 0){
				hasMatchingVunerability = true;
			}
		}
		
		if(hasAnyVulnerability && !hasMatchingVunerability){
			return true;
		}
		return false;
	}
	
	public Directions GetKnockbackDirection(DestructibleDamage knockbackSource){
		// The pushed side is picked in three steps: relative to the hero holding the weapon, then
		// from the source's horizontal velocity, and finally from the source's position. RIGHT
		// means the push goes toward positive x.
		HeroWeapon heroWeapon = Destructible.TryGetComponent<HeroWeapon>(knockbackSource.gameObject);
		if(heroWeapon != null && heroWeapon.controlHero != null){
			float xDistance = transform.position.x - heroWeapon.controlHero.transform.position.x;
			return xDistance > 0 ? Directions.RIGHT : Directions.LEFT;
		}

		Rigidbody2D sourceRigidBody = Destructible.TryGetComponent<Rigidbody2D>(knockbackSource.gameObject);
		float moveDir = sourceRigidBody != null ? sourceRigidBody.velocity.x : 0;
		if(moveDir != 0){
			return moveDir > 0 ? Directions.RIGHT : Directions.LEFT;
		}
		
		float xDistance2 = transform.position.x - knockbackSource.transform.position.x;
		return xDistance2 > 0 ? Directions.RIGHT : Directions.LEFT;
	}

	public void RedirectDamageToDestructible(EnemyDestructibleShield redirectDestructible){
		_redirectDestructible = redirectDestructible;
	}

	public override void GotTriggerin (DestructibleDamage collisionDestruct)
	{
		// Hits within the base class's minimum gap since the last damage are dropped entirely,
		// including their slow and knockback.
		if (isDie || NotEnoughTimeSinceLastDamage()) {
			return;
		}

		if (currentEnemy == null) {
			Debug.LogWarning (name + " is missing Enemy component");
			return;
		}

		// Redirected hits go to the shield instead, and the damage fields are zeroed so readers of
		// dmgTaken or the flags see no damage on this enemy.
		if (_redirectDestructible != null && _redirectDestructible.CanRedirectDamage (collisionDestruct)) {
			_redirectDestructible.GotTriggerin (collisionDestruct);
			dmgTaken = 0;
			armorReduction = false;
			criticalHit = false;
			return;
		}

		bool isSlowDamage = collisionDestruct.MatchesDamageElement (DamageElements.SLOW);
		// Slow applies when no element vulnerability is set or when that vulnerability includes
		// SLOW.
		bool canBeSlowed = (vulnerableElement == DamageElements.NONE) || ((vulnerableElement & DamageElements.SLOW) != 0);

		if (isSlowDamage && canBeSlowed) {
			if (collisionDestruct.GetComponent<Projectile> () != null) {
				//If the slow damage is from a projectile, set the object to slow only for a limited time
				BeginSlow (collisionDestruct);
			} else {
				//If the slow damage does not come from a projectile, slow it for the time it's in the field
				EnterSlowField (collisionDestruct);
			}
		}

		//If the damage is 0 and the element is not fire or poison, ignore it
		int curDamage = collisionDestruct.GetDamage ();
		bool fireOrPoisonDmg = collisionDestruct.MatchesDamageElement (DamageElements.FIRE) || collisionDestruct.MatchesDamageElement (DamageElements.POISON);
		// Only slow hits are dropped here: a slow field or projectile with no damage and no fire
		// or poison stops after applying the slow, skipping hit reactions and damage.
		if (isSlowDamage && !fireOrPoisonDmg && curDamage == 0) {
			return;
		}
		
		// Slow sources never push the enemy back.
		if (!isSlowDamage) {
			ApplyKnockbackForce(collisionDestruct);
		}

		//hit knockback and stun
		currentEnemy.GetHit (collisionDestruct);

		DamageTypes damageType = collisionDestruct.damageType;

		//===damage handling===
		if (isInvincible || IsImmuneToDamage (collisionDestruct) == true) {
			dmgTaken = 0;
		} else {
			//stun handling
			if ((damageType & DamageTypes.DAMAGE_STUN) != 0) {
				// Stun time is reduced by stunResistance; a stun of 1.5 against resistance 0.5
				// lasts 1 second, and a resistance at or above the stun cancels it. The stun
				// replaces the current effect under the NONE key, and EndStun resumes the enemy
				// when it ends.
				float actualStunTime = collisionDestruct.stunTime - stunResistance;
				if (actualStunTime > 0) {
					currentEnemy.GetStun (actualStunTime);
					
					AddStunStars (actualStunTime);

					IEnumerator waitThenClearDamageEffect = WaitThenClearCurrentDamageEffect (actualStunTime);
					StartCoroutine (waitThenClearDamageEffect);
					SetCurrentDamageEffect (DamageElements.NONE, actualStunTime, null, 
                                             waitThenClearDamageEffect, EndStun);
				}
			}

			//damage element handling
			if (collisionDestruct.CanApplyDamageElement (immuneElement)) {
				// Element effects roll their own chances unless the source overrides the rate;
				// this runs before CalculateDamage so a poison applied by this hit already forces
				// a crit on it.
				CheckAttackSet (collisionDestruct.GetDamageElement (), false, collisionDestruct.overrideEffectRate);
			}

			CalculateDamage (collisionDestruct);
		}//end of damage handling
		
		//hit effects & damage text
		TakeDamage(dmgTaken, collisionDestruct._equipmentColor);
	}

	protected void ApplyKnockbackForce(DestructibleDamage destructibleDamage){
		// Knockback never interrupts an attack in progress.
		if (currentEnemy == null || currentEnemy.IsAttacking()) {
			//Cannot interrupt attacks with knockback
			return;
		}
		//Do not apply knockback to damage that does nothing
		if(destructibleDamage.GetDamage() == 0 && destructibleDamage.GetDamageElement() == DamageElements.NONE){
			return;
		}
		
		Vector2 calculatedKnockback = baseKnockback;
		if ((destructibleDamage.damageType & DamageTypes.DAMAGE_KNOCKBACK) != 0){
			Vector2 incomingKnockback = destructibleDamage.knockBackForce;
			// A knockback-type hit with no force set still pushes with (1, 1), so the flag alone
			// has an effect.
			if(incomingKnockback == Vector2.zero){
				incomingKnockback = Vector2.one;
			}
			calculatedKnockback += incomingKnockback;
		}
		
		//Reduce the calculated knockback based on this's knockback resistance
		//Always allow for the reduced knockback to be 0 if this has enough resistance (knockResistance is removed)
		if(calculatedKnockback.x != 0 && knockResistance.x != 0){
			// Resistance shrinks each axis toward 0 without flipping its sign. Base (1, 0) plus
			// default (1, 1) gives (2, 1); resistance (3, 0.5) leaves (0, 0.5).
			calculatedKnockback.x = Mathf.Sign(calculatedKnockback.x) * Mathf.Max(Mathf.Abs(calculatedKnockback.x) - Mathf.Abs(knockResistance.x), 0);
		}
		if(calculatedKnockback.y != 0 && knockResistance.y != 0){
			calculatedKnockback.y = Mathf.Sign(calculatedKnockback.y) * Mathf.Max(Mathf.Abs(calculatedKnockback.y) - Mathf.Abs(knockResistance.y), 0);
		}
		
		if(calculatedKnockback.x != 0 || calculatedKnockback.y != 0){
			//Determine the direction the knockback force is coming from
			Directions knockbackDirection = GetKnockbackDirection(destructibleDamage);
			currentEnemy.DefensiveKnockBack(calculatedKnockback, knockbackDirection);
		}
	}
	
	protected void SetCurrentDamageEffect(DamageElements damageElement, float duration, 
	                                      GameObject effectGO, IEnumerator coroutine, Action endCallback)
	{
		// Only one current effect exists at a time; the previous one is fully cleared, which runs
		// its end callback, before this one is stored.
		ClearCurrentDamageEffect();
		DamageEffectInfo info = new DamageEffectInfo();
		info.endTime = Time.time + duration;
		info.particle = effectGO;
		info.coroutine = coroutine;
		info.endCallback = endCallback;
		_activeDamageElements[damageElement] = info;
		_currentDamageEffect = info;
	}
	
	protected void AddStunStars(float duration)
	{
		var pool = PoolManager.S;

		// A new stun replaces any stars still showing instead of stacking them.
		if (stunStarObject != null){ pool.PutObject(pool.fxStun, stunStarObject); }

		stunStarObject = pool.GetObject(pool.fxStun, Vector3.zero);

		// Without an anchor, the stars sit one unit above the enemy's local origin.
		if (stunParticleAnchor != null) {
			stunStarObject.transform.SetParent(stunParticleAnchor, false);
		} else {
			stunStarObject.transform.SetParent(transform, false);
			stunStarObject.transform.localPosition = Vector3.up;
		}
		// The pool takes the stars back on its own after the stun time, so ending the stun needs
		// no extra clean-up.
		pool.ReturnToPoolAfterDelay(pool.fxStun, stunStarObject, duration);
	}

	protected void CheckAttackSet(DamageElements newDamageElement, bool allowStacking = false, bool overrideEffectRate = false)
	{
		DamageEffectInfo applicableElementInfo = null;
		// Each element rolls its effect rate separately, and fire and ice cancel each other: fire
		// clears ice, ice clears fire, and wind clears fire.
		if(MatchesDamageElement(newDamageElement, DamageElements.FIRE)){
			FireStatusEffect fireEffect = Singleton<DamageManager>.Instance.fireEffectParams;
			if(overrideEffectRate || UnityEngine.Random.value < fireEffect.effectRate){
				TryClearDamageElement(DamageElements.ICE);
				applicableElementInfo = AddFireOrPoisonStatus(allowStacking, newDamageElement, fireEffect);
			}
		}
		
		if(MatchesDamageElement(newDamageElement, DamageElements.POISON)){
			BaseStatusEffect poisonEffect = Singleton<DamageManager>.Instance.poisonEffectParams;
			if(overrideEffectRate || UnityEngine.Random.value < poisonEffect.effectRate){
				applicableElementInfo = AddFireOrPoisonStatus(allowStacking, newDamageElement, poisonEffect);
			}
		}
		
		if(MatchesDamageElement(newDamageElement, DamageElements.ICE)){
			BaseStatusEffect iceEffect = Singleton<DamageManager>.Instance.iceEffectParams;
			if(overrideEffectRate || UnityEngine.Random.value < iceEffect.effectRate){
				TryClearDamageElement(DamageElements.FIRE);
				
				if(!allowStacking){
					ClearAllDamageElementsExcept(newDamageElement);
				}
				// The freeze is applied again on every ice hit, even one that only refreshes an
				// active status. Unlike fire, the ice end time is not extended.
				currentEnemy.SetSlidable(true);
				currentEnemy.StopMovement(false);
				currentEnemy.SetAnimatorSpeed(0.0f);
				
				//in case it's already enabled
				if(_activeDamageElements.ContainsKey(newDamageElement)){
					applicableElementInfo = _activeDamageElements[newDamageElement];
				}
				
				//if not already enabled, enable it
				if(applicableElementInfo == null){
					//prepare damage element info
					applicableElementInfo = new DamageEffectInfo();
					_activeDamageElements[newDamageElement] = applicableElementInfo;
					applicableElementInfo.endTime = Time.time + iceEffect.duration;
					applicableElementInfo.particle = Instantiate(iceEffect.targetFxPrefab as GameObject, transform.position + damageEffectPositionOffset, Quaternion.identity) as GameObject;
					applicableElementInfo.particle.transform.parent = transform;
					applicableElementInfo.coroutine = WaitThenClearElementDamage(iceEffect.duration, newDamageElement);
					applicableElementInfo.endCallback = EndIceDamage;
					StartCoroutine(applicableElementInfo.coroutine);
				}
				
				MusicManager.S.PlayShot(iceEffect.impactSFX);
			}
		}
		
		if(MatchesDamageElement(newDamageElement, DamageElements.WIND)){
			TryClearDamageElement(DamageElements.FIRE);
		}
		
		// With stacking, a new status becomes the current effect only when none exists, so a
		// spider web applying fire keeps the web as current.
		if(!allowStacking || _currentDamageEffect == null){
			if(applicableElementInfo != null){
				_currentDamageEffect = applicableElementInfo;
			}
		}
	}

	private DamageEffectInfo AddFireOrPoisonStatus (bool allowStacking, DamageElements newDamageElement, BaseStatusEffect statusEffect)
	{
		DamageEffectInfo applicableElementInfo = null;

		// Without stacking, every other status ends first, so a new poison removes fire, ice or a
		// stun.
		if (!allowStacking) {
			ClearAllDamageElementsExcept (newDamageElement);
		}
		
		//in case it's already enabled
		if (_activeDamageElements.ContainsKey (newDamageElement)) {
			applicableElementInfo = _activeDamageElements [newDamageElement];
		}

		float newEndTime = Time.time + statusEffect.duration;

		//if not already enabled, enable it
		if (applicableElementInfo == null) {
			applicableElementInfo = new DamageEffectInfo();
			_activeDamageElements[newDamageElement] = applicableElementInfo;
			
			//only change color for elements with a color
			if (statusEffect.tintColor.a > 0) {
				ChangeColor(statusEffect.tintColor);
			}
			
			applicableElementInfo.endTime = newEndTime;
			applicableElementInfo.particle = Instantiate(statusEffect.targetFxPrefab as GameObject, 
			                                             transform.position + damageEffectPositionOffset, Quaternion.identity) as GameObject;
			applicableElementInfo.particle.transform.parent = transform;
			
			//only check attack effect for fire
			FireStatusEffect fireStatusEffect = statusEffect as FireStatusEffect;
			// Only fire deals damage over time. Poison is cleared once its duration has passed.
			if(fireStatusEffect != null){
				applicableElementInfo.coroutine = RoutineAttackEffect(newDamageElement, fireStatusEffect.damage, fireStatusEffect.damageFrequency);
			} else {
				applicableElementInfo.coroutine = WaitThenClearElementDamage(statusEffect.duration, newDamageElement);
			}
			StartCoroutine(applicableElementInfo.coroutine);
		} else {
			//Extend the duration of the attack effect if a new one was triggered beforehand
			if (newEndTime > applicableElementInfo.endTime) {
				applicableElementInfo.endTime = newEndTime;
			}
		}
		
		MusicManager.S.PlayShot(statusEffect.impactSFX);

		return applicableElementInfo;
	}
	
	public override void GotTriggerOut(DestructibleDamage collisionDestruct) {
		if (collisionDestruct.MatchesDamageElement (DamageElements.SLOW)) {
			ExitSlowField (collisionDestruct);
		}
	}
	
	protected void EnterSlowField(DestructibleDamage slowFieldDestructible) {
		// The list keeps one entry per field, so entering the same field twice does not need two
		// exits.
		if(!_slowFieldDestructibles.Contains(slowFieldDestructible)){
			_slowFieldDestructibles.Add (slowFieldDestructible);
			UpdateSlowRate();
		}
	}

	protected void ExitSlowField(DestructibleDamage slowFieldDestructible){
		int index = _slowFieldDestructibles.IndexOf(slowFieldDestructible);
		// Only a field that was actually entered triggers an update; exits from unknown sources
		// are ignored.
		if(index > -1){
			_slowFieldDestructibles.RemoveAt(index);
			UpdateSlowRate();
		}
	}

	protected void UpdateSlowRate(){
		DestructibleDamage relevantSlowWeapon = null;
		if(_slowWeaponDestructible != null){
			relevantSlowWeapon = _slowWeaponDestructible;
		} else if(_slowFieldDestructibles.Count > 0){
			relevantSlowWeapon = _slowFieldDestructibles[0];
		}

		SlowStatusEffect slowEffect = Singleton<DamageManager>.Instance.slowEffectParams;
		if(relevantSlowWeapon != null){
			// The slow multiplier is applied only from normal speed, so repeated updates while
			// already slowed do not compound it.
			if(currentEnemy.currentSpeedRate == 1){
				currentEnemy.SetSpeedByRate(slowEffect.moveSpeedMultiplier);
			}
			if(slowEffect.tintColor.a > 0){
				ChangeColor(slowEffect.tintColor);
			}

			flashDamageColor = false;
			if(_slowFX == null && slowEffect.targetFxPrefab != null){
				_slowFX = PoolManager.S.GetObject(slowEffect.targetFxPrefab, rootTransform.position);
				_slowFX.transform.SetParent(rootTransform, true);
			}
		} else {
			// Speed reset, the original colour and flashing all come back only when no projectile
			// slow and no field remain.
			currentEnemy.ResetSpeed();
			flashDamageColor = true;
			ChangeColor (_originalColor);
			
			if(_slowFX != null){
				PoolManager.S.PutObject(slowEffect.targetFxPrefab, _slowFX);
				_slowFX = null;
			}
		}
	}

	protected void BeginSlow(DestructibleDamage weaponDestructible){
		_slowWeaponDestructible = weaponDestructible;
		UpdateSlowRate();

		SlowStatusEffect slowEffect = Singleton<DamageManager>.Instance.slowEffectParams;
		// Cancelling first restarts the timer, so a new slow projectile always grants the full
		// duration from its own hit. Invoke finds FinishSlow by name, so renaming that method
		// breaks the timer.
		CancelInvoke("FinishSlow");
		Invoke("FinishSlow", slowEffect.duration);

		MusicManager.S.PlayShot(slowEffect.impactSFX);
	}

	protected void FinishSlow(){
		_slowWeaponDestructible = null;
		UpdateSlowRate();
	}
	
	protected override void OnCollisionEnter2D(Collision2D collision)
	{
		// Used only when no relays were gathered; otherwise the relays deliver body collisions and
		// this root collision is ignored.
		if(bodyCollisions.Count == 0){
			//Legacy behavior for when we don't have multiple body collisions
			OnBodyCollisionEnter(collision);
		}
	}

	protected void OnBodyCollisionEnter(Collision2D collision)
	{
		if(currentEnemy != null){
			currentEnemy.HitObject(collision);
		}
		
		GameObject go = collision.gameObject;
		// A hacked enemy (player ally) is hurt by enemy-layer objects through CalculateDamage and
		// TakeDamage directly, skipping the immunity, invincibility, redirect and timing checks of
		// GotTriggerin.
		if(isPlayerAlly && go.layer == Layers.Enemy){
			DestructibleDamage dst = Destructible.TryGetDestructible(go) as DestructibleDamage;
			if(dst == null){ return; }
			
			CalculateDamage(dst);
			if(dmgTaken <= 0){ return; }
			
			TakeDamage(dmgTaken, dst._equipmentColor);
			return;
		}
	}
	
	public Enemy GetEnemyScript()
	{
		return currentEnemy;
	}

	public virtual void EnterSpiderWeb(GameObject web, float stuckTime, DamageElements damageElement = DamageElements.NONE)
	{
		// The web replaces any current effect, running its end callback first, then holds the
		// enemy still and stops it attacking for stuckTime.
		if(_currentDamageEffect != null){
			ClearCurrentDamageEffect();
		}
		
		currentEnemy.StopMovement(true);
		currentEnemy.StopAttack();
		
		//create damage effect info -- show web on enemy
		_currentDamageEffect = new DamageEffectInfo();
		_activeDamageElements[DamageElements.NONE] = _currentDamageEffect;
		_currentDamageEffect.endTime = Time.time + stuckTime;
		// The web becomes this effect's particle, so ending the effect destroys it.
		_currentDamageEffect.particle = web;
		_currentDamageEffect.coroutine = WaitThenClearCurrentDamageEffect(stuckTime);
		_currentDamageEffect.endCallback = EndSpiderWeb;
		StartCoroutine(_currentDamageEffect.coroutine);

		if(damageElement != DamageElements.NONE){
			// Stacking keeps the web as the current effect and leaves it in place while the
			// element takes hold.
			CheckAttackSet(damageElement, true);
		}
	}
	
	public virtual void ExitSpiderWeb()
	{
		// Ending the current effect runs its own end callback; with no current effect, movement
		// and attacks are resumed directly so the enemy is never left stuck.
		if(_currentDamageEffect != null){
			ClearCurrentDamageEffect();
		} else {
			EndSpiderWeb();
		}
	}

	public void GetHacked(float hackTime){
		isPlayerAlly = true;
		gameObject.layer = Layers.Player;
		currentEnemy.SetPlayerAllyLayer(isPlayerAlly);

		// A hack time of 0 leaves the enemy allied with no timer, until CancelHacked is called
		// some other way.
		if (hackTime != 0) {
			Invoke("CancelHacked", hackTime);
		}
	}

	protected void CancelHacked(){
		// Reverses GetHacked: back on the enemy layer, with the Enemy script told it is no longer
		// an ally.
		isPlayerAlly = false;
		gameObject.layer = Layers.Enemy;
		currentEnemy.SetPlayerAllyLayer(isPlayerAlly);
	}
}
