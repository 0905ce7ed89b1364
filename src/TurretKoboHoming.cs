/*
 * Retired homing turret that keeps its serialized fields.
 */
using UnityEngine;

[System.Obsolete("Use TurretAuto instead")]
public class TurretKoboHoming : Turret {
    public int bulletPerShot;
	public float fireInterval;
	public Transform fireAnchorBottom;
}
