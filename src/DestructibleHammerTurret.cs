/*
 * Obsolete building subclass that only adds a die collider and a hammer turret reference.
 */
using UnityEngine;
[System.Obsolete("Use DestructibleBuilding instead")]
public class DestructibleHammerTurret : DestructibleBuilding {
    public BoxCollider2D dieCollider;
    public TurretHammer turret;
}
