using System.Collections.Generic;
using UnityEngine;

public class EnemyLevelSpiderBoss : EnemyLevel
{
    public Transform hidePoint;
    private List<SpiderBossController> _activeSpiderBosses = new List<SpiderBossController>(); // These things will be around for a long time, thats why we'll track them

    /// <summary>
    /// Spawns through the base rules, then registers any spawned spider boss so the level can count
    /// the ones still active.
    /// </summary>
    protected override GameObject TryGenerateWaveEnemy(WaveSpawnInfo currentWaveInfo)
    {
        // Boss wave enemies have somewhat special logic
        var newEnemy = base.TryGenerateWaveEnemy(currentWaveInfo);

        // The base call can return null when no enemy is spawned, and non-boss enemies pass
        // through untouched.
        if (newEnemy != null)
        {
            var spiderBoss = newEnemy.GetComponent<SpiderBossController>();
            if (spiderBoss != null)
            {
                _activeSpiderBosses.Add(spiderBoss);
                // Throws KeyNotFoundException if the wave names a spawn point missing from
                // spawnPointDic.
                var spawnPoint = spawnPointDic[currentWaveInfo.spawnPointName].transform;
                spiderBoss.Init(this, OnBossMoveBack, hidePoint.position.y, spawnPoint);    // We need to know when the boss has finished and returned home
            }
        }

        return newEnemy;
    }

    // Keep track of the spider bosses
    private void OnBossMoveBack(SpiderBossController bossToRemove)
    {
        // Also drops entries whose objects were destroyed, which compare equal to null in Unity,
        // so the count cannot stay above zero.
        _activeSpiderBosses.RemoveAll(boss => boss == null || boss == bossToRemove);
        if (_activeSpiderBosses.Count == 0)
        {
            // Equal counts mean the normal wave has finished spawning as well.
            if (spawnCounter == waveEnemyAmount)
                GUIDebugMenuManager.LogColor("green", $"All spider bosses defeated for wave {waveIndex}");
            else
                GUIDebugMenuManager.LogColor("green", $"All spider bosses defeated for wave {waveIndex}. Still spawning normal wave enemies, {waveEnemyAmount - spawnCounter} remaining.");
        }
    }

    /// <summary>
    /// Count of spider bosses spawned and not yet reported back.
    /// </summary>
    public int GetActiveSpiderBossCount() {
        return _activeSpiderBosses.Count;
    }
}
