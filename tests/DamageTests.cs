using System;
using System.Collections.Generic;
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
        GameObject go = new GameObject(name, types);
        go.SetActive(false);
        return go;
    }

    public static GameObject Child(string name, Transform parent, params Type[] types) {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        foreach (Type type in types) go.AddComponent(type);
        return go;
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
        go.AddComponent<DataManager>().areaLevelData = AreaLevelData.GetReference();
        go.AddComponent<GameManager>();
        go.AddComponent<InputManager>();
        MusicManager music = go.AddComponent<MusicManager>();
        music.attackImpacts = new List<ImpactAttackSFX>();
        music.itemLandingImpacts = new List<ItemLandingSFX>();
        go.AddComponent<PlatformManager>();

        GameObject dialogue = Child("Dialogue Manager", go.transform, typeof(DialogueSystemController));
        GameObject canvas = Prefab("DialogueCanvas");
        canvas.AddComponent<AegisDialogueUI>().wordBubbleImages.Add(canvas.AddComponent<Image>());
        DialogController dialogController = dialogue.AddComponent<DialogController>();
        dialogController.canvasPrefab = canvas;
        dialogController.actorNameTextIDs = new List<DialogController.ActorNameTextID>();
        dialogController.languageFontGroups = new List<LanguageFontGroup>();

        GameObject menus = Child("MenuManager", go.transform);
        MenuManager menuManager = menus.AddComponent<MenuManager>();
        menuManager.resourceSprites = new List<MenuManager.ResourceInfo>();
        menuManager.hudCanvasPrefab = Prefab("HUDCanvas");
        SubtitleUI subtitles = Child("Subtitles", menuManager.hudCanvasPrefab.transform).AddComponent<SubtitleUI>();
        subtitles.tutorialText = Child("TutorialText", subtitles.transform).AddComponent<Text>();
        Child("BuildArea", menuManager.hudCanvasPrefab.transform).AddComponent<BuildAreaUI>();
        Child("TopBar", menuManager.hudCanvasPrefab.transform).AddComponent<TopBarUI>();

        GameObject cameras = Child("CameraManager", go.transform);
        CameraManager cameraManager = cameras.AddComponent<CameraManager>();
        cameraManager.cameraMain = Child("MainCamera", cameras.transform, typeof(Camera)).AddComponent<CameraMain>();
        cameraManager.cameraMain.camera = cameraManager.cameraMain.GetComponent<Camera>();
        cameraManager.cameraMain.blackBG = Child("BlackBG", cameraManager.cameraMain.transform).AddComponent<SpriteRenderer>();
        cameraManager.cameraDiagonal = Child("DiagonalCamera", cameras.transform, typeof(Camera)).AddComponent<CameraDiagonal>();
        cameraManager.cameraDiagonal.camera = cameraManager.cameraDiagonal.GetComponent<Camera>();

        HeroManager heroManager = Child("HeroManager", go.transform).AddComponent<HeroManager>();
        heroManager.heroPrefabs = new HeroManager.HeroPrefabInfo[0];

        // The level's own managers.
        GameObject level = Child("LevelManagers", go.transform);
        PoolManager pool = level.AddComponent<PoolManager>();
        pool.skipPlayerPhaseTrigger = Prefab("SkipPlayerPhaseTrigger", typeof(SkipPlayerPhaseTrigger));
        pool.battleTextPrefab = Prefab("BattleText", typeof(TextMesh), typeof(MeshRenderer), typeof(Rigidbody2D));
        DamageManager damage = level.AddComponent<DamageManager>();
        damage.fireEffectParams = new FireStatusEffect { element = DamageElements.FIRE, triggerTag = "Fire", damage = 1, damageFrequency = 1f, duration = 3f };
        damage.iceEffectParams = new BaseStatusEffect { element = DamageElements.ICE, triggerTag = "Ice" };
        damage.slowEffectParams = new SlowStatusEffect { element = DamageElements.SLOW, triggerTag = "Slow" };
        damage.poisonEffectParams = new BaseStatusEffect { element = DamageElements.POISON, triggerTag = "Poison" };
        foreach (BaseStatusEffect effect in new[] { damage.fireEffectParams, damage.iceEffectParams, damage.slowEffectParams, damage.poisonEffectParams }) {
            effect.targetFxPrefab = Prefab(effect.triggerTag + "Fx");
        }
        damage.equipmentColorTintMappings = new List<EquipmentColor.TintMapping>();
        damage.isEquipmentColorEnabled = false;
        GameObject bar = Prefab("HealthBar", typeof(ProgressBar));
        ProgressBar progress = bar.GetComponent<ProgressBar>();
        progress.fillTransform = Child("Fill", bar.transform).transform;
        progress.fillSprite = progress.fillTransform.gameObject.AddComponent<SpriteRenderer>();
        progress.barSprite = bar.AddComponent<SpriteRenderer>();
        damage.enemyHealthBarPrefab = bar;

        go.SetActive(true);
        Engine.RunFrames(1);
    }

    /// <summary>A ground soldier facing right, as its prefab holds it: body, foot, and a front and a rear view field.</summary>
    public static T Enemy<T>(Vector2 position, int hp) where T : EnemyGround {
        GameObject go = Inactive(typeof(T).Name, typeof(Rigidbody2D), typeof(Animator), typeof(SpriteRenderer), typeof(BoxCollider2D));
        go.layer = Layers.Enemy;
        go.tag = "Enemy";
        go.transform.position = position;
        go.AddComponent<Health>().maxHP = hp;
        DestructibleEnemy destructible = go.AddComponent<DestructibleEnemy>();
        destructible.health = go.GetComponent<Health>();
        destructible.collidableSubobjects = new CollisionRelay[0];
        destructible.bodyCollisions = new List<CollisionRelay>();
        Child("Foot", go.transform, typeof(CircleCollider2D)).transform.localPosition = new Vector3(0f, -0.5f, 0f);
        T enemy = go.AddComponent<T>();
        enemy.stickBodies = new Transform[0];
        enemy.frontViewField = ViewField("FrontView", go.transform, 2f);
        enemy.rearViewField = ViewField("RearView", go.transform, -2f);
        go.SetActive(true);
        return enemy;
    }

    static ViewField ViewField(string name, Transform parent, float x) {
        GameObject go = Child(name, parent, typeof(BoxCollider2D));
        go.transform.localPosition = new Vector3(x, 0f, 0f);
        go.GetComponent<BoxCollider2D>().size = new Vector2(3f, 2f);
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        ViewField field = go.AddComponent<ViewField>();
        field.whatIsTarget = 1 << Layers.Player;
        return field;
    }
}

public class DamageTests : GameTest {
    [Fact]
    public void AWeaponHitDamagesAnEnemyAppliesItsElementAndKillsItWithItsDrops() {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 10);
        DropItems drops = enemy.gameObject.AddComponent<DropItems>();
        drops.type = DropItems.DropItemsType.OnDeathOnly;
        drops.drops = new List<DropInfo> { new DropInfo { dropPrefab = CombatWorld.Prefab("Coin", typeof(Rigidbody2D)) } };
        GameObject sword = new GameObject("Sword", typeof(BoxCollider2D));
        sword.layer = Layers.PlayerWeapon;
        DestructibleWeapon weapon = sword.AddComponent<DestructibleWeapon>();
        weapon.collidableSubobjects = new CollisionRelay[0];
        weapon.attackDamage = 8;
        weapon.damageElement = DamageElements.FIRE;
        Engine.RunFrames(10);
        Health health = enemy.GetComponent<Health>();
        DestructibleEnemy destructible = enemy.destructible;
        int hp = health.currHP;

        sword.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);
        Assert.InRange(health.currHP, hp - 9, hp - 7);
        Assert.True(destructible.IsDamageElementActive(DamageElements.FIRE));

        Engine.RunFrames(10);
        sword.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);
        Assert.Equal(0, health.currHP);
        Assert.True(enemy.isDead);
        Assert.NotNull(GameObject.Find("Coin"));
        Engine.RunFrames(2);
        Assert.True(enemy == null);
    }
}
