/*
 * Retired infantry turret that keeps its serialized fields.
 */
using UnityEngine;

[System.Obsolete("Use TurretAuto instead")]
public class TurretInfantry : Turret {
    public int bulletPerShot;
	public float fireInterval;
    public float[] bulletYOffset = new float[2]{ 0f, 0.3f };
}
