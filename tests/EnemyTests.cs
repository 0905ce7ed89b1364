using UnityEngine;
using Xunit;

public class EnemyTests : GameTest {
    [Fact]
    public void AnEnemySeeingAHeroBehindItTurnsToItAndAttacks() {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 10);
        // At -3 the hero is inside the rear view field (x -3.5 to -0.5).
        CombatWorld.Hero(new Vector2(-3f, 0f));

        Engine.RunFrames(6);

        Assert.Equal(Directions.LEFT, enemy.direction);
        // Facing left flips the scale's x.
        Assert.True(enemy.transform.localScale.x < 0);
        Assert.True(enemy.IsAttacking());
        Assert.True(enemy.anim.GetBool("Attack"));
        Assert.True(enemy.isStopMovement);
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void AWallBetweenABlockableViewFieldAndTheHeroHidesTheHero(bool wall, bool attacks) {
        // The hero at 3.2 is inside the front field (x 0.5 to 3.5). The wall at 2.6 stands between
        // the enemy and the hero.
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 10);
        enemy.frontViewField.isBlockable = true;
        if (wall) {
            GameObject go = new GameObject("Wall", typeof(BoxCollider2D));
            go.layer = Layers.Ground;
            go.transform.position = new Vector3(2.6f, 0f, 0f);
            go.GetComponent<BoxCollider2D>().size = new Vector2(0.1f, 3f);
        }
        CombatWorld.Hero(new Vector2(3.2f, 0f));

        Engine.RunFrames(6);

        // Either way the enemy keeps facing right.
        Assert.Equal(Directions.RIGHT, enemy.direction);
        Assert.Equal(attacks, enemy.IsAttacking());
    }

    [Theory]
    [InlineData(-1f, Directions.LEFT)]     // a wall ahead turns it
    [InlineData(1f, Directions.RIGHT)]     // one behind does not
    public void AnEnemyThatBumpsIntoAWallAheadTurnsAround(float normalX, Directions facing) {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 10);
        GameObject wall = new GameObject("Wall", typeof(BoxCollider2D));
        wall.layer = Layers.Ground;
        // Two frames so the enemy has started before the collision.
        Engine.RunFrames(2);
        Collider2D wallCollider = wall.GetComponent<Collider2D>();
        // A normal of -1 puts the contact at x 0.5, ahead of an enemy facing right. A normal of +1
        // puts it at -0.5, behind.
        ContactPoint2D contact = new ContactPoint2D(new Vector2(-normalX * 0.5f, 0f), new Vector2(normalX, 0f), wallCollider, enemy.bodyCollider);

        enemy.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(wallCollider, enemy.bodyCollider, contact));

        Assert.Equal(facing, enemy.direction);
    }

    [Fact]
    public void AnEnemysHealthVariationStartsItAtItsNewFullHealth() {
        CombatWorld.Build();
        // Set after Build, which zeroes it, and before the enemy spawns.
        GameManager.S.enemySizeAndHealthVariation = 1f;

        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 100);

        Health health = enemy.GetComponent<Health>();
        Assert.Equal(health.maxHP, health.currHP);
        // HP scales with size from 100. Rounding up makes the HP ratio exceed the scale by less
        // than 1 HP in 100.
        Assert.InRange(health.maxHP / 100f - enemy.transform.localScale.y, 0f, 0.01f);   // the health rounds up
    }

    [Fact]
    public void AMobileSpawnerThatSeesAHeroStopsAndSpawnsEnemiesUpToItsCap() {
        CombatWorld.Build();
        // Under prefabs this enemy is the spawner's prefab, not a live enemy.
        GameObject minion = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 10, null, CombatWorld.prefabs).gameObject;
        EnemyMobileSpawner spawner = CombatWorld.Enemy<EnemyMobileSpawner>(Vector2.zero, 30, s => {
            s.enemySpawnPrefab = minion;
            s.enemySpawnAnchor = TitleScene.Child("SpawnAnchor", s.transform).transform;
            s.foregroundSprite = TitleScene.Child("Foreground", s.transform, typeof(SpriteRenderer));
            s.maxSpawnedEnemies = 2;
            s.spawningDuration = 0.5f;
            s.delayBetweenSpawning = 0.5f;
            s.deathExplosionPrefab = CombatWorld.Prefab("Explosion");
        });
        // With no hero in sight, nothing spawns.
        Engine.RunFrames(30);
        Assert.Empty(Object.FindObjectsOfType<EnemySoldierSpear1>());
        // At 3 the hero is inside the spawner's front field.
        CombatWorld.Hero(new Vector2(3f, 0f));

        Engine.RunFrames(300);

        Assert.Equal(2, Object.FindObjectsOfType<EnemySoldierSpear1>().Length);
        Assert.True(spawner.isStopMovement);

        Object.Destroy(Object.FindObjectsOfType<EnemySoldierSpear1>()[0].gameObject);   // a slot frees up
        // 30 is all the spawner's HP.
        spawner.destructible.TakeDamage(30);                   // as its explosions start
        Engine.RunFrames(80);
        Assert.Single(Object.FindObjectsOfType<EnemySoldierSpear1>());   // a dying spawner spawns no more
    }
}
