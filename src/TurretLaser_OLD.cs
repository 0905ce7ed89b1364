/*
 * An empty Turret subclass that inherits all behaviour unchanged.
 */
using UnityEngine;

public class TurretLaser_OLD: Turret {
}
