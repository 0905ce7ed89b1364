using UnityEngine;
using Xunit;

/// <summary>J12: a boss level runs its boss through its states as its waves bring it in.</summary>
public class BossTests : GameTest {
    /// <summary>The spider boss prefab: animator, two weak points, the egg it hatches and where.</summary>
    static GameObject SpiderBoss(GameObject egg) {
        GameObject go = TdLevel.Prefab("SpiderBoss", typeof(Animator));
        SpiderBossController boss = go.AddComponent<SpiderBossController>();
        boss.animator = go.GetComponent<Animator>();
        boss.weakPointParent = new GameObject("WeakPoints");
        boss.weakPointParent.transform.SetParent(go.transform, false);
        for (int i = 0; i < 2; i++) {
            GameObject wp = new GameObject("WeakPoint" + i, typeof(BoxCollider2D));
            wp.transform.SetParent(boss.weakPointParent.transform, false);
            wp.AddComponent<Health>().maxHP = 2;
            DestructibleHealth d = wp.AddComponent<DestructibleHealth>();
            d.health = wp.GetComponent<Health>();
            d.collidableSubobjects = new CollisionRelay[0];
        }
        boss.eggPrefab = egg;
        boss.spawnEggPoint = new GameObject("EggPoint").transform;
        boss.spawnEggPoint.SetParent(go.transform, false);
        boss.spawnEggPoint.localPosition = new Vector3(-1f, 0f, 0f);
        boss.moveSpeed = 2f;
        return go;
    }

    [Fact]
    public void ASpiderBossWaveRisesHatchesUntilItsWeakPointsFallThenSinksAndTheLevelIsWon() {
        EnemyLevelSpiderBoss level = TdLevel.Boot<EnemyLevelSpiderBoss>(TDModes.TRIGGER, 1, l => {
            l.hidePoint = new GameObject("HidePoint").transform;
            l.hidePoint.position = new Vector3(0f, -6f, 0f);
            GameObject soldier = TdLevel.Soldier();
            TdLevel.BurstEnemies(SpiderBoss(soldier), soldier);
        });
        Engine.RunFrames(2);
        EnemyLevelManager.S.StartTowerDefense(0);
        Engine.RunFrames(1);
        SpiderBossController boss = Object.FindObjectOfType<SpiderBossController>();
        Assert.Equal(1, level.GetActiveSpiderBossCount());
        Assert.Equal(new Vector2(TdLevel.SpawnX, -6f), (Vector2)boss.transform.position);   // below its spawn point

        Engine.RunFrames(185);                  // rises 6 units at 2 a second, then hatches
        Assert.Equal(0f, boss.transform.position.y, 2);
        Assert.True(boss.animator.GetBool("Spawning"));
        boss.SendMessage("SpawnEggEvent");      // the hatch animation's event
        Engine.RunFrames(1);
        Enemy hatched = TdLevel.Enemies().Find(e => e.transform.position.x == TdLevel.SpawnX - 1f);
        Assert.NotNull(hatched);
        Assert.Equal(Directions.RIGHT, hatched.direction);

        foreach (DestructibleHealth weakPoint in boss.weakPointParent.GetComponentsInChildren<DestructibleHealth>()) {
            weakPoint.TakeDamage(2);
        }
        Engine.RunFrames(2);
        Assert.False(boss.animator.GetBool("Spawning"));
        Engine.RunFrames(185);                  // sinks back out of sight
        Assert.True(boss == null);
        Assert.Equal(0, level.GetActiveSpiderBossCount());

        TdLevel.KillAll();
        Engine.RunFrames(3);
        Assert.Equal(EndGameType.Win, GameManager.S.GetEndGameResult());
    }
}
