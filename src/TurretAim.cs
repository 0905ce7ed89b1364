/*
 * Retired aiming turret that keeps only serialized fields and adds no behaviour.
 */
using UnityEngine;

[System.Obsolete("Use TriggeredControlTurret with TurretControl instead")]
public class TurretAim: Turret {
    public Transform aimmingPart;

    public int bulletPerShot = 0;
	public float fireInterval = 0;
	
	float localFireRate=0; 
}
