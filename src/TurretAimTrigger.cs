/*
 * Retired trigger that only holds a reference to a TurretAim.
 */
using UnityEngine;

[System.Obsolete("Use TriggeredControlTurret with TurretControl instead")]
public class TurretAimTrigger: TriggeredObject {
    public TurretAim aimTurret;
}
