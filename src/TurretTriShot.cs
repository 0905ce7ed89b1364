/*
 * Retired three-way turret that keeps its serialized angles.
 */
using UnityEngine;

[System.Obsolete("Use TurretAuto instead")]
public class TurretTriShot : Turret {
	public int bulletPerShot;
	public float fireInterval;
	
	public float[] bulletAngels = {0f, 30f, 330f};
}
