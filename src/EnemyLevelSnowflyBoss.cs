/*
 * Obsolete level that adds only a Snowfly boss controller reference and no behaviour.
 */
using UnityEngine;

[System.Obsolete]
public class EnemyLevelSnowflyBoss : EnemyLevel {

	public SnowflyBossController snowflyBoss;
}
