/*
 * Gives a building an aura once. Trigger-enter events relayed from a CollisionRelay are checked
 * against upgradeLayer, and a matching DestructibleBuilding is asked to AddAura; after the first
 * accepted aura, later contacts are ignored. The relay must be registered before any events
 * arrive.
 */
using UnityEngine;

public class AddAuraTrigger : MonoBehaviour
{
    public GameObject aura;
    public LayerMask upgradeLayer;

    /// <summary>
    /// Set on the first accepted aura and never reset in this class.
    /// </summary>
    private bool alreadyAdd;

    public void RegisterCollisionRelay(CollisionRelay relay)
    {
        relay.triggerEnterEvent += OnTriggerEnter2D;
    }

    public void UnregisterCollisionRelay(CollisionRelay relay)
    {
        relay.triggerEnterEvent -= OnTriggerEnter2D;
    }

	void OnTriggerEnter2D(Collider2D collider)
	{
	    if (!alreadyAdd)
	    {
	        var go = collider.gameObject;
            // Only add aura on action allowed object
	        if (((1 << go.layer) & upgradeLayer) != 0)
            {
                var destructible = Destructible.TryGetDestructible(go) as DestructibleBuilding;
                if (destructible && destructible.AddAura(aura))
                {
                    alreadyAdd = true;
                }
            }
        }
	}
}
