using UnityEngine;

public class HeroWeaponCluBoomerang : HeroWeaponProjectile {
	public GameObject explosionPrefab;
	protected ProjectileBoomerang_Lerp currentBoomerang;
	protected bool isFireAnimationFinished;
	protected bool isAttackInputReleased;
	protected FMOD.Studio.EventInstance _sfxThrowLoop;
	[FMODUnity.EventRef]
	public string sfxThrowLoop = "event:/weapon/zula/shuriken_throw_loop";
	[FMODUnity.EventRef]
	public string sfxRelease = "event:/weapon/zula/shuriken_recall";
	protected GameObject _weaponSpriteRoot;

	public override void SetControlHero(Hero targetHero)
	{
		base.SetControlHero(targetHero);
		// Forced off: this weapon uses hold/release timing instead of charging.
		isChargeable = false;
		useChargeAnimations = false;
		// Hook callbacks
		controlHero.fireAnimationFinishedEvent += OnFireAnimationFinished;
		controlHero.attackInputUpEvent += OnAttackInputReleased;

		// Get needed references
		if (controlHero is HeroClu) {
			_weaponSpriteRoot = (controlHero as HeroClu).weaponSpriteRoot;
		}
	}

	/// <summary>
	/// Unsubscribes the events hooked in SetControlHero so the hero keeps no reference to a
	/// destroyed weapon.
	/// </summary>
	private void OnDestroy() {
		// Unhook callbacks
		controlHero.fireAnimationFinishedEvent -= OnFireAnimationFinished;
		controlHero.attackInputUpEvent -= OnAttackInputReleased;

		// Clear sound
		if (_sfxThrowLoop != null && MusicManager.S != null) {
			MusicManager.S.ReleaseEventInstance(_sfxThrowLoop);
			_sfxThrowLoop = null;
		}

		// Release references
		_weaponSpriteRoot = null;
	}

	/// <summary>
	/// Use this for weapons
	/// </summary>
	public override void HoldFire() {
		// Only one boomerang at a time, and not during another attack.
		if (!controlHero.isAttack && currentBoomerang == null) {
			controlHero.ExecuteAction();	// Will call FireProjectile immediately
			isFireAnimationFinished = false;
			isAttackInputReleased = false;
		}
	}

	protected void OnFireAnimationFinished() {
		isFireAnimationFinished = true;
		if (_weaponSpriteRoot != null) {
			_weaponSpriteRoot.SetActive(false);
		}

		// Release boomerang if input was already
		//		released before the animation finished
		if (isAttackInputReleased && currentBoomerang != null) {
			controlHero.FireWeapon();
		}
	}

	protected void OnAttackInputReleased() {
		isAttackInputReleased = true;

		// "Fire" should immediately trigger if the fire animation has already
		//		completed and we have a boomerang waiting for input
		if (isFireAnimationFinished && currentBoomerang != null && !currentBoomerang.isFlyingBack) {
			controlHero.FireWeapon();
		}
	}

	/// <summary>
	/// Called when the boomerang is flying back and is free in the world
	/// </summary>
	protected void OnBoomerangGrounded() {
		if (_sfxThrowLoop != null) {
			_sfxThrowLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		}
	}

	protected void OnBoomerangReturned(Projectile projectile) {
		// Callback can arrive after this component is destroyed.
		if (this == null) {
			return;
		}
		currentBoomerang = null;
		if (_weaponSpriteRoot != null) {
			// Waits one frame before showing the held sprite again.
			GameManager.S.DelayOneFrame(SetWeaponSpriteActive);
		}

		if (_sfxThrowLoop != null) {
			_sfxThrowLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		}

		// Immediately indicate to Hero that we can fire again
		var hero = controlHero as HeroClu;
		hero.TryReload();
	}

	/// <summary>
	/// Coroutine-safe method to set the root weapon sprite active
	/// </summary>
	protected void SetWeaponSpriteActive() {
		if (_weaponSpriteRoot != null) {
			_weaponSpriteRoot.SetActive(true);
		}
	}

	// -------------------------------------------------
	// Basic attack
	public override void Fire(float curCharge, bool sweetSpot)
	{
		// At this point, either the boomerang is flying out or we are waiting
		//		for the player input to go "boom"
		if (currentBoomerang != null && !currentBoomerang.isFlyingBack) {
			currentBoomerang.FlyBack();

			if (_sfxThrowLoop != null) {
				MusicManager.S.SetEventPosition(_sfxThrowLoop, controlHero.transform.position);
				_sfxThrowLoop.start();
			}

			MusicManager.S.PlayShot(sfxRelease, controlHero.transform.position);

			// Play visual effect
			if (explosionPrefab != null) {
				PoolManager.S.TryPlayPooledEffect(explosionPrefab, currentBoomerang.transform.position);
			}
		}
	}

	public override void CancelAttack() {
		base.CancelAttack();
		// Recalls any outgoing boomerang as the attack is cancelled.
		Fire(0, false);	// Triggers explosion manually
	}

	public override void FireProjectile()
	{
		if (currentBoomerang != null) {
			GUIDebugMenuManager.LogColor("red", name + ": FireProjectile triggered while previous projectile is still active");
			Fire(0, false);		// Let's tell the current shuriken to explode
			return;
		}

		// One event instance is reused across throws and released in OnDestroy.
		if (_sfxThrowLoop == null) {
			_sfxThrowLoop = MusicManager.S.GetEventInstance(sfxThrowLoop);
		}
		MusicManager.S.SetEventPosition(_sfxThrowLoop, controlHero.transform.position);
        _sfxThrowLoop.start();

		// Prepare ammo object
		GameObject ammoObject = InstantiateAmmoPrefab();
		float angle = controlHero.fireAngle + GetFireAngleDeviation();

		// Initialize projectile
		Projectile proj = ammoObject.GetComponent<Projectile>();
		proj.SetBullet(controlHero.direction, angle, bulletSpeed);
		proj.BulletFadeIn(0.05f);
		proj.fadeOutDuration = -1;
		proj.SetExistTime(float.MaxValue);	// Override to make explicit

		// Get notified once returned
		proj.destroyedCallback = OnBoomerangReturned;

		// Fire effect
		AddProjectileFireParticle(0, angle);

		// Store reference for input
		currentBoomerang = proj as ProjectileBoomerang_Lerp;
		if (currentBoomerang == null) {
			Debug.LogWarning(this + " requires " + ammoObject + " to have the ProjectileBoomerang_Lerp component");
			return;
		}
		
		currentBoomerang.returnHero = controlHero;
		// Grounded event stops the throw loop sound early.
		currentBoomerang.GroundedEvent += OnBoomerangGrounded;
	}
}
