using UnityEngine;
using Xunit;

public class EnemyTests : GameTest {
    [Fact]
    public void AnEnemySeeingAHeroBehindItTurnsToItAndAttacks() {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 10);
        CombatWorld.Hero(new Vector2(-3f, 0f));

        Engine.RunFrames(6);

        Assert.Equal(Directions.LEFT, enemy.direction);
        Assert.True(enemy.transform.localScale.x < 0);
        Assert.True(enemy.IsAttacking());
        Assert.True(enemy.anim.GetBool("Attack"));
        Assert.True(enemy.isStopMovement);
    }

    /// <summary>
    /// A roly-poly approached from behind curls round to face the hero, and once its flip-back
    /// time is up it turns back the way it faced before.
    /// </summary>
    [Fact]
    public void ARolyPolyApproachedFromBehindTurnsRoundAndLaterBack() {
        CombatWorld.Build();
        EnemyBugRolyPolyFatFlip rolyPoly = CombatWorld.Enemy<EnemyBugRolyPolyFatFlip>(Vector2.zero, 10, r => {
            r.FlipBackTime = 1f;
            r.FlipResponeTime = 1f;
        });
        CombatWorld.Hero(new Vector2(-3f, 0f));

        Engine.RunFrames(6);
        Assert.Equal(Directions.LEFT, rolyPoly.direction);

        Engine.RunFrames(60);
        Assert.Equal(Directions.RIGHT, rolyPoly.direction);
        Assert.True(rolyPoly.transform.localScale.x > 0);
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void AWallBetweenABlockableViewFieldAndTheHeroHidesTheHero(bool wall, bool attacks) {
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
        Engine.RunFrames(2);
        Collider2D wallCollider = wall.GetComponent<Collider2D>();
        ContactPoint2D contact = new ContactPoint2D(new Vector2(-normalX * 0.5f, 0f), new Vector2(normalX, 0f), wallCollider, enemy.bodyCollider);

        enemy.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(wallCollider, enemy.bodyCollider, contact));

        Assert.Equal(facing, enemy.direction);
    }

    /// <summary>The ground under an enemy's foot, and the contact that lands the foot on it.</summary>
    static void Land(EnemyGround enemy) {
        GameObject ground = new GameObject("Ground", typeof(BoxCollider2D));
        ground.layer = Layers.Ground;
        ground.transform.position = enemy.transform.position + new Vector3(0f, -1f, 0f);
        ground.GetComponent<BoxCollider2D>().size = new Vector2(20f, 1f);
        Collider2D groundCollider = ground.GetComponent<Collider2D>(), foot = enemy.foot.GetComponent<Collider2D>();
        foot.SendMessage("OnCollisionEnter2D", new Collision2D(groundCollider, foot, new ContactPoint2D(foot.bounds.center + Vector3.down * foot.bounds.extents.y, Vector2.up, groundCollider, foot)));
        Engine.RunFrames(2);
    }

    /// <summary>
    /// A mushroom bounces a falling enemy up: its foot passes through platforms while it rises,
    /// collides again once it falls, and it lands and walks on.
    /// </summary>
    [Fact]
    public void AnEnemyBouncedUpByAMushroomRisesThroughPlatformsAndLandsAgain() {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 10);
        GameObject mushroom = new GameObject("Mushroom", typeof(BoxCollider2D));
        mushroom.transform.position = new Vector3(0f, -1f, 0f);
        MushroomBounce bounce = TitleScene.Add<MushroomBounce>(mushroom);
        bounce.mushroom = mushroom.transform;
        bounce.bounceCollider = mushroom.GetComponent<Collider2D>();
        bounce.bounceLayer = 1 << Layers.Enemy;
        Engine.RunFrames(2);

        mushroom.SendMessage("OnCollisionEnter2D", new Collision2D(enemy.bodyCollider, bounce.bounceCollider, new ContactPoint2D(new Vector2(0f, -0.5f), Vector2.down, enemy.bodyCollider, bounce.bounceCollider)));
        Engine.RunFrames(2);
        Assert.Equal(20f, enemy._rigidbody.velocity.y);
        Assert.Equal(Layers.IgnoreCollider, enemy.foot.layer);

        enemy._rigidbody.velocity = new Vector2(0f, -1f);    // gravity turns it round at the top
        Engine.RunFrames(2);
        Assert.Equal(Layers.Enemy, enemy.foot.layer);
        Land(enemy);
        Assert.True(enemy.grounded);
        Assert.Equal(enemy.speedH, enemy._rigidbody.velocity.x, 3);   // walking again
    }

    /// <summary>
    /// A hopping enemy springs up as its hop starts and keeps passing through platforms while it
    /// rises; once it falls its foot collides again.
    /// </summary>
    [Fact]
    public void AHoppingEnemyRisesThroughPlatformsUntilItFalls() {
        CombatWorld.Build();
        EnemyHopping hopper = CombatWorld.Enemy<EnemyHopping>(Vector2.zero, 10, h => {
            h.hoppingTime = 0.5f;
            h.hopForceDuration = 0.5f;
        });
        Engine.RunFrames(2);
        Land(hopper);
        Assert.True(hopper.grounded);

        Engine.RunFrames(36);                 // its half-second wait is up and it hops
        Assert.Equal(hopper.speedJump, hopper._rigidbody.velocity.y);
        Assert.Equal(Layers.IgnoreCollider, hopper.foot.layer);

        Engine.RunFrames(30);
        hopper._rigidbody.velocity = new Vector2(0f, -1f);   // gravity turns it round at the top
        Engine.RunFrames(2);
        Assert.Equal(Layers.Enemy, hopper.foot.layer);
    }

    /// <summary>
    /// A fire drinker that has never dived, caught in a tornado, climbs back to the height it
    /// hovered at once the tornado has passed.
    /// </summary>
    [Fact]
    public void AFireDrinkerLeftByATornadoFliesBackToItsHoverHeight() {
        CombatWorld.Build();
        GameObject go = TitleScene.Root("FireDrinker", typeof(Rigidbody2D), typeof(Animator), typeof(SpriteRenderer), typeof(BoxCollider2D));
        go.layer = Layers.Enemy;
        go.transform.position = new Vector3(0f, 5f, 0f);
        EnemyBugFireDrinker1 drinker = TitleScene.Add<EnemyBugFireDrinker1>(go);
        drinker.viewfield = TitleScene.Child("ViewField", go.transform, typeof(BoxCollider2D)).GetComponent<Collider2D>();
        go.SetActive(true);
        GameObject tornadoGO = TitleScene.Root("Tornado", typeof(Rigidbody2D), typeof(CircleCollider2D));
        TornadoField tornado = TitleScene.Add<TornadoField>(tornadoGO);
        tornado.rootGameObject = tornadoGO;
        tornadoGO.SetActive(true);
        Engine.RunFrames(2);

        tornado.SendMessage("OnTriggerEnter2D", drinker.bodyCollider);
        Engine.RunFrames(30);
        Assert.True(drinker.isInTornado);
        tornado.SendMessage("OnTriggerExit2D", drinker.bodyCollider);
        Engine.RunFrames(180);

        Assert.False(drinker.isInTornado);
        Assert.Equal(5f, drinker.transform.position.y, 3);
        Assert.False(drinker.isMovementOverride);     // hovering again
    }

    [Fact]
    public void AnEnemysHealthVariationStartsItAtItsNewFullHealth() {
        CombatWorld.Build();
        GameManager.S.enemySizeAndHealthVariation = 1f;

        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 100);

        Health health = enemy.GetComponent<Health>();
        Assert.Equal(health.maxHP, health.currHP);
        Assert.InRange(health.maxHP / 100f - enemy.transform.localScale.y, 0f, 0.01f);   // the health rounds up
    }

    [Fact]
    public void AMobileSpawnerThatSeesAHeroStopsAndSpawnsEnemiesUpToItsCap() {
        CombatWorld.Build();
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
        Engine.RunFrames(30);
        Assert.Empty(Object.FindObjectsOfType<EnemySoldierSpear1>());
        CombatWorld.Hero(new Vector2(3f, 0f));

        Engine.RunFrames(300);

        Assert.Equal(2, Object.FindObjectsOfType<EnemySoldierSpear1>().Length);
        Assert.True(spawner.isStopMovement);

        Object.Destroy(Object.FindObjectsOfType<EnemySoldierSpear1>()[0].gameObject);   // a slot frees up
        spawner.destructible.TakeDamage(30);                   // as its explosions start
        Engine.RunFrames(80);
        Assert.Single(Object.FindObjectsOfType<EnemySoldierSpear1>());   // a dying spawner spawns no more
    }
}
