/*
 * Retired catapult turret keeping serialized fields and adding no behaviour.
 */
using UnityEngine;

[System.Obsolete("Use Turret instead")]
public class TurretCatapult : Turret {

	public float grenadeExistTime = 1f;
    public float hitTargetTime = 1f;
	public Transform defaultTarget;
	public Collider2D viewfield;
}
