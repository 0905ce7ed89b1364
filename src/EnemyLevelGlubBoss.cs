/*
 * Level that passes its total time to the Glub boss at Start, then tells the boss to start once
 * tower defence starts.
 */
using UnityEngine;

public class EnemyLevelGlubBoss : EnemyLevel {

	public GlubBossController glubBoss;

	// Use this for initialization
	protected override void Start () {
		base.Start();

		glubBoss.Initial( totalTime );
	}

	public override void StartTowerDefense() {
		base.StartTowerDefense();

		glubBoss.StartTD();
	}
}
