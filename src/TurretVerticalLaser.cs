/*
 * Retired vertical laser that keeps one serialized anchor.
 */
using UnityEngine;

[System.Obsolete("Use Turret instead")]
public class TurretVerticalLaser: Turret {
    public Transform fireanchorBottom;
}
