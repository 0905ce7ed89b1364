/*
 * A Bart weapon that, while fully charged, asks any DestructibleEnemy it touches on the Enemy
 * layer to transform into transformObject, then does the normal weapon hit handling.
 */
using UnityEngine;

public class DestructibleWeaponBartResource : DestructibleWeaponBart {
    protected GameObject transformObject;

    protected override void OnTriggerEnter2D(Collider2D collider) {
        if (isFullCharge) {
            GameObject colObj = collider.gameObject;
            if (colObj.layer == Layers.Enemy) {
                DestructibleEnemy destructibleEnemy = Destructible.TryGetDestructible(colObj) as DestructibleEnemy;
                if (destructibleEnemy != null) {
                    destructibleEnemy.CheckTransformToResource(transformObject);
                } else {
                    Debug.LogWarning(this.name + " hit " + colObj.name + " on Enemy layer, but destructible is not on this object");
                }
            }
        }

        // Runs for every contact, charged or not, after the transform check.
        base.OnTriggerEnter2D(collider);
    }

    /// <summary>
    /// Sets the transform object to the resource that drops
    /// </summary>
    /// <param name="targetObject">The resource to transform into.</param>
    public void SetTransformObject(GameObject targetObject) {
        // If this is never called, transformObject stays null and null is what
        // CheckTransformToResource receives.
        transformObject = targetObject;
    }

}
