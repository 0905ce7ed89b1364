using System;
using System.Collections.Generic;
using System.Reflection;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A level in play for the combat tests: the managers the title scene leaves running, the level's
/// DamageManager and PoolManager, and the prefabs they hand out. Built inactive, then woken as a
/// scene loads.
/// </summary>
static class CombatWorld {
    public static Transform prefabs;

    public static GameObject Inactive(string name, params Type[] types) {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        foreach (Type type in types) Defaults(go.AddComponent(type));
        return go;
    }

    public static GameObject Child(string name, Transform parent, params Type[] types) {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        foreach (Type type in types) Defaults(go.AddComponent(type));
        return go;
    }

    public static T Add<T>(GameObject go) where T : Component { T c = go.AddComponent<T>(); Defaults(c); return c; }

    /// <summary>As a scene or prefab loads: the game's serialized lists, arrays and serializable classes are empty, never null.</summary>
    static void Defaults(object o, int depth = 0) {
        for (Type t = o.GetType(); t != null && t.Assembly == typeof(GameManager).Assembly; t = t.BaseType) {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
                Type ft = f.FieldType;
                if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(o) != null) continue;
                if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                else if (depth < 3 && ft.IsClass && ft.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null) {
                    object v = Activator.CreateInstance(ft);
                    Defaults(v, depth + 1);
                    f.SetValue(o, v);
                }
            }
        }
    }

    public static GameObject Prefab(string name, params Type[] types) { return Child(name, prefabs, types); }

    public static void Build() {
        prefabs = Inactive("Prefabs").transform;
        GameObject go = Inactive("GameManager");
        Rewired.InputManager rewired = go.AddComponent<Rewired.InputManager>();
        foreach (InputActionID id in Enum.GetValues(typeof(InputActionID))) {
            rewired.userData.actions.Add(new Rewired.InputAction((int)id, id.ToString()));
        }
        // The level is played straight from its scene, so DataManager makes the level's game data.
        DataManager data = Add<DataManager>(go);
        data.areaLevelData = AreaLevelData.GetReference();
        data.sharedHeroData = Resources.Load<SharedHeroData>("Data/Heroes/SharedHeroData");
        GameManager gameManager = Add<GameManager>(go);
        gameManager.enemySizeAndHealthVariation = 0f;   // every enemy as its prefab holds it
        gameManager.enemySpeedVariation = 0f;
        Add<InputManager>(go);
        Add<MusicManager>(go);
        Add<PlatformManager>(go);
        Add<MetricsManager>(go);

        GameObject dialogue = Child("Dialogue Manager", go.transform, typeof(DialogueSystemController));
        GameObject canvas = Prefab("DialogueCanvas");
        Add<AegisDialogueUI>(canvas).wordBubbleImages.Add(Add<Image>(canvas));
        Add<DialogController>(dialogue).canvasPrefab = canvas;

        MenuManager menuManager = Add<MenuManager>(Child("MenuManager", go.transform));
        menuManager.resourceSprites.Add(new MenuManager.ResourceInfo { type = ResourceTypes.Chip });
        menuManager.menuInfos.Add(new MenuManager.MenuInfo { menuType = MenuType.Shop, menuPrefab = Prefab("ShopMenu", typeof(Canvas)) });
        menuManager.hudCanvasPrefab = Hud();
        GUIDisplayManager gui = Add<GUIDisplayManager>(Child("GUIDisplayManager", go.transform));
        gui.guiCamera = Child("GUICamera", gui.transform, typeof(Camera)).GetComponent<Camera>();

        GameObject cameras = Child("CameraManager", go.transform);
        CameraManager cameraManager = Add<CameraManager>(cameras);
        cameraManager.cameraMain = Add<CameraMain>(Child("MainCamera", cameras.transform, typeof(Camera)));
        cameraManager.cameraMain.camera = cameraManager.cameraMain.GetComponent<Camera>();
        cameraManager.cameraMain.blackBG = Child("BlackBG", cameraManager.cameraMain.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        cameraManager.cameraDiagonal = Add<CameraDiagonal>(Child("DiagonalCamera", cameras.transform, typeof(Camera)));
        cameraManager.cameraDiagonal.camera = cameraManager.cameraDiagonal.GetComponent<Camera>();

        HeroManager heroManager = Add<HeroManager>(Child("HeroManager", go.transform));
        HeroManager.HeroPrefabInfo clu = new HeroManager.HeroPrefabInfo();
        clu.heroType = HeroTypes.CLU;
        clu.heroPrefab = CluPrefab();
        clu.heroData = Resources.Load<HeroData>("Data/Heroes/CLUData");
        heroManager.heroPrefabs = new[] { clu };

        // The level's own managers.
        GameObject level = Child("LevelManagers", go.transform);
        Add<DestructWaitingList>(level);
        PoolManager pool = Add<PoolManager>(level);
        pool.skipPlayerPhaseTrigger = Prefab("SkipPlayerPhaseTrigger", typeof(SkipPlayerPhaseTrigger));
        pool.battleTextPrefab = Prefab("BattleText", typeof(TextMesh), typeof(MeshRenderer), typeof(Rigidbody2D));
        DamageManager damage = Add<DamageManager>(level);
        damage.fireEffectParams = new FireStatusEffect { element = DamageElements.FIRE, triggerTag = "Fire", damage = 1, damageFrequency = 1f, duration = 3f };
        damage.iceEffectParams = new BaseStatusEffect { element = DamageElements.ICE, triggerTag = "Ice" };
        damage.slowEffectParams = new SlowStatusEffect { element = DamageElements.SLOW, triggerTag = "Slow" };
        damage.poisonEffectParams = new BaseStatusEffect { element = DamageElements.POISON, triggerTag = "Poison" };
        foreach (BaseStatusEffect effect in new[] { damage.fireEffectParams, damage.iceEffectParams, damage.slowEffectParams, damage.poisonEffectParams }) {
            effect.targetFxPrefab = Prefab(effect.triggerTag + "Fx");
        }
        damage.isEquipmentColorEnabled = false;
        GameObject bar = Prefab("HealthBar");
        ProgressBar progress = Add<ProgressBar>(bar);
        progress.fillSprite = Child("Fill", bar.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        progress.fillTransform = progress.fillSprite.transform;
        progress.barSprite = Add<SpriteRenderer>(bar);
        damage.enemyHealthBarPrefab = bar;

        go.SetActive(true);
        Engine.RunFrames(1);
    }

    /// <summary>The HUD prefab: top bar, bottom bar, subtitles and the build area label.</summary>
    static GameObject Hud() {
        GameObject go = Prefab("HUDCanvas", typeof(Canvas));
        TopBarUI top = Add<TopBarUI>(Child("TopBar", go.transform));
        top.portraitsAnchor = Child("Portraits", top.transform);
        top.playerHealth = Add<HeroGUI>(Child("PlayerHealth", top.transform));
        top.towerHealth = Add<TowerHealthUI>(Child("TowerHealth", top.transform));
        top.resourcesPanel = Child("Resources", top.transform);
        top.resourceUI = Add<ResourceUI>(Child("ResourceUI", top.resourcesPanel.transform));
        top.leftShoulder = Child("LB", top.transform);
        top.rightShoulder = Child("RB", top.transform);
        BottomBarUI bottom = Add<BottomBarUI>(Child("BottomBar", go.transform, typeof(CanvasGroup)));
        bottom.chipGO = Child("Chips", bottom.transform);
        ResourceUI chips = Add<ResourceUI>(bottom.chipGO);
        chips.resourceType = ResourceTypes.Chip;
        chips.countText = Child("Count", chips.transform, typeof(Text)).GetComponent<Text>();
        bottom.rpGO = Child("RP", bottom.transform);
        bottom.buttonGroups.Add(Child("ButtonGroup", bottom.transform));
        bottom.uiTransition = Add<UITransition>(bottom.gameObject);
        bottom.uiTransition.useSlide = false;
        bottom.uiTransition.fadeParams.canvasGroup = bottom.GetComponent<CanvasGroup>();
        SubtitleUI sub = Add<SubtitleUI>(Child("Subtitles", go.transform));
        sub.subtitle = Child("Subtitle", sub.transform, typeof(Text)).GetComponent<Text>();
        sub.tutorialText = Child("TutorialText", sub.transform, typeof(Text)).GetComponent<Text>();
        sub.objectiveHeader = Child("ObjectiveHeader", sub.transform, typeof(Text)).GetComponent<Text>();
        sub.objectiveText = Child("ObjectiveText", sub.transform, typeof(Text)).GetComponent<Text>();
        sub.letterboxTop = Add<UITransition>(Child("LetterboxTop", sub.transform));
        sub.letterboxBottom = Add<UITransition>(Child("LetterboxBottom", sub.transform));
        BuildAreaUI build = Add<BuildAreaUI>(Child("BuildArea", go.transform, typeof(RectTransform)));
        build.rectTransform = build.GetComponent<RectTransform>();
        build.label = Child("Label", build.transform, typeof(Text)).GetComponent<Text>();
        build.icon = Child("Icon", build.transform, typeof(Image)).GetComponent<Image>();
        return go;
    }

    static GameObject CluPrefab() {
        GameObject go = Prefab("Clu", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(SpriteRenderer), typeof(Animator));
        go.layer = Layers.Player;
        go.tag = "Player";
        Child("RightSprite", go.transform, typeof(SpriteRenderer));
        HeroClu hero = Add<HeroClu>(go);
        hero.thisHeroType = HeroTypes.CLU;
        hero.itemMenuPosition = Child("ItemMenuPosition", go.transform).transform;
        return go;
    }

    /// <summary>Player 1's Clu, spawned from HeroManager's prefab as the level spawns it.</summary>
    public static Hero Hero(Vector2 position) {
        Hero hero = UnityEngine.Object.Instantiate(HeroManager.S.heroPrefabs[0].heroPrefab, position, Quaternion.identity).GetComponent<Hero>();
        hero.SetPlayerIndex(0);
        hero.SetFocusCamera(CameraManager.S.cameraMain);
        return hero;
    }

    /// <summary>
    /// A ground enemy facing right, as its prefab holds it: body, foot, and a front and a rear view
    /// field; set fills the species' own fields; under a parent of prefabs it is a prefab.
    /// </summary>
    public static T Enemy<T>(Vector2 position, int hp, Action<T> set = null, Transform parent = null) where T : EnemyGround {
        GameObject go = Inactive(typeof(T).Name, typeof(Rigidbody2D), typeof(Animator), typeof(SpriteRenderer), typeof(BoxCollider2D));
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
        DestructibleWeapon weapon = CombatWorld.Add<DestructibleWeapon>(sword);
        weapon.attackDamage = 8;
        weapon.damageElement = element;
        return weapon;
    }

    [Fact]
    public void AWeaponHitDamagesAnEnemyAppliesItsElementAndKillsItWithItsDrops() {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 12);
        DropItems drops = CombatWorld.Add<DropItems>(enemy.gameObject);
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
        GameObject bomb = CombatWorld.Inactive("Explosion", typeof(BoxCollider2D));
        bomb.layer = Layers.PlayerWeapon;
        bomb.GetComponent<BoxCollider2D>().size = new Vector2(4f, 4f);
        bomb.GetComponent<BoxCollider2D>().isTrigger = true;
        ExplosionDamage explosion = CombatWorld.Add<ExplosionDamage>(bomb);
        explosion.explosionDamage = CombatWorld.Add<DestructibleDamage>(bomb);
        explosion.explosionDamage.attackDamage = 20;
        explosion.explosionDamage.damageRangePercentage = 0;
        explosion.layerMask = 1 << Layers.Enemy;
        Engine.RunFrames(10);

        bomb.SetActive(true);

        Assert.Equal(30, near.destructible.GetHP());
        Assert.Equal(50, far.destructible.GetHP());
    }
}
