/*
 * An obsolete ground enemy type that declares shield, spawn and sound fields but has no behaviour
 * of its own.
 */
using UnityEngine;

[System.Obsolete]
public class EnemyBugPokiRock : EnemyGround {

	public GameObject boulderShield;
	private float originalSpeed;

	public GameObject SpawnObject;
	protected GameObject createObject;

	// sound
	public AudioClip s_playerDamaged;
	public AudioClip s_baseDamaged;
}
