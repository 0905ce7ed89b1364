/*
 * Obsolete HeroKobo subclass that only holds copter tuning fields and its own static S.
 */
using UnityEngine;

[System.Obsolete]
public class HeroKoboCopter : HeroKobo {

	public static HeroKobo S;

	public ParticleSystem flameParticle;
	public Vector2 decreaseVelocity;
	public bool fullRotate;
	public GameObject Projectile_Copter;
	public float startForce = 5f;
	public float maxForce = 10f;

}
