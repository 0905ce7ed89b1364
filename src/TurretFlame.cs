/*
 * Retired flame turret that keeps its serialized burst fields.
 */
using UnityEngine;

[System.Obsolete("Use TurretFlameThrower instead")]
public class TurretFlame: Turret {
    public int bulletPerShot;
	public float fireInterval;
}
