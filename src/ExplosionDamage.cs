/*
 * Applies one burst of damage to every Destructible overlapping this object's Collider2D, then
 * plays the explosion sound. The burst fires either automatically when enabled (optionally after
 * explosionDelay) or when Explode is called. Hits are filtered by layerMask and by the physics
 * layer-collision matrix relative to the explosion's own layer.
 */
using UnityEngine;

public class ExplosionDamage : MonoBehaviour {

    public DestructibleDamage explosionDamage;
    public float explosionDelay;
    public LayerMask layerMask;
    public Mode mode;

    protected Collider2D explosionArea;

    [FMODUnity.EventRef]
    public string explosionSFX = "event:/impact/attack_explo_medium";

    public enum Mode {
        OnEnable,
        Manual
    };

    void Awake ()
    {
        // Explode relies on this cached collider, so a Collider2D must sit on the same GameObject.
        explosionArea = GetComponent<Collider2D>();
    }

    void OnEnable ()
    {
        // This runs on every enable, so a pooled or reactivated instance explodes again each time.
        if (mode == Mode.OnEnable) {
            if (explosionDelay > 0.0f) {
                Invoke("Explode", explosionDelay);
            } else {
                Explode();
            }
        }
    }

    public void Explode ()
    {
        var queriesHitTriggerSave = Physics2D.queriesHitTriggers;
        // Forced on so trigger colliders are included in the overlap, then restored right after
        // the query so other physics queries keep the global setting.
        Physics2D.queriesHitTriggers = true;

        Collider2D[] results;
        int count;
        // A mask of 0 (Nothing) means the query is made without any mask.
        if (layerMask != 0)
        {
            Singleton<DamageManager>.Instance.GetOverlapAreaResults(explosionArea, layerMask, out results, out count);
        }
        else
        {
            Singleton<DamageManager>.Instance.GetOverlapAreaResults(explosionArea, out results, out count);
        }

        Physics2D.queriesHitTriggers = queriesHitTriggerSave;

        var layer = explosionArea.gameObject.layer;

        for (int i = 0; i < count; ++i)
        {
            var result = results[i];
            
            // igmore layer
            if (Physics2D.GetIgnoreLayerCollision(result.gameObject.layer, layer))
            {
                continue;
            }

            var destructible = Destructible.TryGetDestructible(result.gameObject);
            if (destructible != null)
            {
                destructible.GotTriggerin(explosionDamage);
            }
        }

        MusicManager.S.PlayShot(explosionSFX, transform.position, null);
    }

}
