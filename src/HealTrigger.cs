/*
 * Heals whatever overlaps a relayed collider at the moment a registered CollisionRelay raises its
 * enable event. The overlap query runs on the relay's collider against healLayer, and each hit
 * goes to TryIncreaseHealth. That method cuts fusion time on fusing buildables, repairs repairable
 * buildables, or heals other DestructibleHealth targets. Repairs and heals spend staminaCost when
 * a HeroStamina has been set. RegisterCollisionRelay must run before the event fires, since it
 * supplies _collider.
 */
using UnityEngine;

public class HealTrigger : MonoBehaviour {

	public LayerMask healLayer;
	public int healAmount = 1;
	public float staminaCost = 1f;
	public float reduceFusionTime = 1f;

	HeroStamina _heroStamina;
	Collider2D _collider;

	void Start()
	{
		if (healAmount <= 0) {
			Debug.LogWarning(this + ": healAmount is " + healAmount + "; disabling");
			enabled = false;
			return;
		}

		// A zero mask means no layers were chosen, so it falls back to the Trap, Building and
		// PlayerIgnore layers.
		if (healLayer == 0) {
			healLayer = (1 << Layers.Trap | 1 << Layers.Building | 1 << Layers.PlayerIgnore);
		}
	}

	public void SetHeroStamina(HeroStamina heroStamina) {
		_heroStamina = heroStamina;
	}

	public virtual void SetChargeRate(float chargeRate) {}

	public void RegisterCollisionRelay(CollisionRelay relay) {
		relay.OnEnableEvent += OnTriggerEnabled;
		_collider = relay.GetComponent<Collider2D>();
	}

	public void UnregisterCollisionRelay(CollisionRelay relay) {
		relay.OnEnableEvent -= OnTriggerEnabled;
	}

	private void OnTriggerEnabled() {
		Collider2D[] overlapResults;
		int hitCount;
		
		// The global flag is saved and forced on so trigger colliders are found, then restored
		// afterwards so other queries keep their setting.
		bool queriesHitTriggers = Physics2D.queriesHitTriggers;
		Physics2D.queriesHitTriggers = true;

		// Circles are queried by their own radius; other shapes go through DamageManager's area
		// overlap helper.
		CircleCollider2D circle = _collider as CircleCollider2D;
		if (circle != null) {
			overlapResults = Singleton<DamageManager>.Instance.overlapResults;
			hitCount = Physics2D.OverlapCircleNonAlloc(_collider.bounds.center, circle.radius, overlapResults, healLayer);
		}
		else {
			Singleton<DamageManager>.Instance.GetOverlapAreaResults(_collider, healLayer, out overlapResults, out hitCount);
		}

		Physics2D.queriesHitTriggers = queriesHitTriggers;

		for (int i = 0; i < hitCount; i++) {
			TryIncreaseHealth(overlapResults[i]);
		}
	}

	public void TryIncreaseHealth(Collider2D overlapCollider)
	{
		var buildable = overlapCollider.GetComponent<Buildable>();
		if (buildable != null) {
			if (buildable.state == BuildableState.Fusion) {
				GUIDebugMenuManager.LogColor("green", name + ": decreased " + buildable.name + "'s fusion duration by " + reduceFusionTime + "s");
				buildable.ReduceFusionTime(reduceFusionTime);
			}
			else if (buildable.IsRepairable()) {
				buildable.Repair(healAmount);

				if (_heroStamina != null && staminaCost > 0) {
					_heroStamina.SpendStamina(staminaCost);
				}
			}
		}
		else {
			var destructible = Destructible.TryGetDestructible(overlapCollider.gameObject) as DestructibleHealth;
			if (destructible != null) {
				destructible.IncreaseHealth(healAmount);

				if (_heroStamina != null && staminaCost > 0) {
					_heroStamina.SpendStamina(staminaCost);
				}
			}
		}
	}
}
