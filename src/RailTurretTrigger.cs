/*
 * Obsolete triggered object holding only rail turret settings: facing, charge visuals, bullet
 * prefab, speed, lifetime, offset and charge limits.
 */
using UnityEngine;

[System.Obsolete]
public class RailTurretTrigger : TriggeredObject {
    public Directions toward;
    public GameObject chargingParticle;
    public Color chargeColor;

    public GameObject weaponbullet;
    public float bulletSpeed;
    public float bulletExistTime;
    public Vector3 bulletLocation;

    public float maxChargeTime = 3f;
    public float maxParticleEnergy = 2f;
}
