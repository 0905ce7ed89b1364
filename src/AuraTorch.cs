using UnityEngine;

/// <summary>
/// Component that raises the crit chance of destructibles that enter its trigger
/// </summary>
public class AuraTorch : MonoBehaviour
{

    public LayerMask targetLayers;          // Layers to augment critical attacks (e.g. players/enemies/buildings)
    public bool augmentCrit = true;         // Whether to increase crit chance of triggering Player/Building/Enemy when entering aura


    protected void OnTriggerEnter2D(Collider2D collider)
    {

        GameObject go = collider.gameObject;
        // Tests the bit for the collider's layer against targetLayers.
        if (((1 << go.layer) & targetLayers) == 0)
            return;

        var destructible = Destructible.TryGetDestructible(go) as DestructibleDamage;
        if (augmentCrit && destructible != null)
        {
            // Sets the crit chance to 100 rather than adding to it. Nothing here resets it when
            // the collider leaves.
            destructible.critChance = 100;
        }

    }

}
