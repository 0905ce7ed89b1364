/*
 * Runs a melee swing through a persistent DestructibleWeaponBart and an optional HealTrigger,
 * which Fire enables and FinishFire disables. SetControlHero ties the weapon to the hero's weapon
 * trigger relay. Depending on kUseOverlapCheck, it either caches the relay's collider for a
 * one-shot overlap query or registers the relay for collision callbacks. FireEvent tells listeners
 * the charge fraction.
 */
using UnityEngine;
using System.Collections;

public class HeroWeaponBartHammer : HeroWeapon {
	public DestructibleWeaponBart destructible;
	public HealTrigger healTrigger;

	[FMODUnity.EventRef]
	public string sfx_downAttack = "event:/weapon/bart/shovel_down_attack";
	private Collider2D _triggerCollider;
	private bool kUseOverlapCheck = true;	// Needed since using OnTriggerEnter2D isn't reliable

	public event System.Action<float> FireEvent;

	public override void SetControlHero(Hero targetHero) {
		// Skipping an unchanged hero keeps the relay from being set up a second time.
		if (controlHero == targetHero) {
			return;
		}

		base.SetControlHero(targetHero);
		// Only a HeroBart controller is supported, because weaponTrigger is read from this cast.
		var bartHero = controlHero as HeroBart;
		var relay = bartHero.weaponTrigger;
		if (relay != null) {
			if (healTrigger != null) {
				healTrigger.SetHeroStamina(controlHero.stamina);
			}

			if (kUseOverlapCheck) {
				_triggerCollider = relay.GetComponent<Collider2D>();
			} else {
				relay.destructible = destructible;
				destructible.RegisterCollisionRelay(relay);
				if (destructible.addAuraTrigger != null) {
					destructible.addAuraTrigger.RegisterCollisionRelay(relay);
				}
			}

		}
	}

	protected virtual void OnDestroy() {
		if (controlHero == null) { return; }
		var bartHero = controlHero as HeroBart;
		var relay = bartHero.weaponTrigger;
		// Relays are unregistered only in callback mode, since overlap mode never registers them.
		if (!kUseOverlapCheck && relay != null) {
			destructible.UnregisterCollisionRelay(relay);
			if (destructible.addAuraTrigger != null) {
				destructible.addAuraTrigger.UnregisterCollisionRelay(relay);
			}
		}
	}

	// -------------------------------------------------
	// Basic attack
	public override void Fire(float curCharge, bool sweetSpot)
	{
		controlHero.ExecuteAction();
		if (!controlHero.isDownAttack) {
			AddProjectileFireParticle(curCharge);
		}

		string sfx;
		if (controlHero.isDownAttack) {
			sfx = sfx_downAttack;
		} else {
			sfx = curCharge >= fullChargeTime ? sfx_chargefire : sfx_fire;
		}
		MusicManager.S.PlayShot(sfx, transform.position);

		// Charge fraction: holding 0.5s with fullChargeTime 1 gives 0.5. The destructible, the
		// heal trigger and FireEvent all receive this value.
		float chargeRate = curCharge / fullChargeTime;
		destructible.SetChargeRate(chargeRate, sweetSpot);
		destructible.enabled = true;
		if (healTrigger != null) {
			healTrigger.SetChargeRate(chargeRate);
		}
		if (kUseOverlapCheck) {
			StartCoroutine(WaitForWeaponTrigger());
		}
		CheckPushForce(curCharge);

		if (FireEvent != null) {
			FireEvent(chargeRate);
		}
	}

	private IEnumerator WaitForWeaponTrigger() {
		// The loop ends once the relay collider is active, or once FinishFire has disabled the
		// destructible.
		while (!_triggerCollider.isActiveAndEnabled && destructible.enabled) {
			yield return null;		// Make sure the relay collider is on
		}

		// Respond to HealTrigger's objects too
		bool originalSetting = Physics2D.queriesHitTriggers;
		// Trigger colliders are included so heal targets are found, and the global setting is
		// restored right after the query.
		Physics2D.queriesHitTriggers = true;
		Collider2D[] overlaps;
		int numOverlaps;
		// Requires a circle for the overlap check to succeed for unknown reasons
		if (_triggerCollider is CircleCollider2D) {
			// Results are written into DamageManager's shared buffer, and only the first
			// numOverlaps entries are valid.
			overlaps = Singleton<DamageManager>.Instance.overlapResults;
			var bounds = _triggerCollider.bounds;
			numOverlaps = Physics2D.OverlapCircleNonAlloc(bounds.center, bounds.extents.x, overlaps);
		} else {
			Singleton<DamageManager>.Instance.GetOverlapAreaResults(_triggerCollider, out overlaps, out numOverlaps);
		}
		Physics2D.queriesHitTriggers = originalSetting;

		int weaponLayer = _triggerCollider.gameObject.layer;
		for (int i = 0; i < numOverlaps; i++) {
			Collider2D c = overlaps[i];
			// Damage applies only to colliders whose layer can collide with the weapon trigger's
			// layer.
			if (!Physics2D.GetIgnoreLayerCollision(c.gameObject.layer, weaponLayer)) {
				destructible.HandleTriggerEnter(c);
			}

			if (healTrigger != null && Layers.IsMatch(c.gameObject.layer, healTrigger.healLayer)) {
				healTrigger.TryIncreaseHealth(c);
			}
		}
	}

	public override void FinishFire ()
	{
		destructible.enabled = false;
	}
}
