using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One end of a pair of portals. A player weapon allowed through (DestructibleWeapon
/// canPassPortalDoor) that enters it comes out at connectedPortal; lasers (HazardSentryLaser) find
/// it with a raycast and continue from connectedPortal.
/// </summary>
public class PortalDoor : MonoBehaviour
{
	public PortalDoor connectedPortal;

	// Objects that just came out here; they pass through until they leave, so they do not bounce
	// straight back.
	protected List<GameObject> _arrivals = new List<GameObject>();

	void OnTriggerEnter2D(Collider2D other)
	{
		if (connectedPortal == null)
		{
			return;
		}
		DestructibleWeapon weapon = Destructible.TryGetDestructible(other.gameObject) as DestructibleWeapon;
		if (weapon == null || !weapon.canPassPortalDoor)
		{
			return;
		}
		// The whole thrown or fired object moves: the rigidbody's object if there is one.
		Rigidbody2D body = other.attachedRigidbody;
		GameObject traveller = body != null ? body.gameObject : other.gameObject;
		if (_arrivals.Contains(traveller))
		{
			return;
		}
		connectedPortal._arrivals.Add(traveller);
		Transform travellerTransform = traveller.transform;
		Vector3 offset = travellerTransform.position - transform.position;
		travellerTransform.position = connectedPortal.transform.position + offset;
	}

	void OnTriggerExit2D(Collider2D other)
	{
		Rigidbody2D body = other.attachedRigidbody;
		GameObject traveller = body != null ? body.gameObject : other.gameObject;
		_arrivals.Remove(traveller);
	}
}
