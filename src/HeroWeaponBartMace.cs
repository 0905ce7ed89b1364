/*
 * Adds tornado tuning fields to the hammer weapon, which keeps all its firing behaviour unchanged.
 */
using UnityEngine;

[System.Obsolete("Use HeroWeaponBartHammer + BartHammerTornado instead")]
public class HeroWeaponBartMace : HeroWeaponBartHammer
{
	public GameObject tornado;
	public Vector3 tornadoOffset = new Vector3(0,-1.5f,0);
	public float tornadoSpeed = 15.0f;
	public float tornadoExistRate = 0.5f;
	public int tornadoDamage = 3;
	public float tornadoStartDelay = 0.35f;
}
