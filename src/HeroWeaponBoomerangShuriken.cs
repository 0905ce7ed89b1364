using UnityEngine;
using System.Collections.Generic;

public class HeroWeaponBoomerangShuriken : HeroWeaponProjectile, IEquipmentwithAbility {
	public float fullChargeBulletSpeed = 60f;
	public float baseBulletAccuracy;
	public int maxActiveShurikens = 3;
	public bool manualRecall;

	protected List<ProjectileBoomerang_Lerp> _activeShurikens = new List<ProjectileBoomerang_Lerp>();
	protected float curCharge;
	protected bool sweetSpot;

	private void OnDestroy() {
		foreach (ProjectileBoomerang_Lerp proj in _activeShurikens) {
			if (proj != null) {
				Destroy(proj.gameObject);
			}
		}
		_activeShurikens.Clear();
	}

	public override void Fire(float curCharge, bool sweetSpot) {
		// Remove any missing shurikens from the list
		_activeShurikens.RemoveAll(s => s == null);

		// On manual recall, or with too many shurikens out, call them all back
		//		and refund the stamina
		if ((manualRecall && _activeShurikens.Count > 0) || _activeShurikens.Count > maxActiveShurikens) {
			Attack();
			controlHero.FinishAim();
			controlHero.stamina.IncreaseStamina(staminaAttackCost);		// Refund stamina
			return;
		}

		// Otherwise, fire as normal.

		// Store parameters for the fire animation event
		this.curCharge = curCharge;
		this.sweetSpot = sweetSpot;

		// Fade out the oldest shuriken when at the limit
		if (_activeShurikens.Count >= maxActiveShurikens) {
			ProjectileBoomerang_Lerp proj = _activeShurikens[0];
			proj.BulletFadeOut();
			Destroy(proj.gameObject, proj.fadeOutDuration);
			_activeShurikens.RemoveAt(0);	// Skip a FindIndex()
		}

		controlHero.ExecuteAction();		// Calls FireProjectile
	}

	public override void FireProjectile() {
		// Prepare effects
		MusicManager.S.PlayShot(sfx_fire, transform.position);

		// Prepare ammo object
		GameObject ammoObject = InstantiateAmmoPrefab();
		float adjCharge = (curCharge / fullChargeTime);
		DestructibleWeapon destructible = ammoObject.GetComponent<DestructibleWeapon>();
		if (destructible != null) {
			destructible.SetChargeRate(adjCharge, sweetSpot);
		}

		// Calculate fire angle
		float speed = bulletSpeed + (fullChargeBulletSpeed - bulletSpeed) * adjCharge;
		float angle = controlHero.fireAngle + GetFireAngleDeviation();

		// Initialize projectile
		Projectile proj = ammoObject.GetComponent<Projectile>();
		proj.SetBullet(controlHero.direction, angle, speed);
		proj.BulletFadeIn(0.05f);
		// Fade-out disabled and lifetime made endless: the shuriken lives until it returns.
		proj.fadeOutDuration = -1;
		proj.SetExistTime(float.MaxValue);	// Override to make explicit

		// Remove from list once returned
		proj.destroyedCallback = OnBoomerangReturned;

		// Fire effect
		AddProjectileFireParticle(curCharge, angle);

		// Add to collection
		ProjectileBoomerang_Lerp shuriken = proj as ProjectileBoomerang_Lerp;
		if (shuriken == null) {
			Debug.LogWarning(this + " requires " + ammoObject + " to have the ProjectileBoomerang_Lerp component");
		} else {
			shuriken.returnHero = controlHero;	// Set control hero
			if (shuriken.forwardDestructible != null) {
				shuriken.forwardDestructible.SetChargeRate(adjCharge, sweetSpot);
			}
			if (shuriken.reverseDestructible != null) {
				shuriken.reverseDestructible.SetChargeRate(adjCharge, sweetSpot);
			}
			_activeShurikens.Add(shuriken);
		}
		CheckPushForce(curCharge);
	}

	/// <summary>
	/// Manually activate each fired shuriken to return back
	/// </summary>
	public void Attack() {
		foreach (ProjectileBoomerang_Lerp projectile in _activeShurikens) {
			if (projectile != null) {
				projectile.FlyBack();
			}
		}
	}

	protected void OnBoomerangReturned(Projectile projectile) {
		// Assumes a HeroClu owner.
		var hero = controlHero as HeroClu;
		hero.TryReload();

		int targetIndex = _activeShurikens.IndexOf(projectile as ProjectileBoomerang_Lerp);
		if (targetIndex > -1) {
			_activeShurikens.RemoveAt(targetIndex);
		}
	}
}
