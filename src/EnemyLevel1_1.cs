/*
 * Obsolete EnemyLevel subclass that adds fields but no methods, including an inspector array of
 * waiting ground enemies.
 */
using UnityEngine;
using Rewired;

[System.Obsolete]
public class EnemyLevel1_1 : EnemyLevel {
	float[,] wave;
	GameMessage message;
	public EnemyGround[] waitEnemies;

	GameObject aegisDust;

	//audio
	public AudioClip a_Enemy2Showup;
	public AudioClip a_Enemy3Showup;

    string[,] enemywaveDetail;
    public TextMesh timerText;
}
