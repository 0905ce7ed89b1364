using UnityEngine;

/// <summary>
/// Base for hero weapons; subclasses override the empty Fire/HoldFire/TriggerWeapon hooks, and the
/// helpers here spawn ammo and effects relative to the hero's fire anchor.
/// </summary>
public class HeroWeapon : MonoBehaviour
{
	public Sprite[] weaponSprite;
	public GameObject ammoPrefab;

	// Set by Hero
	[System.NonSerialized]
	public Hero controlHero;

	public float staminaAttackCost;
	public float fullChargeTime;
	public float normalFireRate;
	public int maxShots; // Also accounts for explosions, which exist longer
	public GameObject bulletShell;

	[Tooltip("Shake the camera during a full-charge attack")]
	public CameraShakeParams cameraShakeParams;
	[Range(0f,1f)]
	[Tooltip("If > 0, the controller will also rumble while shaking the camera")]
	public float controllerRumbleStrength = 0.5f;

	public bool isChargeable = true; // Will this weapon interact with the charge/aim system
	public bool useChargeAnimations = true; // Will the hero attempt to use charge-specific animations
	public float autoFireRate;
	/// <summary>
	/// Compared against charge values in the same units as fullChargeTime.
	/// </summary>
	public float autoChargeTime; // If > 0, Hero will charge attack for this long, auto-interrupt it, and then execute another
	public float pushInvincibleTime;
	public Vector2 pushForce = Vector2.zero;

	public GameObject wpnParticleNormal;
	public GameObject wpnParticleCharged;
	public GameObject fireParticle {
		get { return _weaponParticle; }
	}
	protected GameObject _weaponParticle;

	[Range(2, 5)]
	public int buildAreaSize = 3;

	public Vector3 fireParticlePosition = new Vector3(1.4f,0f,0f);
	public Vector3 fireAmmoPosition = new Vector3(1.4f,0f,0f);

	public EquipmentColor equipmentColor {
		get { return _equipmentColor; }
	}
	protected EquipmentColor _equipmentColor;

	[FMODUnity.EventRef]
	public string sfx_fire;
	[FMODUnity.EventRef]
	public string sfx_chargefire;

	// Set by WeaponInventory
	[System.NonSerialized]
	public WeaponData weaponData;

	/// <summary>
	/// Equipment color is only cached when DamageManager enables it, so _equipmentColor stays null
	/// otherwise.
	/// </summary>
	protected virtual void Awake() {
		if (Singleton<DamageManager>.Instance.isEquipmentColorEnabled) {
			_equipmentColor = GetComponent<EquipmentColor>();
		}
	}

	/// <summary>
	/// Sets the control hero, if needed
	/// </summary>
	/// <param name="targetHero">Target hero.</param>
	public virtual void SetControlHero(Hero targetHero) {
		controlHero = targetHero;
	}

	/// <summary>
	/// Use this for weapons
	/// </summary>
	public virtual void TriggerWeapon() {
		
	}

	/// <summary>
	/// Use this for weapons
	/// </summary>
	public virtual void HoldFire()
	{

	}

	/// <summary>
	/// Use this for weapons.
	/// </summary>
	/// <param name="curCharge">Current charge.</param>
	/// <param name="sweetSpot">If set to <c>true</c> sweet spot.</param>
	public virtual void Fire(float curCharge, bool sweetSpot)
	{

	}

	/// <summary>
	/// Use this for weapons
	/// </summary>
	/// <param name="curCharge">Current charge.</param>
	public virtual void Fire(float curCharge)
	{

	}

	/// <summary>
	/// Use this for weapons
	/// </summary>
	public virtual void FinishFire()
	{
		
	}

	/// <summary>
	/// Use this for weapons
	/// </summary>
	/// <param name="bSetParent">Whether to set the object as a child of the fire anchor or not</param>
	protected virtual GameObject InstantiateAmmoPrefab(float fireAngle=0, bool bSetParent=true) {
		// Ammo comes from the pool, so components may keep state from a previous use until reset
		// below.
		GameObject ammoObject = InstantiateAmmoOrFx(ammoPrefab, fireAmmoPosition, fireAngle, bSetParent);

		// Prepare any pooled projectile
		if (!(this is HeroWeaponExplosiveJavelin) && !(this is HeroWeaponCluBow)) {	// --- Temporarily remove for exploding arrows
			Projectile ammo = ammoObject.GetComponent<Projectile>();
			DestructibleWeapon destructible = ammoObject.GetComponent<DestructibleWeapon>();
			// Only objects with both a Projectile and a DestructibleWeapon are marked pooled, and
			// their destruction is routed back through DestroyProjectile.
			if (ammo != null && destructible != null) {
				ammo.SetPoolPrefab(ammoPrefab);
				destructible.SetIsPooled(true, ammo.DestroyProjectile);
			}
		}

		// Copy equipment color, if any
		if (Singleton<DamageManager>.Instance.isEquipmentColorEnabled && _equipmentColor != null) {
			// Includes inactive children so that sub-parts enabled later also get the color.
			DestructibleWeapon[] destructibles = ammoObject.GetComponentsInChildren<DestructibleWeapon>(true);
			foreach (DestructibleWeapon d in destructibles) {
				d._equipmentColor = _equipmentColor;
			}
		}

		return ammoObject;
	}

	protected virtual void AddProjectileFireParticle(float curCharge, float fireAngle=0) {
		if (wpnParticleNormal != null && wpnParticleCharged != null) {
			GameObject particlePrefab;

			// Only a charge of at least fullChargeTime picks the charged effect; both prefabs must
			// be set or no particle spawns at all.
			if (curCharge >= fullChargeTime) {
				particlePrefab = wpnParticleCharged;
			} else {
				particlePrefab = wpnParticleNormal;
			}

			_weaponParticle = InstantiateAmmoOrFx(particlePrefab, fireParticlePosition, fireAngle, true);
			// Falls back to one second when the effect's duration cannot be read.
			float totalDuration = PoolManager.S.TryGetEffectDuration(_weaponParticle, 1f);
			Destroy(_weaponParticle, totalDuration);
		}
	}

	/// <summary>
	/// Use this for weapons
	/// </summary>
	public virtual void CancelAttack() {
		if (_weaponParticle != null) {
			Destroy(_weaponParticle);
			_weaponParticle = null;
		}
	}

	/// <summary>
	/// Use this for weapons
	/// </summary>
	private GameObject InstantiateAmmoOrFx(GameObject prefab, Vector3 posOffset, float fireAngle, bool bSetParent) {
		// Falls back to the weapon's own transform when the hero has no fire anchor; controlHero
		// must already be set.
		Transform playerTransform = controlHero.fireAnchor != null ? controlHero.fireAnchor : transform;
		var pool = PoolManager.S;
		GameObject instantiatedObject;

		// Handle upright weapon fire instantiation
		if (bSetParent) {
			// Parented path: the offset is local, so it follows the hero's flip and scale.
			instantiatedObject = pool.GetObject(prefab, posOffset);
			Transform t = instantiatedObject.transform;
			t.SetParent(playerTransform, false);
			t.localPosition = posOffset;
		} 
		// Handle -90° character fire
		else {
			Vector3 playerScale = playerTransform.lossyScale;
			Quaternion fireRotation = Quaternion.identity;
			// Unparented path: the offset is rotated by the fire angle, then scaled by the world
			// scale, e.g. offset (1.4,0) at 90° becomes (0,1.4).
			if (fireAngle != 0) {
				fireRotation = Quaternion.Euler(0, 0, fireAngle);
				posOffset = fireRotation * posOffset;
			}
			// Facing left mirrors the rotation, assuming a negative x scale flips the sprite.
			if (controlHero.direction == Directions.LEFT) {
				fireRotation = Quaternion.Euler(0, 0, -fireAngle);
			}
			posOffset.x *= playerScale.x;
			posOffset.y *= playerScale.y;
			Vector3 positionTarget = playerTransform.position + posOffset;
			instantiatedObject = pool.GetObject(prefab, positionTarget);
			Transform t = instantiatedObject.transform;
			t.rotation = fireRotation;
			t.localScale = playerScale;
		}

		return instantiatedObject;
	}

	protected void CheckPushForce(float curCharge) {
		if (curCharge >= fullChargeTime && !(pushForce == Vector2.zero)) {
			// Direction is cast to int as a sign, so x is mirrored when facing left; push only
			// happens at full charge.
			Vector2 adjustedForce = new Vector2((int)controlHero.direction * pushForce.x, pushForce.y);
			controlHero.AddVelForce(adjustedForce);

			if (pushInvincibleTime > 0f) {
				controlHero.AttackInvincible(pushInvincibleTime, true);
			}
		}
	}
}
