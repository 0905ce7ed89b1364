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

    [Fact]
    public void TheGlubBossCrossesOverTheRunsPlannedTimeThrowingAtTheHeroesAndIsKnockedBackByDamage() {
        GlubBossController boss = null;
        EnemyLevelGlubBoss level = TdLevel.Play<EnemyLevelGlubBoss>(TDModes.TIMED, 1, l => {
            GameObject pivot = TdLevel.Part("GlubPivot", l.gameObject);
            GameObject body = TdLevel.Part("Glub", pivot, typeof(BoxCollider2D), typeof(SpriteRenderer));
            body.AddComponent<Health>().maxHP = 500;
            DestructibleEnemyGlubBoss destructible = body.AddComponent<DestructibleEnemyGlubBoss>();
            destructible.health = body.GetComponent<Health>();
            destructible.collidableSubobjects = new CollisionRelay[0];
            destructible.bodyCollisions = new System.Collections.Generic.List<CollisionRelay>();
            boss = body.AddComponent<GlubBossController>();
            destructible.glubglubBoss = boss;
            boss.startTransform = TdLevel.Part("Start", l.gameObject).transform;
            boss.endTransform = TdLevel.Part("End", l.gameObject).transform;
            boss.endTransform.position = new Vector3(10f, 0f, 0f);
            boss.attackAnchor = body.transform;
            boss.glubglub = TdLevel.Prefab("GlubGlub", typeof(Rigidbody2D));
            boss.attackFrequency = 1f;
            boss.hitTargetTime = 1f;
            boss.knockbackDistance = 2f;
            boss.knockbackTime = 0.5f;
            l.glubBoss = boss;
        });
        Transform pivotT = boss.transform.parent;
        EnemyLevelManager.S.StartTowerDefense(0);   // the run plans 5 s: a 2 s player phase and a 3 s wave
        Engine.RunFrames(150);
        Assert.Equal(5f, pivotT.position.x, 0);
        Rigidbody2D[] throws = System.Array.FindAll(Object.FindObjectsOfType<Rigidbody2D>(), b => b.name.StartsWith("GlubGlub"));
        Assert.Equal(2, throws.Length);
        Assert.True(throws[0].velocity.x < 0);          // at Clu, who stands at x 0

        boss.GetComponent<DestructibleEnemyGlubBoss>().TakeDamage(100);
        Engine.RunFrames(30);
        Assert.Equal(3f, pivotT.position.x, 0);
        Engine.RunFrames(180);
        Assert.Equal(10f, pivotT.position.x, 0);     // at its end point when the run's time is up
    }
}
