/*
 * Trigger that passes player weapons entering it to the splitter trap set by SetTrapSplitter,
 * which must run before any entry: projectiles by component, other destructible weapons by
 * collider.
 */
using UnityEngine;

public class ProjectileSplitter : MonoBehaviour 
{
    protected TrapSplitter trapSplitter;

    public void SetTrapSplitter(TrapSplitter trapSplitter) 
    {
        this.trapSplitter = trapSplitter;
    }

    void OnTriggerEnter2D(Collider2D other) 
    {
        GameObject go = other.gameObject;
        if (go.layer == Layers.PlayerWeapon) {
            Projectile projectile = go.GetComponent<Projectile>();
            if (projectile != null) {
                trapSplitter.OnProjectileEnter(projectile);
            } else {
                // Reached only without a Projectile component, so no object is reported both ways.
                DestructibleWeapon weapon = Destructible.TryGetDestructible(other.gameObject) as DestructibleWeapon;
                if (weapon != null) {
                    trapSplitter.OnDestructibleWeaponEnter(other);
                }
            }
        }
    }
}
