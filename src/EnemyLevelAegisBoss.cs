using UnityEngine;

/// <summary>
/// Boss level whose tiles are split into groups used only in tower defence or only in survival.
/// The boss attacks from the start of the run, unlocking attacks as waves start; when the waves are
/// over the survival phase begins, and beating the boss then wins the level.
/// </summary>
public class EnemyLevelAegisBoss : EnemyLevel {

	public AegisBossController aegisBossControl;
	//special tile to define when in td mode
	public GameObject tdOnlyTiles;
	public GameObject survivalOnlyTiles;

	bool _isSurvivalPhase;

	protected override void Start () {
		base.Start();
		aegisBossControl.mainDestructible.SetDeathCallback(FinishTowerDefense);
	}

	/// <summary>
	/// Joins the boss here rather than in Start, since a run can be started before the level's Start.
	/// </summary>
	public override void StartTowerDefense () {
		if (isTowerDefenseStarted) {
			return;
		}
		WaveStartedEvent += aegisBossControl.TryUnlockTDAttacks;
		base.StartTowerDefense();
		SetSurvivalTiles(false);
		aegisBossControl.StartAttacking();
	}

	/// <summary>
	/// The end of the waves starts the survival phase; the next call (the boss beaten) wins.
	/// </summary>
	public override void FinishTowerDefense () {
		if (!_isSurvivalPhase) {
			_isSurvivalPhase = true;
			SetSurvivalTiles(true);
			aegisBossControl.StartSurvivalPhase();
			return;
		}
		base.FinishTowerDefense();
	}

	protected override void StopTowerDefense () {
		base.StopTowerDefense();
		aegisBossControl.StopAttacking();
	}

	void SetSurvivalTiles (bool isSurvival) {
		tdOnlyTiles.SetActive(!isSurvival);
		survivalOnlyTiles.SetActive(isSurvival);
	}
}
