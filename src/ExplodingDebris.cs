/*
 * After its DestructibleHealth dies, waits damageDelay and then uses explodeTrigger's collider and
 * weapon to hit everything overlapping it once. It then destroys itself.
 */
using UnityEngine;

[RequireComponent(typeof(DestructibleHealth))]
public class ExplodingDebris : MonoBehaviour
{
    public GameObject explodeTrigger;

    protected DestructibleHealth health;
    public float damageDelay = 0.25f;

    private void Start()
    {
        health = GetComponent<DestructibleHealth>();
        health.SetHealthTextEnabled(false);

        health.SetDeathCallback(OnDeath);
	}
	
	private void OnDeath()
	{
        Invoke("DoExplosionDamage", damageDelay);
	}

    private void DoExplosionDamage()
    {
        Collider2D explodeCollider = explodeTrigger.GetComponent<Collider2D>();
        explodeCollider.enabled = true;
        DestructibleWeapon explodeWeapon = explodeTrigger.GetComponent<DestructibleWeapon>();
        // A huge hit count and no self-destruction let one weapon hit every overlapping collider.
        explodeWeapon.hitTimes = int.MaxValue;
        explodeWeapon.destroyWhenHit = false;
        explodeWeapon.isDestroyByGround = false;

        // Check hits against other objects
        Collider2D[] hitColliders;
        int hitCount;

        // Queries overlaps directly, with the collider enabled just before, instead of waiting for
        // trigger events.
        Singleton<DamageManager>.Instance.GetOverlapAreaResults(explodeCollider, out hitColliders, out hitCount);

        int explodeLayer = explodeTrigger.gameObject.layer;

        for (int i = 0; i < hitCount; ++i)
        {
            Collider2D hitCollider = hitColliders[i];

            // Skips layers that the physics collision matrix ignores for the explosion's layer.
            if (Physics2D.GetIgnoreLayerCollision(hitCollider.gameObject.layer, explodeLayer))
            {
                continue;
            }

            explodeWeapon.HandleTriggerEnter(hitCollider);
        }

        explodeCollider.enabled = false;

        Destroy(gameObject);
    }
}
