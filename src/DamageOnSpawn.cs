/*
 * Opens a short window after spawning in which every enemy entering this trigger is hit with the
 * given damage source. The source's effect-rate override can be switched on for that window.
 */
using UnityEngine;

public class DamageOnSpawn : MonoBehaviour {
    public DestructibleDamage damage;
    public float activeTime = 0.1f;
    public bool overrideEffectRate = true;

    void Start() {
        if (overrideEffectRate)
            damage.SetEffectRateOverride(true);

        // Only this component is destroyed, after activeTime. That ends the hit window and,
        // through OnDestroy, clears the override.
        Destroy(this, activeTime);
    }

    void OnDestroy() {
        if (overrideEffectRate)
            damage.SetEffectRateOverride(false);
    }

    void OnTriggerEnter2D(Collider2D collider) {
        DestructibleEnemy enemy = Destructible.TryGetDestructible(collider.gameObject) as DestructibleEnemy;
        if (enemy != null)
            enemy.GotTriggerin(damage);
    }
}
