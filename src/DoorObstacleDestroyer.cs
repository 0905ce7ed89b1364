/*
 * Trigger collider that breaks what a moving door runs into: traps are destroyed outright, and
 * other destructibles take a hit whose damage depends on whether it struck the player.
 */
using UnityEngine;

public class DoorObstacleDestroyer : DestructibleDamage
{
    public LayerMask interactiveLayer;
    public int attackDamagetoPlayer = 1;
    protected bool lastHitPlayer;

    protected override void OnTriggerEnter2D(Collider2D collider)
    {
        GameObject go = collider.gameObject;
        if (((1 << go.layer) & interactiveLayer) != 0)
        {
            if (go.layer == Layers.Trap)
            {
                Trap trap = go.GetComponent<Trap>();
                trap.GotDestroy();
            }
            else
            {
                var destructible = Destructible.TryGetDestructible(go);
                if (destructible != null)
                {
                    // Set before GotTriggerin, so GetDamage reports the right amount if it is
                    // called during the hit.
                    lastHitPlayer = go.layer == Layers.Player;
                    destructible.GotTriggerin(this);
                }
            }
        }
    }

    public override int GetDamage()
    {
        return lastHitPlayer ? attackDamagetoPlayer : attackDamage;
    }
}
