using System;
using UnityEngine;

/// <summary>
/// Weapon whose object stays alive after hits; only charging turns the aura on.
/// </summary>
public class DestructibleWeaponBart : DestructibleWeapon {
    public AddAuraTrigger addAuraTrigger;

    public override void SetChargeRate(float chargeRate, bool sweetSpot) {
        base.SetChargeRate(chargeRate, sweetSpot);

        if (addAuraTrigger != null) {
            // The aura is only active on a full charge.
            addAuraTrigger.enabled = isFullCharge;
        }
        // Each new charge re-arms a weapon that was disarmed by earlier hits.
        canAttack = true;

    }

    // Called when this hits vs or interactive stuff on the Environment Layer.
    public override void InteractEnvironmentObject() {
        // Don't call DestroyObject because we have a Mace that gets to hit things.
    }

    /// <summary>
    /// Empty on purpose, so hit counting and ground contact never remove this weapon.
    /// </summary>
    public override void DestroyObject() {
        // do nothing because we have a Mace that sticks around to hit things.
    }
}
