using System;
using UnityEngine;

// Use to manage kickstarter enemy events (separtes out different logic/flags
// so doesn't bloat enemy object).
public class KickstarterEnemy : MonoBehaviour {
  public Enemy enemy;
  public StatName statName;

  // Amount awarded when this enemy is defeated.
  public int rpRewardAmount = 10;

  void Start() {
    // In-game only.
    if (EnemyLevelManager.S == null) {
      return;
    }

    enemy.EnemyDiedEvent += OnEnemyDied;

    Level level = LevelManager.S.level;
    // The object must be listed in the level's one-time objects, or it errors.
    if (Array.IndexOf(level.areaOneTimeObject, gameObject) < 0) {
      Debug.LogError(name + " must be added to Level.areaOneTimeObject");
    }
  }

  private void OnEnemyDied(GameObject ignore) {
    AreaOneTimeObject areaSingleton = GetComponent<AreaOneTimeObject>();
    // Marks the one-time object as triggered, then grants RP, stores the temp data and records the
    // metric.
    areaSingleton.GotTriggered();

    GameManager.S.AddResourceAmount(ResourceTypes.RP, rpRewardAmount);

    DataManager.Instance.SetTmpData();

    Singleton<MetricsManager>.Instance.OnKickstarterEnemyDefeated(statName);
  }

}
