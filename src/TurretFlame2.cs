/*
 * Retired flame turret that keeps one serialized field.
 */
using UnityEngine;

[System.Obsolete("Use TurretAuto instead")]
public class TurretFlame2 : Turret {
    public int realBulletPerShot = 5;
}
