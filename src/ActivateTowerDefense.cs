/*
 * When activated, asks the current enemy level to try starting its next wave.
 */
using UnityEngine;

public class ActivateTowerDefense : ActiveObject {

  public override void ActiveTrigger() {
    EnemyLevel enemyLevel = EnemyLevelManager.S.enemyLevel;
    enemyLevel.TryStartNextWave();
  }

}
