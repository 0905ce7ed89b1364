using System;
using UnityEngine;
using Xunit;
using static TitleScene;

/// <summary>
/// A level in play for the combat tests, played straight from its scene: the title scene's
/// managers without the title screen (so DataManager makes the level's game data), the level's
/// DamageManager and DestructWaitingList, and the prefabs they hand out.
/// </summary>
static class CombatWorld {
    public static Transform prefabs;

    public static GameObject Prefab(string name, params Type[] types) { return Child(name, prefabs, types); }

    public static void Build() {
        TitleScene.SetUp();
        UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<TitleScreen>().gameObject);
        prefabs = MenuManager.S.loadingScreenPrefab.transform.parent;
        GameManager.S.enemySizeAndHealthVariation = 0f;   // every enemy as its prefab holds it
        GameManager.S.enemySpeedVariation = 0f;

        DamageManager damage = LevelScene.DamageManagerObject(d => {
            d.fireEffectParams.damage = 1;   // fire: 1 damage a second for 3 seconds
            d.fireEffectParams.damageFrequency = 1f;
            d.fireEffectParams.duration = 3f;
            foreach (BaseStatusEffect effect in new[] { d.fireEffectParams, d.iceEffectParams, d.slowEffectParams, d.poisonEffectParams }) {
                effect.targetFxPrefab = Prefab(effect.triggerTag + "Fx");
            }
            d.isEquipmentColorEnabled = false;
        });
        damage.gameObject.AddComponent<DestructWaitingList>();
        Engine.RunFrames(1);
    }

    /// <summary>Player 1's Clu (or the hero of another prefab), spawned from HeroManager's prefab as the level spawns it.</summary>
    public static Hero Hero(Vector2 position, int prefab = 0) {
        Hero hero = UnityEngine.Object.Instantiate(HeroManager.S.heroPrefabs[prefab].heroPrefab, position, Quaternion.identity).GetComponent<Hero>();
        hero.SetPlayerIndex(0);
        hero.SetFocusCamera(CameraManager.S.cameraMain);
        return hero;
    }

    /// <summary>
    /// A ground enemy facing right, as its prefab holds it: body, foot, and a front and a rear view
    /// field; set fills the species' own fields; under a parent of prefabs it is a prefab.
    /// </summary>
    public static T Enemy<T>(Vector2 position, int hp, Action<T> set = null, Transform parent = null) where T : EnemyGround {
        GameObject go = Root(typeof(T).Name, typeof(Rigidbody2D), typeof(Animator), typeof(SpriteRenderer), typeof(BoxCollider2D));
        go.transform.SetParent(parent, false);
        go.layer = Layers.Enemy;
        go.tag = "Enemy";
        go.transform.position = position;
        Add<Health>(go).maxHP = hp;
        DestructibleEnemy destructible = Add<DestructibleEnemy>(go);
        destructible.health = go.GetComponent<Health>();
        Child("Foot", go.transform, typeof(CircleCollider2D)).transform.localPosition = new Vector3(0f, -0.5f, 0f);
        T enemy = Add<T>(go);
        enemy.frontViewField = ViewField("FrontView", go.transform, 2f);
        enemy.rearViewField = ViewField("RearView", go.transform, -2f);
        if (set != null) set(enemy);
        go.SetActive(true);
        return enemy;
    }

    static ViewField ViewField(string name, Transform parent, float x) {
        GameObject go = Child(name, parent, typeof(BoxCollider2D));
        go.transform.localPosition = new Vector3(x, 0f, 0f);
        go.GetComponent<BoxCollider2D>().size = new Vector2(3f, 2f);
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        ViewField field = Add<ViewField>(go);
        field.whatIsTarget = 1 << Layers.Player;
        return field;
    }
}

public class DamageTests : GameTest {
    static DestructibleWeapon Sword(DamageElements element) {
        GameObject sword = new GameObject("Sword", typeof(BoxCollider2D));
        sword.layer = Layers.PlayerWeapon;
        DestructibleWeapon weapon = Add<DestructibleWeapon>(sword);
        weapon.attackDamage = 8;
        weapon.damageElement = element;
        return weapon;
    }

    [Fact]
    public void AWeaponHitDamagesAnEnemyAppliesItsElementAndKillsItWithItsDrops() {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 12);
        DropItems drops = Add<DropItems>(enemy.gameObject);
        drops.type = DropItems.DropItemsType.OnDeathOnly;
        drops.drops.Add(new DropInfo { dropPrefab = CombatWorld.Prefab("Coin", typeof(Rigidbody2D)) });
        GameObject sword = Sword(DamageElements.FIRE).gameObject;
        Engine.RunFrames(10);                                   // hits within minTimeBetweenDamage of each other count once
        Health health = enemy.GetComponent<Health>();

        sword.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);
        Assert.InRange(health.currHP, 3, 5);                    // 8 damage, give or take 10%
        Assert.True(enemy.destructible.IsDamageElementActive(DamageElements.FIRE));
        Assert.Null(GameObject.Find("Coin"));

        Engine.RunFrames(10);
        sword.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);
        Assert.Equal(0, health.currHP);
        Assert.True(enemy.isDead);
        Assert.NotNull(GameObject.Find("Coin"));
        Engine.RunFrames(2);
        Assert.True(enemy == null);
    }

    [Theory]
    [InlineData(DamageElements.NONE, true)]
    [InlineData(DamageElements.FIRE, true)]
    [InlineData(DamageElements.ICE, false)]
    public void AnEnemyWithAVulnerabilityIsHurtOnlyByThatElement(DamageElements vulnerable, bool hurt) {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 50);
        enemy.destructible.vulnerableElement = vulnerable;
        GameObject sword = Sword(DamageElements.FIRE).gameObject;
        Engine.RunFrames(10);

        sword.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);

        Assert.Equal(hurt, enemy.destructible.GetHP() < 50);
        Assert.Equal(hurt, enemy.destructible.IsDamageElementActive(DamageElements.FIRE));
    }

    [Fact]
    public void AnEnemyDrawnWithoutASpriteTakesTheHitAndShowsItsDamage() {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 50, e => UnityEngine.Object.DestroyImmediate(e.GetComponent<SpriteRenderer>()));
        DestructibleWeapon sword = Sword(DamageElements.NONE);
        sword.damageRangePercentage = 0;
        Engine.RunFrames(10);

        sword.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);

        Assert.Equal(42, enemy.destructible.GetHP());
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<TextMesh>(), t => t.text == "8");
    }

    [Theory]
    [InlineData(0, false, false, 42)]     // 8 damage
    [InlineData(50, false, false, 46)]    // armour takes half
    [InlineData(100, false, false, 49)]   // a hit always deals at least 1
    [InlineData(0, true, false, 49)]      // one-damage enemies lose 1 a hit
    [InlineData(0, false, true, 0)]       // instant death takes all that is left
    public void AHitsDamageFollowsArmourAndTheEnemysAndWeaponsKind(int armour, bool oneDamageMode, bool instantDeath, int hpLeft) {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 50);
        enemy.destructible.armorPercentage = armour;
        enemy.destructible.oneDamageMode = oneDamageMode;
        DestructibleWeapon sword = Sword(DamageElements.NONE);
        sword.damageRangePercentage = 0;
        sword.isInstantDeath = instantDeath;
        Engine.RunFrames(10);

        sword.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);

        Assert.Equal(hpLeft, enemy.destructible.GetHP());
        Assert.Equal(hpLeft == 0, enemy.isDead);
    }

    [Fact]
    public void ABurningEnemyTakesTheFiresDamageEachIntervalUntilTheFireEnds() {
        CombatWorld.Build();   // fire: 1 damage a second for 3 seconds
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 50);
        DestructibleWeapon sword = Sword(DamageElements.FIRE);
        sword.damageRangePercentage = 0;
        Engine.RunFrames(10);

        sword.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);
        Engine.RunFrames(150);
        Assert.Equal(40, enemy.destructible.GetHP());       // 8, then 1 at 1 s and 1 at 2 s
        Assert.True(enemy.destructible.IsDamageElementActive(DamageElements.FIRE));
        Engine.RunFrames(60);
        Assert.Equal(40, enemy.destructible.GetHP());
        Assert.False(enemy.destructible.IsDamageElementActive(DamageElements.FIRE));
    }

    /// <summary>
    /// A poisoned enemy takes every hit as a critical one (the top of the damage times the crit
    /// multiplier); the poison wears off after its duration, and later hits are plain again.
    /// </summary>
    [Fact]
    public void APoisonedEnemyTakesCriticalHitsUntilThePoisonWearsOff() {
        CombatWorld.Build();
        DamageManager damage = Singleton<DamageManager>.Instance;
        damage.poisonEffectParams.duration = 2f;
        damage.critMultiplier = 1.5f;
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 50);
        DestructibleWeapon dart = Sword(DamageElements.POISON);
        DestructibleWeapon sword = Sword(DamageElements.NONE);
        foreach (DestructibleWeapon weapon in new[] { dart, sword }) {
            weapon.damageRangePercentage = 0;
            weapon.critChance = 0;
        }
        Engine.RunFrames(10);

        dart.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);
        Assert.Equal(38, enemy.destructible.GetHP());       // 8 * 1.5: the poison is on before the damage
        Assert.True(enemy.destructible.IsDamageElementActive(DamageElements.POISON));
        Engine.RunFrames(60);
        sword.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);
        Assert.Equal(26, enemy.destructible.GetHP());       // still poisoned: critical
        Engine.RunFrames(70);                                // past the 2 s of poison
        Assert.False(enemy.destructible.IsDamageElementActive(DamageElements.POISON));
        sword.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);
        Assert.Equal(18, enemy.destructible.GetHP());       // a plain 8
    }

    [Fact]
    public void AStunningHitBleedsAndPutsThePoolsStarsOverTheEnemyUntilTheStunEnds() {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 50);
        DestructibleWeapon hammer = Sword(DamageElements.NONE);
        hammer.damageType = DamageTypes.DAMAGE_STUN;
        hammer.stunTime = 1f;
        Engine.RunFrames(10);

        hammer.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);

        Assert.True(GameObject.Find(PoolManager.S.fxBlood.name).activeInHierarchy);
        GameObject stars = GameObject.Find(PoolManager.S.fxStun.name);
        Assert.Same(enemy.transform, stars.transform.parent);
        Engine.RunFrames(65);
        Assert.Same(PoolManager.S.transform, stars.transform.parent);   // back in the pool
        Assert.False(stars.activeSelf);
    }

    [Theory]
    [InlineData(-1f, 1)]
    [InlineData(1f, -1)]
    public void AKnockbackHitPushesTheEnemyAwayFromTheWeapon(float weaponX, int pushX) {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 50);
        DestructibleWeapon sword = Sword(DamageElements.NONE);
        sword.transform.position = new Vector3(weaponX, 0f, 0f);
        sword.damageType = DamageTypes.DAMAGE_KNOCKBACK;
        sword.knockBackForce = new Vector2(4f, 3f);
        Engine.RunFrames(10);

        sword.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);

        Assert.Equal(new Vector2(4f * pushX, 3f), enemy._rigidbody.velocity);
        Assert.True(enemy.isMovementOverride);
        Engine.RunFrames(20);                                 // the push lasts the enemy's response time
        Assert.False(enemy.isMovementOverride);
    }

    [Fact]
    public void AnExplosionDamagesTheDestructiblesInsideItsArea() {
        CombatWorld.Build();
        EnemySoldierSpear1 near = CombatWorld.Enemy<EnemySoldierSpear1>(new Vector2(1f, 0f), 50);
        EnemySoldierSpear1 far = CombatWorld.Enemy<EnemySoldierSpear1>(new Vector2(6f, 0f), 50);
        GameObject bomb = Root("Explosion", typeof(BoxCollider2D));
        bomb.layer = Layers.PlayerWeapon;
        bomb.GetComponent<BoxCollider2D>().size = new Vector2(4f, 4f);
        bomb.GetComponent<BoxCollider2D>().isTrigger = true;
        ExplosionDamage explosion = Add<ExplosionDamage>(bomb);
        explosion.explosionDamage = Add<DestructibleDamage>(bomb);
        explosion.explosionDamage.attackDamage = 20;
        explosion.explosionDamage.damageRangePercentage = 0;
        explosion.layerMask = 1 << Layers.Enemy;
        Engine.RunFrames(10);

        bomb.SetActive(true);

        Assert.Equal(30, near.destructible.GetHP());
        Assert.Equal(50, far.destructible.GetHP());
    }

    /// <summary>
    /// A destructible with no Enemy of its own (a totem on the enemy layer) that a tornado's damage
    /// finishes in a tower-defence level dies as any enemy does: it is destroyed.
    /// </summary>
    [Fact]
    public void ADestructibleWithoutAnEnemyDiesInATowerDefenceLevel() {
        TdLevel.Boot<EnemyLevel>(TDModes.TRIGGER, 1);
        Engine.RunFrames(2);
        GameObject totem = Root("Totem", typeof(Rigidbody2D), typeof(SpriteRenderer), typeof(BoxCollider2D));
        totem.layer = Layers.Enemy;
        DestructibleEnemy destructible = Add<DestructibleEnemy>(totem);
        destructible.health = Add<Health>(totem);
        destructible.health.maxHP = 3;
        totem.SetActive(true);
        GameObject go = Root("Tornado", typeof(Rigidbody2D), typeof(BoxCollider2D));
        TornadoField tornado = Add<TornadoField>(go);
        tornado.rootGameObject = go;
        tornado.CarryObjectLayer = 1 << Layers.Enemy;
        tornado.damage = 3;                                   // as Bart's hammer sets it
        go.SetActive(true);
        Engine.RunFrames(2);

        tornado.SendMessage("OnTriggerEnter2D", totem.GetComponent<Collider2D>());
        Assert.Equal(0, destructible.GetHP());
        Engine.RunFrames(2);
        Assert.True(totem == null);
    }

    /// <summary>
    /// An enemy's icy touch freezes a kobo for the ice's duration; a second touch while frozen
    /// starts the freeze over, so the kobo stays frozen until its duration from the second touch.
    /// </summary>
    [Fact]
    public void ASecondIcyTouchKeepsAKoboFrozenForTheFullDurationFromIt() {
        CombatWorld.Build();
        Singleton<DamageManager>.Instance.iceEffectParams.duration = 1f;
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(new Vector2(1f, 0f), 50, e => {
            DestructibleEnemy body = e.GetComponent<DestructibleEnemy>();
            body.attackDamage = 1;
            body.damageElement = DamageElements.ICE;
        });
        GameObject go = Root("Kobo", typeof(Rigidbody2D), typeof(Animator), typeof(SpriteRenderer), typeof(BoxCollider2D));
        Child("GroundRightCheck", Child("GroundCheck", go.transform).transform);
        KoboNormal kobo = Add<KoboNormal>(go);
        DestructibleKobo destructible = Add<DestructibleKobo>(go);
        destructible.health = Add<Health>(go);
        destructible.health.maxHP = 20;
        go.SetActive(true);
        Engine.RunFrames(10);
        Collision2D touch = new Collision2D(enemy.bodyCollider, go.GetComponent<Collider2D>());
        Animator animator = go.GetComponent<Animator>();

        go.SendMessage("OnCollisionEnter2D", touch);
        Assert.True(kobo.isStopMovement);
        Assert.Equal(0f, animator.speed);
        Engine.RunFrames(30);
        go.SendMessage("OnCollisionEnter2D", touch);
        Assert.Equal(18, destructible.health.currHP);
        Engine.RunFrames(42);                                // 1.2 s after the first touch
        Assert.True(kobo.isStopMovement);
        Assert.Equal(0f, animator.speed);
        Engine.RunFrames(30);                                // 1.2 s after the second
        Assert.False(kobo.isStopMovement);
        Assert.Equal(1f, animator.speed);
    }
}
