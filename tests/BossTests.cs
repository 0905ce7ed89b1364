/*
 * Each test builds a boss level in code. A set-up lambda passed to TdLevel.Boot or TdLevel.Play
 * wires the boss's components and fields by hand, StartTowerDefense starts a wave, and
 * Engine.RunFrames advances time. Animation events the bosses wait for are sent with SendMessage,
 * and weak points or heads are hurt by calling TakeDamage directly. The assertions then read
 * positions, animator flags, spawned objects and the game's end result, so the frame counts
 * between steps are part of what each test checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>A boss level runs its boss through its states as its waves bring it in; the Glub and roly-poly bosses' attacks.</summary>
public class BossTests : GameTest {
    /// <summary>The spider boss prefab: animator, two weak points, the egg it hatches and where.</summary>
    static GameObject SpiderBoss(GameObject egg) {
        GameObject go = TdLevel.Prefab("SpiderBoss", typeof(Animator));
        SpiderBossController boss = go.AddComponent<SpiderBossController>();
        boss.animator = go.GetComponent<Animator>();
        boss.weakPointParent = TdLevel.Part("WeakPoints", go);
        // Two weak points of 2 HP each; the test deals exactly 2 to each, so every weak point
        // falls with one call.
        for (int i = 0; i < 2; i++) {
            GameObject wp = TdLevel.Part("WeakPoint" + i, boss.weakPointParent, typeof(BoxCollider2D));
            wp.AddComponent<Health>().maxHP = 2;
            DestructibleHealth d = wp.AddComponent<DestructibleHealth>();
            d.health = wp.GetComponent<Health>();
            d.collidableSubobjects = new CollisionRelay[0];
        }
        boss.eggPrefab = egg;
        boss.spawnEggPoint = TdLevel.Part("EggPoint", go).transform;
        // The egg point sits one unit left of the boss, so the hatched enemy appears at SpawnX -
        // 1, which is how the test finds it.
        boss.spawnEggPoint.localPosition = new Vector3(-1f, 0f, 0f);
        // At 2 units a second the 6-unit rise from the hide point to y 0 takes 3 seconds; the 185
        // frames run after the wave starts must cover it.
        boss.moveSpeed = 2f;
        return go;
    }

    [Fact]
    public void ASpiderBossWaveRisesHatchesUntilItsWeakPointsFallThenSinksAndTheLevelIsWon() {
        EnemyLevelSpiderBoss level = TdLevel.Boot<EnemyLevelSpiderBoss>(TDModes.TRIGGER, 1, l => {
            // The hide point's y of -6 is the height the boss starts at, as asserted right after
            // its wave brings it in.
            l.hidePoint = new GameObject("HidePoint").transform;
            l.hidePoint.position = new Vector3(0f, -6f, 0f);
            TdLevel.BurstEnemies(SpiderBoss(TdLevel.Soldier()));
        });
        Engine.RunFrames(2);
        EnemyLevelManager.S.StartTowerDefense(0);
        Engine.RunFrames(1);
        // The wave instantiates the boss, so the test looks it up by type rather than holding the
        // prefab.
        SpiderBossController boss = UnityEngine.Object.FindObjectOfType<SpiderBossController>();
        Assert.Equal(1, level.GetActiveSpiderBossCount());
        Assert.Equal(new Vector2(TdLevel.SpawnX, -6f), (Vector2)boss.transform.position);   // below its spawn point

        Engine.RunFrames(185);                  // rises 6 units at 2 a second, then hatches
        Assert.Equal(0f, boss.transform.position.y, 2);
        Assert.True(boss.animator.GetBool("Spawning"));
        boss.SendMessage("SpawnEggEvent");      // the hatch animation's event
        Engine.RunFrames(1);
        // The x compared exactly is the boss's SpawnX plus the egg point's local -1.
        Enemy hatched = TdLevel.Enemies().Find(e => e.transform.position.x == TdLevel.SpawnX - 1f);
        Assert.NotNull(hatched);
        Assert.Equal(Directions.RIGHT, hatched.direction);

        // Once both weak points have fallen, two frames are enough for the boss to leave its
        // Spawning state.
        foreach (DestructibleHealth weakPoint in boss.weakPointParent.GetComponentsInChildren<DestructibleHealth>()) {
            weakPoint.TakeDamage(2);
        }
        Engine.RunFrames(2);
        Assert.False(boss.animator.GetBool("Spawning"));
        Engine.RunFrames(185);                  // sinks back out of sight
        // Unity's overloaded == treats a destroyed object as null, whereas Assert.Null would check
        // only the C# reference.
        Assert.True(boss == null);
        Assert.Equal(0, level.GetActiveSpiderBossCount());

        // The hatched soldier outlives the boss; the Win result is expected only after the
        // remaining enemies are killed and three more frames run.
        TdLevel.KillAll();
        Engine.RunFrames(3);
        Assert.Equal(EndGameType.Win, GameManager.S.GetEndGameResult());
    }

    [Fact]
    public void TheGlubBossCrossesOverTheRunsPlannedTimeThrowingAtTheHeroesAndIsKnockedBackByDamage() {
        // The lambda assigns this variable when Play runs the set-up, so it is null until then.
        GlubBossController boss = null;
        TdLevel.Play<EnemyLevelGlubBoss>(TDModes.TIMED, 1, l => {
            // The body hangs under a pivot, and the test measures the boss's travel on that
            // parent, not on the body.
            GameObject pivot = TdLevel.Part("GlubPivot", l.gameObject);
            GameObject body = TdLevel.Part("Glub", pivot, typeof(BoxCollider2D), typeof(SpriteRenderer));
            // 500 HP is far more than the 100 damage dealt later, so the hit knocks the boss back
            // without killing it.
            body.AddComponent<Health>().maxHP = 500;
            DestructibleEnemyGlubBoss destructible = body.AddComponent<DestructibleEnemyGlubBoss>();
            destructible.health = body.GetComponent<Health>();
            destructible.collidableSubobjects = new CollisionRelay[0];
            destructible.bodyCollisions = new List<CollisionRelay>();
            boss = body.AddComponent<GlubBossController>();
            destructible.glubglubBoss = boss;
            boss.startTransform = TdLevel.Part("Start", l.gameObject).transform;
            boss.endTransform = TdLevel.Part("End", l.gameObject).transform;
            // The path runs from the Start part to x 10. At x 5 after 150 frames, the boss is
            // halfway across.
            boss.endTransform.position = new Vector3(10f, 0f, 0f);
            boss.attackAnchor = body.transform;
            boss.glubglub = TdLevel.Prefab("GlubGlub", typeof(Rigidbody2D));
            boss.attackFrequency = 1f;
            boss.hitTargetTime = 1f;
            // A 2-unit knockback over 0.5 s explains why the pivot is expected near 3 thirty
            // frames after the hit at about 5.
            boss.knockbackDistance = 2f;
            boss.knockbackTime = 0.5f;
            l.glubBoss = boss;
        });
        Transform pivotT = boss.transform.parent;
        EnemyLevelManager.S.StartTowerDefense(0);   // the run plans 5 s: a 2 s player phase and a 3 s wave
        Engine.RunFrames(150);
        // Precision 0 rounds both values to whole units, so any x that rounds to 5 passes.
        Assert.Equal(5f, pivotT.position.x, 0);
        // Copies made from the prefab carry its name plus a suffix, so StartsWith matches the
        // thrown glubs and not the prefab's own.
        Rigidbody2D[] throws = Array.FindAll(UnityEngine.Object.FindObjectsOfType<Rigidbody2D>(), b => b.name.StartsWith("GlubGlub"));
        Assert.Equal(2, throws.Length);
        Assert.True(throws[0].velocity.x < 0);          // at Clu, who stands at x 0

        boss.GetComponent<DestructibleEnemyGlubBoss>().TakeDamage(100);
        Engine.RunFrames(30);
        Assert.Equal(3f, pivotT.position.x, 0);
        Engine.RunFrames(180);
        Assert.Equal(10f, pivotT.position.x, 0);     // at its end point when the run's time is up
    }

    /// <summary>The roly-poly boss prefab as a ground enemy: body, foot, front and rear view fields, the minion it spits and where.</summary>
    static GameObject RolyPolyBoss(GameObject minion) {
        GameObject go = TdLevel.Prefab("RolyPolyBoss", typeof(Rigidbody2D), typeof(Animator), typeof(SpriteRenderer), typeof(BoxCollider2D));
        // On the Enemy layer, and with a 50 HP destructible of its own.
        go.layer = Layers.Enemy;
        go.AddComponent<Health>().maxHP = 50;
        DestructibleEnemy destructible = go.AddComponent<DestructibleEnemy>();
        destructible.health = go.GetComponent<Health>();
        destructible.collidableSubobjects = new CollisionRelay[0];
        destructible.bodyCollisions = new List<CollisionRelay>();
        // The foot sits half a unit below the body; the test later sends it a ground contact at
        // that height.
        TdLevel.Part("Foot", go, typeof(CircleCollider2D)).transform.localPosition = new Vector3(0f, -0.5f, 0f);
        EnemyBugRolyPolyBoss boss = go.AddComponent<EnemyBugRolyPolyBoss>();
        boss.stickBodies = new Transform[0];
        boss.frontViewField = ViewField(go, 2f);
        boss.rearViewField = ViewField(go, -2f);
        boss.minionPrefab = minion;
        boss.spawnAnchor = go.transform;
        // The cap of 2 minions and 1 s cooldown are what the three spit attempts below run
        // against.
        boss.maxMinions = 2;
        boss.spawnCooldown = 1f;
        return go;
    }

    /// <summary>
    /// Names the part by the sign of x. The box is a 3 by 2 trigger, and its mask 1 &lt;&lt;
    /// Layers.Player makes only heroes count as targets.
    /// </summary>
    static ViewField ViewField(GameObject enemy, float x) {
        GameObject go = TdLevel.Part(x > 0 ? "FrontView" : "RearView", enemy, typeof(BoxCollider2D));
        go.transform.localPosition = new Vector3(x, 0f, 0f);
        go.GetComponent<BoxCollider2D>().size = new Vector2(3f, 2f);
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        ViewField field = go.AddComponent<ViewField>();
        field.whatIsTarget = 1 << Layers.Player;
        return field;
    }

    [Fact]
    public void TheRolyPolyBossStopsToSpitMinionsAtAHeroInFrontUpToItsCap() {
        TdLevel.Boot<EnemyLevel>(TDModes.TRIGGER, 1, l => {
            GameObject ground = TdLevel.Part("Ground", l.gameObject, typeof(BoxCollider2D));
            ground.layer = Layers.Ground;
            ground.transform.position = new Vector3(0f, -1f, 0f);
            // A 60-wide, 1-tall box centred at y -1 has its top at y -0.5, where the hand-made
            // contact below is placed.
            ground.GetComponent<BoxCollider2D>().size = new Vector2(60f, 1f);
            TdLevel.BurstEnemies(RolyPolyBoss(TdLevel.Soldier()));
        });
        Engine.RunFrames(2);
        EnemyLevelManager.S.StartTowerDefense(0);
        Engine.RunFrames(2);
        EnemyBugRolyPolyBoss boss = UnityEngine.Object.FindObjectOfType<EnemyBugRolyPolyBoss>();
        Assert.Equal(Directions.LEFT, boss.direction);
        Collider2D foot = boss.transform.Find("Foot").GetComponent<Collider2D>();
        Collider2D ground = GameObject.Find("Ground").GetComponent<Collider2D>();
        // No physics is stepped here, so the foot's collision with the ground is built and
        // delivered by hand, with an upward normal at the ground's top.
        foot.SendMessage("OnCollisionEnter2D", new Collision2D(ground, foot, new ContactPoint2D(new Vector2(TdLevel.SpawnX, -0.5f), Vector2.up, ground, foot)));
        Engine.RunFrames(2);
        Assert.True(boss.grounded);
        Assert.False(boss.IsAttacking());

        TdLevel.Hero(TdLevel.SpawnX - 2f);     // a hero in front of it
        Engine.RunFrames(3);
        Assert.True(boss.IsAttacking());
        Assert.True(boss.isStopMovement);
        // The loop stops early once the boss stops attacking; three tries against a cap of two
        // show that the cap holds.
        for (int i = 0; i < 3 && boss.IsAttacking(); i++) {
            boss.SendMessage("MinionSpawn");    // the Spawn clip's events
            boss.SendMessage("FinishAttack");
            Engine.RunFrames(65);               // the cooldown, then again while the hero is in sight
        }
        Enemy[] minions = Array.FindAll(UnityEngine.Object.FindObjectsOfType<Enemy>(), e => e.name.EndsWith("(Clone)"));   // a wave's spawns take the prefab's name
        Assert.Equal(2, minions.Length);
        // Minions the boss spits are marked as tower-defense spawns, like a wave's enemies.
        Assert.True(minions[0].isSpawnedForTD);
        Assert.Equal(Directions.LEFT, minions[1].direction);
        Assert.False(boss.IsAttacking());      // at its cap of two minions
    }

    /// <summary>The Aegis boss as its scene holds it: head (health, collider, tint), eye lasers, arms with platforms, glub launcher, health bar.</summary>
    static AegisBossController AegisBoss(GameObject level, GameObject glub) {
        GameObject go = TdLevel.Part("Aegis", level, typeof(BoxCollider2D), typeof(SpriteRenderer), typeof(Animator));
        // The head starts at (0, 5).
        go.transform.position = new Vector3(0f, 5f, 0f);
        AegisBossController boss = go.AddComponent<AegisBossController>();
        boss.headCollider = go.GetComponent<BoxCollider2D>();
        boss.tempHeadDamageIndicator = go.GetComponent<SpriteRenderer>();
        // The Health added here keeps its default maxHP; the test later deals exactly that much to
        // end the fight.
        boss.mainDestructible = go.AddComponent<DestructibleHealth>();
        boss.mainDestructible.health = go.AddComponent<Health>();
        boss.mainDestructible.collidableSubobjects = new CollisionRelay[0];
        boss.eyeLaserLeft = TdLevel.Part("EyeLaserL", go);
        boss.eyeLaserRight = TdLevel.Part("EyeLaserR", go);
        // The lasers turn on when wave index 1 starts, so they are still off before the first
        // wave.
        boss.eyeLasersEnabledWave = 1;
        boss.delayBetweenAttacks = 1f;
        boss.healthBarPrefab = TdLevel.Prefab("BossHealthBar", typeof(TextMesh));
        HealthBarUI bar = boss.healthBarPrefab.AddComponent<HealthBarUI>();
        bar.progressText = bar.GetComponent<TextMesh>();
        bar.barFill = TdLevel.Part("Fill", bar.gameObject).transform;
        // The arms share the head's Animator; the test reads isSurvivalMode from it once the waves
        // are over.
        AegisBossArmControl arms = boss.armControl = go.AddComponent<AegisBossArmControl>();
        arms.bossControl = boss;
        arms.animator = go.GetComponent<Animator>();
        arms.rightArmTrigger = TdLevel.Part("RightArm", go, typeof(BoxCollider2D)).GetComponent<Collider2D>();
        arms.leftArmTrigger = TdLevel.Part("LeftArm", go, typeof(BoxCollider2D)).GetComponent<Collider2D>();
        arms.rightArmPlatform = TdLevel.Part("RightPlatform", go);
        arms.leftArmPlatform = TdLevel.Part("LeftPlatform", go);
        AegisBossGlubControl glubs = boss.glubControl = go.AddComponent<AegisBossGlubControl>();
        glubs.bossControl = boss;
        glubs.projectileSpawnPoint = go.transform;
        glubs.glubMissile = TdLevel.Prefab("GlubMissile");
        // The chained assignment gives both glub volleys the same settings: the given glub as
        // prefab and a projectile speed of 20.
        glubs.spawnGlubGlub1Params = glubs.spawnGlubGlub2Params = new AegisBossGlubControl.GlubGlubSpawnParams { glubPrefabs = new[] { glub }, projectileSpeed = 20f };
        glubs.shootMissileNumber = 1;
        return boss;
    }

    [Fact]
    public void TheAegisBossUnlocksAttacksAsWavesStartThenIsFoughtInSurvivalUntilBeaten() {
        AegisBossController boss = null;
        // Three waves, indices 0 to 2; the level is captured so its tiles and waveIndex can be
        // read.
        EnemyLevelAegisBoss level = TdLevel.Play<EnemyLevelAegisBoss>(TDModes.TRIGGER, 3, l => {
            l.tdOnlyTiles = TdLevel.Part("TDTiles", l.gameObject);
            l.survivalOnlyTiles = TdLevel.Part("SurvivalTiles", l.gameObject);
            l.aegisBossControl = boss = AegisBoss(l.gameObject, TdLevel.Soldier());
        });
        EnemyLevelManager.S.StartTowerDefense(0);
        Assert.True(level.tdOnlyTiles.activeSelf);
        Assert.False(level.survivalOnlyTiles.activeSelf);
        Assert.False(boss.eyeLaserLeft.activeSelf);
        // Starts waves 1 and 2 in turn, each after 70 frames and the death of the previous wave's
        // enemies; waveIndex must follow each start.
        for (int wave = 1; wave < 3; wave++) {
            Engine.RunFrames(70);
            TdLevel.KillAll();
            Engine.RunFrames(3);
            EnemyLevelManager.S.StartTowerDefense(wave);
            Assert.Equal(wave, level.waveIndex);
        }
        Assert.True(boss.eyeLaserLeft.activeSelf);      // unlocked by wave 1
        Engine.RunFrames(30);                           // wave 2 unlocked the glub volley: it lands at Clu and a glub hatches
        Vector3 clu = HeroManager.S.heroes[0].transform.position;
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Enemy>(), e => e.name == "SpearSoldier(Clone)" && e.transform.position == clu);   // hatched from the glub volley, not spawned by a wave

        // Clearing wave 2's enemies ends the last wave, and the level turns to survival instead of
        // declaring the win.
        Engine.RunFrames(40);
        TdLevel.KillAll();
        Engine.RunFrames(3);                            // the waves are over: survival, not yet the win
        Assert.False(level.tdOnlyTiles.activeSelf);
        Assert.True(level.survivalOnlyTiles.activeSelf);
        Assert.True(boss.armControl.animator.GetBool("isSurvivalMode"));
        Assert.Equal(EndGameType.None, GameManager.S.GetEndGameResult());
        // No frames are run between the damage and the check, so the win is recorded within the
        // TakeDamage call.
        boss.mainDestructible.TakeDamage(boss.mainDestructible.health.maxHP);
        Assert.Equal(EndGameType.Win, GameManager.S.GetEndGameResult());
    }
}
