/*
 * EnemyLevel subclass, not marked obsolete, that adds only fields, including two enemy showup
 * audio clips.
 */
using UnityEngine;

public class EnemyLevel1_Demo : EnemyLevel {
	float[,] wave;
	GameMessage message;
	GameObject aegisDust;

	//audio
	public AudioClip a_Enemy2Showup;
	public AudioClip a_Enemy3Showup;
}
