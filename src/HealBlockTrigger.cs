/*
 * Heals periodically once BuildComplete sets the enable flag. Update then counts frame time and,
 * every healRate seconds, turns healCollider on and schedules DisableTrigger to turn it off 0.1
 * seconds later. Trigger entries reported here raise Building-layer destructible buildings by
 * healAmount and Player-layer heroes' stamina by healStamina.
 */
using UnityEngine;

public class HealBlockTrigger : MonoBehaviour {

	public float healStamina;
	public int healAmount;
	public float healRate; // in seconds
	private bool isEnable;
	private float timeCounter;

	public Collider2D healCollider;

	void Start () {
		 
	}
	
	// Update is called once per frame
	void Update () {
		if(isEnable) {
			timeCounter += Time.deltaTime;

			if(timeCounter >= healRate) {
				healCollider.enabled = true;
				// The invoke name must match the DisableTrigger method, or the collider stays on.
				Invoke("DisableTrigger", 0.1f);

				timeCounter = 0;
			}
		}
	}

	void DisableTrigger() {
		healCollider.enabled = false;
	}

	void OnTriggerEnter2D(Collider2D collider) {
		var layer = collider.gameObject.layer;
		var go = collider.gameObject;

		if(layer == Layers.Building) {
			var destructible = Destructible.TryGetDestructible(go) as DestructibleBuilding;

			if(destructible != null) {
				destructible.IncreaseHealth(healAmount);
			}
		}else if(layer == Layers.Player) {
			var hero = Destructible.TryGetComponent<Hero>(go);

			if(hero != null) {
				hero.stamina.IncreaseStamina(healStamina);
			}
		}
	}

	public void BuildComplete() {
		isEnable = true;
	}
}
