/*
 * Obsolete EnemyLevel subclass that adds fields, such as wave grids, audio clips and a timer text,
 * but no methods.
 */
using UnityEngine;
using Rewired;

[System.Obsolete]
public class EnemyLevel1 : EnemyLevel {
	float[,] wave;
	GameMessage message;
	GameObject aegisDust;

	//audio
	public AudioClip a_Enemy2Showup;
	public AudioClip a_Enemy3Showup;

    string[,] enemywaveDetail;
    public TextMesh timerText;

}
