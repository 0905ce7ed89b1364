/*
 * Obsolete hero subclass holding only a static S field and two GameObject references.
 */
using UnityEngine;

[System.Obsolete]
public class HeroSK : Hero {
    public static HeroSK S;
    public GameObject Projectile_SK;
    public GameObject SK_DownAttackWeapon;
}
