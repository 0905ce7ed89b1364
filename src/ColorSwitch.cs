using UnityEngine;

/// <summary>
/// Switch pressed by a hit whose weapon color matches colorType.
/// </summary>
public class ColorSwitch : SinkSwitch
{
    public EquipmentColor.ColorType colorType = EquipmentColor.ColorType.Gray;
    [Tooltip("Optional: subobject on the Enemy layer that allows a turret's Viewfield to detect it and fire at it")]
    public Transform turretTarget;
    [Tooltip("Activated by projectiles originating from turrets only. Not activated by character weapons.")]
    public bool turretProjectilesOnly = true;

    protected void OnTriggerEnter2D(Collider2D collider)
    {
        // Once triggered, further hits are ignored.
        if (isBeenTriggered)
            return;

        GameObject go = collider.gameObject;
        // Layer bit test: layer 8 matches when bit 1<<8 of interactiveLayer is set.
        if (((1 << go.layer) & interactiveLayer) != 0)
        {
            // check to see if the weapon color type matches
            var weapon = go.GetComponentInChildren<DestructibleWeapon>();
            var weaponColor = weapon != null ? weapon._equipmentColor : null;
            if (weaponColor == null || !weaponColor.Matches(colorType))
                return;

            // if we're turretProjectilesOnly, we still need to check if the projectile came from a turret
            if (turretProjectilesOnly)
            {
                var projectile = go.GetComponent<Projectile>();
                if (projectile == null || !(projectile.source is Turret))
                    return;
            }

            // if we have a turret target, destruct it
            if (turretTarget != null)
            {
                StartCoroutine(Destructible.DoDestroy(turretTarget));
                // Nulled so the target is destroyed only once.
                turretTarget = null;
            }

            // activate the switch
            ActivateSwitch();
        }
    }
}
