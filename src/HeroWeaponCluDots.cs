/*
 * An obsolete projectile weapon holding charge settings and a firing flag, with no behavior.
 */
using UnityEngine;

[System.Obsolete("Do not use")]
public class HeroWeaponCluDots : HeroWeaponProjectile {
    public float fullchargeBulletSpeed;
    public float fullchargeBulletExistTime;
    public bool firing;
}
