/*
 * Retired hammer turret that keeps its serialized fields.
 */
using UnityEngine;

[System.Obsolete("Use TurretAuto instead")]
public class TurretHammer : Turret {
    public int bulletPerShot;
	public int turretFace;

	public float fireInterval;
}
