/*
 * Handles the plow's trigger contacts according to the other object's layer. Ground ends the plow
 * only when isDestroyByGround is set. Environment and platform objects are notified through
 * IInteractive. Traps and buildings are destroyed outright. Anything else with a Destructible
 * takes the hit and uses up one of the plow's remaining hits.
 */
using UnityEngine;

public class DestructibleWeaponSnowPlow : DestructibleWeapon {

    protected override void OnTriggerEnter2D (Collider2D collider) {
        //Collide with ground will destroy object
        GameObject go = collider.gameObject;

        if (go.layer == Layers.Ground) {
            if (isDestroyByGround) {
                HitGround(go);
            } else {
            }
        } else if (go.layer == Layers.Environment || go.layer == Layers.Platform) {
            IInteractive inter = go.GetComponent<IInteractive>();
            if (inter != null) {
                inter.GotTriggerin(this);
                PlayHitEffect(0.5f, MusicManager.S.GetImpactAttackMaterial(go.tag));
            }

            // A solid (non-trigger) environment or platform collider is treated like ground, while
            // trigger colliders on those layers only get the IInteractive call.
            if (isDestroyByGround && !collider.isTrigger)
                HitGround(go);
        } else if (go.layer == Layers.Trap) {
            Trap trap = go.GetComponent<Trap>();
            trap.GotDestroy();
        } else if (go.layer == Layers.Building) {
            DestructibleBuilding building = Destructible.TryGetDestructible(go) as DestructibleBuilding;
            building.GotDestroy();
        } else {
            Destructible dest = Destructible.TryGetDestructible(go);
            if (dest != null) {
                PlayHitEffect(0.5f, MusicManager.S.GetImpactAttackMaterial(go.tag));

                dest.GotTriggerin(this);
                if (destroyWhenHit)
                    Invoke("DestroyObject", 0.01f);
                else if (hitTimes != 0) {
                    hitTimes--;
                    if (hitTimes == 0)
                        Invoke("DestroyObject", 0.01f);
                }
            }
        }
    }
}
