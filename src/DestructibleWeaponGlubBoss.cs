/*
 * Hits like a normal weapon, then calls EatHoverCraft on the boss when the touched collider is
 * named vulnerablePart.
 */
using UnityEngine;

public class DestructibleWeaponGlubBoss : DestructibleWeapon {
    public GlubBossController glubglubBoss;

    protected override void OnTriggerEnter2D(Collider2D collider) {
        base.OnTriggerEnter2D(collider);
        if (collider.name == "vulnerablePart") {
            glubglubBoss.EatHoverCraft();
        }
    }
}
