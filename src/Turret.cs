/*
 * Fires pooled projectiles from a buildable turret and reacts to wind fields, bubbles and speed
 * platforms. When the buildable reaches Built it is armed, and each Update fires a volley if the
 * front view field holds a target (or isAlwaysFire is set) and fireRate seconds have passed. A
 * volley spawns one bullet per FireInfo with an angle deviation that grows with each volley and
 * decays over time. It then plays the particle, sound and animation and raises FireEvent. Front
 * and back view fields flip the turret toward targets, while wind drives its rigidbody and
 * FreezePositionX is toggled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using FMOD.Studio;

public class Turret: Buildable, IWindEffect, IBubbleEffect, ISpeedPlatform {

	protected const string kAnimTrigger_Fire = "Fire";
	/// <summary>
	/// Static, so setting it makes every armed turret fire on cooldown even with nothing in sight.
	/// </summary>
	public static bool isAlwaysFire = false;

    public event System.Action FireEvent;

    [System.Serializable]
	public class FireInfo{
		public float fireAngle;
		public float fireSpeed;
		public Transform fireAnchor;
	}
	
	public bool lockFlip;

	public GameObject weaponbullet;
	public List<FireInfo> fireInfos;

	/// <summary>
	/// Maps _accuracyTime to the largest angle deviation in degrees; with the default curve 0 gives
	/// 0° and 1 gives 5°.
	/// </summary>
	public AnimationCurve weaponAccuracy = AnimationCurve.Linear(0, 0, 1, 5);	
	public float accuracyTimeOffset = 0.2f;
	public float accuracyResetSpeed = 0.1f;

	/// <summary>
	/// A cooldown in seconds between volleys, not a rate: 1 allows at most one volley per second.
	/// </summary>
	public float fireRate = 1f;
	public Directions toward = Directions.RIGHT;
	public float bulletExistTime = 0.5f;
	public GameObject fireParticleNormal;
	public Vector2 fireParticleOffset = new Vector2(1.7f,0f);

	public bool isWeaponSet;

	[FMODUnity.EventRef]
	public string sfx_fire = "event:/weapon/clu/rifle";
	
	protected float lastFireTime;
	protected List<WindField> windFields = new List<WindField>();

    public SpriteRenderer shadow;
    public GameObject[] objectsToDisableWhenBroken;

	public ViewFieldBase viewField;
	public ViewFieldBase viewFieldBack;

	public Animator anim;
	
	/// <summary>
	/// Cached in Awake so each spawned bullet can be set to ignore these colliders.
	/// </summary>
	protected Collider2D[] _colliders;
	protected float _accuracyTime = 0;			// accuracy decreases with time
	protected float _bulletSpeedMultiplier = 1;
	protected float _bulletLifetimeMultiplier = 1;

	protected override void Awake() {
		base.Awake();

		_colliders = GetComponentsInChildren<Collider2D>();
	}
	
	protected override void Start () {
        // A ghost takes its facing from the sign of its x scale, casting -1 or 1 into Directions.
        if(state == BuildableState.GHOST){
            toward = (Directions)(transform.localScale.x < 0 ?-1 : 1);
        }

        // The back-field wiring assumes viewField is assigned as well.
        if(viewFieldBack != null){
            viewField.SeeTargetOutEvent += SeeFrontTargetOut;
            viewFieldBack.SeeTargetInEvent += SeeBackTargetIn;
        }

        base.Start();
	}

    void OnEnable() {
        SeeFrontTargetOut(null); // forcibly initialized orientation when spawned
    }
	
    protected void SeeFrontTargetOut(GameObject target){
        // Flips only when armed, the front field is empty and the back field holds a target, so
        // losing a front target with nothing behind keeps the current facing.
        if(isWeaponSet && !IsEnemyInSight() && viewFieldBack != null && viewFieldBack.targets.Count > 0 ){
            Flip();
        }
    }

    protected void SeeBackTargetIn(GameObject target){
        // A target entering the back field flips the turret only if nothing is in front, so front
        // targets keep priority.
        if(isWeaponSet && !IsEnemyInSight()){
            Flip();
        }
    }

    protected bool IsEnemyInSight() {
        return viewField != null && viewField.targets.Count > 0;
    }

	protected virtual void Update() {
		if(isWeaponSet &&( IsEnemyInSight() || isAlwaysFire) ) {
			if(Time.time - lastFireTime >= fireRate) {
                WeaponFire();
			}
        }

		// update accuracy
		if(_accuracyTime > 0) {
			// Decays linearly toward 0; with accuracyResetSpeed 0.1, an accumulated 0.6 takes six
			// seconds to clear.
			_accuracyTime = Mathf.Max(_accuracyTime - accuracyResetSpeed * Time.deltaTime, 0);
		}
	}
	
	protected override void FixedUpdate() {
		base.FixedUpdate();
		
		CheckWindField();
	}
	
	protected void CheckWindField() {
		// Wind only drives a turret that has no parent.
		if(windFields.Count > 0 && transform.parent == null) {
			Vector3 currentPos = transform.position;
			Vector2 currentVelocity = Vector2.zero;
			foreach(WindField windField in windFields)
				currentVelocity += windField.GetWindForceAtCurrPos(currentPos);
			
			// A purely horizontal wind keeps the current vertical speed so the turret still falls:
			// wind (3,0) with y velocity -2 gives (3,-2).
			if(currentVelocity.y == 0) currentVelocity.y = rigidBody2D.velocity.y;
			rigidBody2D.velocity = currentVelocity;
		}
	}

    protected override void OnStateChanged() {
        bool isBuilt = state == BuildableState.Built;
        bool isBroken = state == BuildableState.Broken;

        // The animator runs only while Built; Broken also disarms, and other states leave
        // isWeaponSet as it was.
        anim.enabled = isBuilt;
        if(isBuilt) {
            SetWeapon(toward);
        } else if(isBroken) {
            isWeaponSet = false;
        }

        if(objectsToDisableWhenBroken != null) {
            // Objects are hidden only in Broken; every other state reactivates them.
            bool flag = !isBroken;
            for(int i = 0, length = objectsToDisableWhenBroken.Length; i < length; ++i) {
                objectsToDisableWhenBroken[i].SetActive(flag);
            }
        }
    }

	public virtual void SetDirection(Directions fireToward){
		toward = fireToward;
	}
	
    public virtual void SetWeapon(Directions fireToward) {
		if(lockFlip) {
			// Resets the scale to one, undoing any mirroring from Flip.
			this.gameObject.transform.localScale = Vector3.one;
		}
		
        if(rigidBody2D != null) {
            // Locks horizontal motion once armed; wind, speed platforms and bubbles later clear or
            // restore this flag.
            rigidBody2D.constraints|= RigidbodyConstraints2D.FreezePositionX;
        
			SetParent(transform.parent);
		}

		// NONE keeps the previous facing.
		if(fireToward != Directions.NONE)
			toward = fireToward;
			
		isWeaponSet = true;
		
		if(anim != null) {
			anim.enabled = true;
		}

		if(destructibleBuilding != null && destructibleBuilding.spritePartSet != null) {
			destructibleBuilding.spritePartSet.UpdateSortingOrder();
		}
	}

	public virtual void BuffTurret() { }
    public virtual void DeBuffTurret() { }

	public virtual void Flip() {
        // Mirrors the facing and the x scale together so they stay in step.
        toward = DirectionUtil.Flip(toward);
        Vector3 localScale = transform.localScale;
        localScale.x *= -1; 
        transform.localScale = localScale;
	}
	
    public void ControlWeapon(bool control) {
        isWeaponSet = control;
    }
	
	/// <summary>
	/// Takes a bullet from the pool, rotates it, stops its colliders from hitting this turret's
	/// own, and copies the equipment colour when that feature is on.
	/// </summary>
	protected GameObject InstantiateBullet(Vector3 pos, Quaternion rot = new Quaternion()) {
		GameObject bullet = PoolManager.S.GetObject(weaponbullet, pos);
		bullet.transform.localRotation = rot;
        Projectile projectileComponent = bullet.GetComponent<Projectile>();
        // additional pooling process
        DestructibleWeapon bulletWeapon = projectileComponent.GetComponentInChildren<DestructibleWeapon>();
        // Pooled bullets get their prefab and a return callback, except when their weapon is a
        // DestructibleWeaponCluBow.
        if(projectileComponent != null && bulletWeapon != null && bulletWeapon as DestructibleWeaponCluBow == null) {
            projectileComponent.SetPoolPrefab(weaponbullet);
            bulletWeapon.SetIsPooled(true, projectileComponent.DestroyProjectile);
        }
		
		// disable collision between bullet and weapon
		if(_colliders.Length > 0) {
			Collider2D[] bulletColliders = bullet.GetComponentsInChildren<Collider2D>();
			foreach(Collider2D bulletCollider in bulletColliders) {
				foreach(Collider2D weaponCollider in _colliders) {
					Physics2D.IgnoreCollision(bulletCollider, weaponCollider);
				}
			}
		}

		if(Singleton<DamageManager>.Instance.isEquipmentColorEnabled && destructibleBuilding != null && bulletWeapon != null) {
			bulletWeapon._equipmentColor = destructibleBuilding._equipmentColor;
		}

		return bullet;
    }

    public void Fire() {
        WeaponFire();
    }

	public virtual void CancelFire() { }

    protected virtual void WeaponFire() {
        // Stamped first so the cooldown counts from the start of the volley.
        lastFireTime = Time.time;
        InstantiateBullets();
        AddProjectileFireParticle();
        musicManager.PlayShot(sfx_fire, transform.position);
        anim.SetTrigger(kAnimTrigger_Fire);

        OnWeaponFire();
	}

    protected void OnWeaponFire() {
        if (FireEvent != null) FireEvent();
    }

	public void SetBulletMultipliers(float speedMultiplier, float lifetimeMultiplier) {
		_bulletSpeedMultiplier = speedMultiplier;
		_bulletLifetimeMultiplier = lifetimeMultiplier;
	}

	protected void InstantiateBullets() {
		// instantiate bullets
		float bulletExistTime = this.bulletExistTime * _bulletLifetimeMultiplier;
		for(int i = 0, length = fireInfos.Count; i < length; ++i) {
			FireInfo fireInfo = fireInfos[i];
			Transform fireAnchor = fireInfo.fireAnchor;
			if(fireAnchor == null) fireAnchor = transform;
			// Each FireInfo gets its own random sign, but all use the same _accuracyTime because
			// it rises only after the loop.
			float fireAngle = fireInfo.fireAngle + GetFireAngleDeviation();
			Quaternion fireRot = fireAnchor.rotation * Quaternion.Euler(0, 0, fireAngle);
			GameObject bullet = InstantiateBullet(fireAnchor.position, fireRot);
			Projectile projectileComponent = bullet.GetComponent<Projectile>();

			// The facing's integer value sets the sign of the anchor's z rotation before the fire
			// angle is added.
			float rot = (int)toward * fireAnchor.rotation.eulerAngles.z + fireAngle;
			float speed = fireInfo.fireSpeed * _bulletSpeedMultiplier;
			projectileComponent.SetSource(this);
			projectileComponent.SetBullet(toward, rot, speed);
			projectileComponent.SetExistTime(bulletExistTime);
			
			// Damage is scaled and rounded up: attackDamage 10 with a multiplier of 1.25 gives
			// 12.5, which is set as 13.
			if(_improvementMultiplier > 1) {
				DestructibleWeapon weapon = projectileComponent.GetComponent<DestructibleWeapon>();
				int newDamage = Mathf.CeilToInt(weapon.attackDamage * _improvementMultiplier);
				weapon.SetDamage(newDamage);
			}
		}
		
		// Each volley adds accuracyTimeOffset; with the defaults, three quick volleys reach 0.6,
		// so the next can deviate by up to 3°.
		_accuracyTime += accuracyTimeOffset;
	}
	
	/// <summary>
	/// Returns the curve value at the current _accuracyTime with a random sign; an
	/// accuracyTimeOffset of zero or less turns deviation off.
	/// </summary>
	protected float GetFireAngleDeviation() {
		if(accuracyTimeOffset > 0) {
			float angle = weaponAccuracy.Evaluate(_accuracyTime);
			if(UnityEngine.Random.value > 0.5f) angle *= -1f;
			return angle;
		} else {
			return 0;
		}
	}

	protected virtual void AddProjectileFireParticle() {
		// instantiate fire particle under one of projectile's parent
		Transform parent = fireInfos.Count > 0 ? fireInfos[0].fireAnchor : null;
		if(parent == null) parent = transform;

		GameObject particle = PoolManager.S.TryPlayPooledEffect(fireParticleNormal, Vector3.zero, -1);
		if(particle != null) {
			Transform particleTrans = particle.transform;
			// Parented with local values so the flash sits at fireParticleOffset from the first
			// anchor and follows its mirroring.
			particleTrans.SetParent(parent, false);
			particleTrans.localPosition = fireParticleOffset;
			particleTrans.localScale = Vector3.one;
			particleTrans.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Registers the field and applies its velocity at once; the alignment tween runs only when
	/// that velocity actually changed.
	/// </summary>
	public void EnterWindField(WindField enterWindField){
		windFields.Add(enterWindField);
		Vector2 originalVelocity = rigidBody2D.velocity;
		CheckWindField();
		// Frees X only if entering a horizontal wind actually changed the velocity. The flag is
		// cleared, so it stays off when it was already off.
		if(rigidBody2D.velocity != originalVelocity){
			if(enterWindField.windDirection == Directions.RIGHT || enterWindField.windDirection == Directions.LEFT){
				if(rigidBody2D.velocity != originalVelocity)
					rigidBody2D.constraints &= ~RigidbodyConstraints2D.FreezePositionX;
			}
			StartCoroutine(TweakPosition(enterWindField));
		}
	}
	public void ExitWindField(WindField exitWindField){
		// in case turret destroyed within windfield
		if(windFields.Count == 0)
			return;
		
		// EnterBubble clears the list, so exits that come after a bubble hit the empty check
		// above.
		windFields.Remove(exitWindField);
		if(windFields.Count == 0){
			// X is frozen again only after the last field is left.
			rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionX;
		}
	}
	
	IEnumerator TweakPosition(WindField enterWindField){
		
		float startTime = Time.time;
		float tweakDuration = 0.5f;
		float tweakLength = 0;
		
		if(enterWindField.windDirection == Directions.LEFT || enterWindField.windDirection == Directions.RIGHT){
			// Offset to the field start, pulled one unit closer when it is at least half a unit: a
			// start at y 3.8 with the turret at 2 gives 1.8, trimmed to 0.8.
			tweakLength = enterWindField.fieldStart.position.y-transform.position.y;
			if(tweakLength >= 0.5f){
				tweakLength--;
			}
			else if(tweakLength <= -0.5){
				tweakLength++;
			}
				
		}
		else if(enterWindField.windDirection == Directions.UP || enterWindField.windDirection == Directions.DOWN){
			tweakLength = enterWindField.fieldStart.position.x-transform.position.x;
			if(tweakLength >= 0.5f){
				tweakLength--;
			}
			else if(tweakLength <= -0.5){
				tweakLength++;
			}
		}
		
		// Moves tweakLength/tweakDuration per second for about half a second; an offset of 0.8
		// moves at 1.6 units per second.
		while(Time.time-startTime < tweakDuration){
			yield return null;
			if(enterWindField.windDirection == Directions.LEFT || enterWindField.windDirection == Directions.RIGHT){
				transform.position += new Vector3(0, tweakLength/tweakDuration*Time.deltaTime, 0);
			}
			else if(enterWindField.windDirection == Directions.UP || enterWindField.windDirection == Directions.DOWN){
				transform.position += new Vector3(tweakLength/tweakDuration*Time.deltaTime, 0, 0);
			}
		}
	}

	public void EnterBubble(SnowflyBubble targetBubble){
        if(shadow) { shadow.enabled = false; }
		// Entering a bubble drops all wind influence.
		windFields.Clear();
	}
	public void ExitBubble(){
        rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionX;
        if(shadow != null) { shadow.enabled = true; }
	}

	public void EnterSpeedPlatform(){
		if((rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionY) == RigidbodyConstraints2D.FreezePositionY)
			return;
		
		// Toggles FreezePositionX rather than clearing it, and does nothing while Y is frozen;
		// leaving the platform freezes X again.
		rigidBody2D.constraints ^= (RigidbodyConstraints2D.FreezePositionX);
	}
	
	public void ExitSpeedPlatform(){
		if((rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionY) == RigidbodyConstraints2D.FreezePositionY)
			return;
		
		rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionX;
	}
}
