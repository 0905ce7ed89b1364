using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroTrigger : MonoBehaviour {
	public LayerMask triggerLayer;
	public Hero hero;
	public Collider2D collider;
	public bool trackBuildings;

	protected List<Buildable> _buildings = new List<Buildable>();

	private System.Collections.Generic.List<TriggeredObject> _objectsInRange;
	private Coroutine _objectsInRangeCoroutine;

	void Awake()
	{
		// Falls back to the Hero on the parent object; Awake throws if neither is there.
		if (hero == null)
			hero = transform.parent.GetComponent<Hero>();
		hero.flipEvent += OnFlip;

		if (collider == null)
			collider = GetComponent<Collider2D>();

		if (_objectsInRange == null)
			_objectsInRange = new List<TriggeredObject>();
	}

	void OnDestroy()
	{
		if (hero != null)
			hero.flipEvent -= OnFlip;
	}

	void OnFlip()
	{
		var triggerObject = hero.GetTriggerObject();
		if (triggerObject != null &&
				!hero.IsCarryingObject() &&
				hero.heroStatus != PlayerStatus.ITEM_CONTROL &&
				!collider.IsTouching(triggerObject.triggerCollider)) {
			hero.SetTriggerObject(null);
		}
		// Buildings are forgotten on a turn and gathered again by later enter events.
		_buildings.Clear();
	}

	protected void OnTriggerEnter2D(Collider2D other) {
		var otherGo = other.gameObject;

		if (other.CompareTag("HeroTrigger")) {
			// Check for TriggeredObject
			var triggeredObject = otherGo.GetComponent<TriggeredObject>();
			if (triggeredObject != null) {
				// Objects locked to another hero type are ignored entirely.
				if (triggeredObject.lockHeroType != HeroTypes.NONE &&
						hero.thisHeroType != triggeredObject.lockHeroType) {
					return;
				}

				// Check if TriggeredObject has been added to _objectsInRange.
				if (!_objectsInRange.Contains(triggeredObject)) {
					// If the Trigger we entered is new we should put it at the top of the stack.
					_objectsInRange.Insert(0, triggeredObject);
				}

				if (hero.CanTriggerObject(triggeredObject)) {
					TriggeredObject lastTriggerObject = hero.GetTriggerObject();
					if (lastTriggerObject != null) {
						lastTriggerObject.HeroTriggerExit(hero);

						// If the last triggered object is in the list, and is not at the end of the list, we should move it there.
						var index = _objectsInRange.IndexOf(lastTriggerObject);
						// The replaced target goes to the end of the list, so the newest object at
						// index 0 is tried first later.
						if (index > -1 && index != _objectsInRange.Count - 1) {
							_objectsInRange.RemoveAt(index);
							_objectsInRange.Add(lastTriggerObject);
						}
					}
					hero.SetTriggerObject(triggeredObject);
					triggeredObject.HeroTriggerIn(hero);
				} else {
					// Only one coroutine runs at a time; it is restarted when new objects come in
					// while it is idle.
					if (_objectsInRangeCoroutine == null) {
						_objectsInRangeCoroutine = StartCoroutine(UpdateObjectsInRange());
					}
				}
			}
		}
		// If the trigging Object is an item (i.e. twig, log, tire)
		if (Layers.IsMatch(otherGo.layer, triggerLayer)) {
			// check for item rigidbody
			if (otherGo.GetComponent<Rigidbody2D>() != null) {
				hero.SetPassiveObject(otherGo);		
			}
		}

		if (trackBuildings) {
			var building = other.GetComponent<Buildable>();
			if (building != null && !_buildings.Contains(building)) {
				_buildings.Add(building);
			}

			// Removes any destroyed buildings.
			_buildings.RemoveAll(h => h == null);
		}
	}

	protected void OnTriggerExit2D(Collider2D other) {
		if (other.CompareTag("HeroTrigger")) {
			// Check for HeroTrigger
			var triggeredObject = other.gameObject.GetComponent<TriggeredObject>();
			// An object under item control is kept as target even after leaving the trigger.
			if (hero.GetTriggerObject() == triggeredObject && hero.heroStatus == PlayerStatus.ITEM_CONTROL) {
				return;
			}

			if (triggeredObject != null) {
				// Removes the TriggeredObject from _objectsInRange.
				var index = _objectsInRange.IndexOf(triggeredObject);
				if (index > -1) {
					_objectsInRange.RemoveAt(index);
				}

				// If we're exiting the last object triggered, call HeroTriggerExit
				if (triggeredObject == hero.GetTriggerObject()) {
					triggeredObject.HeroTriggerExit(hero);
					hero.SetTriggerObject(null);
				}
			}
		}
		if (Layers.IsMatch(other.gameObject.layer, triggerLayer)) {
			// check for item rigidbody
			if (other.gameObject.GetComponent<Rigidbody2D>() != null) {
				hero.SetPassiveObject(null);		
			}
		}
		if (trackBuildings) {
			var building = other.GetComponent<Buildable>();

			if (building != null && _buildings.Contains(building)) {
				_buildings.Remove(building);
			}

			// Removes any destroyed buildings.
			_buildings.RemoveAll(h => h == null);
		}
	}

	private IEnumerator UpdateObjectsInRange() {
		// Each frame looks only at the front object: triggers it if allowed, or drops it once it
		// no longer touches and the hero is not controlling it. The loop ends when the list is
		// empty.
		while(_objectsInRange.Count > 0) {
			var emergencyRescueObject = _objectsInRange[0];
			if (emergencyRescueObject == null) {
				Debug.LogWarning(this.name + " " + hero.name 
					+ ", _objectsInRange[0] is null");
				_objectsInRange.RemoveAt(0);
			} else if (hero.CanTriggerObject(emergencyRescueObject)) {
				hero.SetTriggerObject(emergencyRescueObject);
				emergencyRescueObject.HeroTriggerIn(hero);
			} else if (hero.heroStatus != PlayerStatus.ITEM_CONTROL
					&& !emergencyRescueObject.triggerCollider.IsTouching(hero.heroTrigger.collider)) {
				hero.SetTriggerObject(null);
				_objectsInRange.RemoveAt(0);
			}

			yield return null;
		}

		_objectsInRangeCoroutine = null;
	}
}
