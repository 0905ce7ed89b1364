/*
 * An obsolete ground enemy that only declares two sound clips.
 */
using UnityEngine;

[System.Obsolete("Use EnemyGround instead")]
public class EnemyBugRolyPoly1 : EnemyGround {

	// sound
	public AudioClip s_playerDamaged;
	public AudioClip s_baseDamaged;
}
