using UnityEngine;

/// <summary>
/// Boss level whose tiles are split into groups used only in tower defence or only in survival.
/// </summary>
public class EnemyLevelAegisBoss : EnemyLevel {

	public AegisBossController aegisBossControl;
	//special tile to define when in td mode
	public GameObject tdOnlyTiles;
	public GameObject survivalOnlyTiles;
}
