/*
 * These tests cover building with the heroes' items. Most drive the game through a Rewired
 * player's buttons and axes, pressing and releasing Build to open the item menu, pick a slot and
 * place the item; others instantiate an item's prefab and call Buildable.Initialize directly.
 * DataManager's chip count shows what a build costs and what a recycle or refund returns, while
 * placed-item counts, buildable states and found clones show what was built or fused.
 * TakeTrapToBuildArea is the shared start for the input tests: it builds the world, unlocks skills
 * and leaves Clu holding the spike trap in the build area.
 */
using UnityEngine;
using Xunit;
using static TitleScene;

public class BuildingTests : GameTest {
    /// <summary>
    /// With 12 chips, placing the 8-chip trap leaves 4; with 5 chips it cannot be placed.
    /// </summary>
    const short SpikeTrapID = 2;   // Data/Heroes/Skills/SpikeTrap.json: one of Clu's items, costs 8 chips
    const short TurretID = 1, SpikeTurretID = 4;   // a turret (10 chips) and a spike trap fuse into a spike turret

    /// <summary>The prefab the item's skill data name (the title scene's).</summary>
    static GameObject ItemPrefab(short skillID) {
        // The cast assumes the skill is a PlaceItemSkill; any other skill type under the ID makes
        // the cast throw.
        return ((PlaceItemSkill)InventoryManager.GetSkillIDToDataMap()[skillID]).GetPrefab();
    }

    /// <summary>
    /// The ground box is 40 wide at the origin and the hero stands at y 1 above it. Prefab 0 is Clu
    /// and 1 is Bart.
    /// </summary>
    static Hero HeroOnGround(int prefab = 0) {
        GameObject ground = new GameObject("Ground", typeof(BoxCollider2D));
        ground.layer = Layers.Ground;
        ground.GetComponent<BoxCollider2D>().size = new Vector2(40f, 1f);
        return CombatWorld.Hero(new Vector2(0f, 1f), prefab);
    }

    static void Press(Rewired.Player player, InputActionID action, bool pressed) {
        // Two frames after each change give the game time to read the button before the test's
        // next step.
        player.SetButton((int)action, pressed);
        Engine.RunFrames(2);
    }

    /// <summary>Clu, with the spike trap unlocked and the given chips, opens the item menu and takes the trap to the build area.</summary>
    static Hero TakeTrapToBuildArea(int chips, out Rewired.Player player, params short[] alsoUnlocked) {
        CombatWorld.Build();
        DataManager.Instance.currentGameData.unlockedSkills.Add(SpikeTrapID);
        DataManager.Instance.currentGameData.unlockedSkills.AddRange(alsoUnlocked);
        // Runs after the unlocks, so fusion recipes include any extra IDs a test passes, such as
        // the turret pair.
        HeroManager.S.UpdateFusionRecipes();
        DataManager.Instance.SetResourceAmount(ResourceTypes.Chip, chips);
        Hero hero = HeroOnGround();
        Engine.RunFrames(2);
        player = Rewired.ReInput.players.GetPlayer(0);

        Press(player, InputActionID.Build, true);                 // opens the item menu
        Assert.Equal(PlayerStatus.ITEM_MENU, hero.getStatus());
        player.SetAxis((int)InputActionID.MoveVertical, 1f);      // picks the top slot
        Engine.RunFrames(2);
        // The axis goes back to 0 before Build is released, so the slot just picked is the one
        // taken to the build area.
        player.SetAxis((int)InputActionID.MoveVertical, 0f);
        Press(player, InputActionID.Build, false);                // takes it to the build area
        Assert.Equal(PlayerStatus.ITEM_BUILDING, hero.getStatus());
        return hero;
    }

    [Fact]
    public void ABuildablePlacedInTheBuildAreaCostsItsResourcesAndIsRecycledForItsRefund() {
        Rewired.Player player;
        Hero hero = TakeTrapToBuildArea(12, out player);
        DataManager data = DataManager.Instance;

        // The press is what places the item; the release only finishes the input.
        Press(player, InputActionID.Build, true);                 // places it
        Press(player, InputActionID.Build, false);

        Buildable built = GameObject.Find("SpikeTrap(Clone)").GetComponent<Buildable>();
        Assert.Equal(PlayerStatus.MOVING, hero.getStatus());
        Assert.Equal(4, data.GetResourceAmount(ResourceTypes.Chip));
        Assert.Equal(1, hero.GetPlacedItemCount(SpikeTrapID));
        Assert.Contains(built.gameObject, DestructWaitingList.S.GetObjectsInRange(hero.transform.position, 10f));

        // No input action sends the recycle message; it is handed to the game as InputManager hands input.
        GameManager.S.TranslateMessage(new GameInputMessage { mType = MessageTypes.INPUT_RECYCLE_DOWN, player_id = 0 });
        // One frame after the message the hero is moving a placed item rather than building one.
        Engine.RunFrames(1);
        Assert.Equal(PlayerStatus.ITEM_MOVE, hero.getStatus());
        Press(player, InputActionID.Attack, true);                // recycles the picked building
        // An undamaged trap is refunded in full, taking 4 back to 12.
        Assert.Equal(12, data.GetResourceAmount(ResourceTypes.Chip));
        // Uses Unity's == so a destroyed building compares equal to null.
        Assert.True(built == null);
        Assert.Equal(0, hero.GetPlacedItemCount(SpikeTrapID));
        Assert.Equal(PlayerStatus.MOVING, hero.getStatus());
    }

    [Fact]
    public void AnItemBuiltOntoAPlacedItemItFusesWithBecomesTheFusionResult() {
        Rewired.Player player;
        Hero hero = TakeTrapToBuildArea(12, out player, TurretID, SpikeTurretID);
        // A turret placed (by Bart) on the previewed tile.
        GameObject turret = Object.Instantiate(ItemPrefab(TurretID), Object.FindObjectOfType<HeroBuildArea>().GetItemPosition(), Quaternion.identity);
        turret.GetComponent<Buildable>().Initialize(hero, TurretID, 1);
        Engine.RunFrames(1);

        Press(player, InputActionID.Build, true);                 // builds the trap onto it
        Press(player, InputActionID.Build, false);

        // 12 - 8 = 4: the turret already standing is not charged again.
        Assert.Equal(4, DataManager.Instance.GetResourceAmount(ResourceTypes.Chip));   // only the trap is paid
        Assert.Equal(BuildableState.Fusion, turret.GetComponent<Buildable>().state);
        // Ninety frames let the fusion finish, after which the turret is destroyed and the result
        // stands alone.
        Engine.RunFrames(90);
        Assert.True(turret == null);
        Buildable fused = GameObject.Find("SpikeTurret(Clone)").GetComponent<Buildable>();
        Assert.True(fused.gameObject.activeSelf);
        Assert.Equal(BuildableState.Built, fused.state);
        Assert.False(fused.isPreplacedItem);
        Assert.Equal(1, hero.GetPlacedItemCount(SpikeTurretID));
        Assert.Equal(0, hero.GetPlacedItemCount(SpikeTrapID));
    }

    [Fact]
    public void BuildsCountTowardTheBuildTrophyWhenTheLevelIsCompleted() {
        // The level's scene is loaded, and one frame run, before the combat world is built into
        // it.
        UnityEngine.SceneManagement.SceneManager.RegisterScene("Area1_Level1", null);   // the level's scene, its objects built below
        UnityEngine.SceneManagement.SceneManager.LoadScene("Area1_Level1");
        Engine.RunFrames(1);
        Rewired.Player player;
        TakeTrapToBuildArea(12, out player);
        MetricsManager metrics = Singleton<MetricsManager>.Instance;
        metrics.trophyRequirements.Clear();                       // a build trophy in place of the title scene's
        // Five builds are required, but only one is made; the test checks that partial progress of
        // 1 is stored.
        metrics.trophyRequirements.Add(new TrophyRequirement { achievementName = AchievementName.UNLOCK_CHARACTER_CLU, statName = StatName.stat_build_count, requiredStat = 5 });
        Level level = Add<Level>(Root("Level"));   // its set-up is not played
        Add<LevelManager>(new GameObject("LevelManager")).level = level;
        // Builds count only between the start and completion calls that bracket the press below.
        metrics.OnLevelStart(level);

        Press(player, InputActionID.Build, true);                 // places the trap
        metrics.OnLevelComplete();

        TrophyData trophy = DataManager.Instance.playerData.trophyProgress.Find(t => t.achievementName == AchievementName.UNLOCK_CHARACTER_CLU);
        Assert.Equal(1, trophy.statProgress);
    }

    [Fact]
    public void ABuildableThatCannotBePaidForIsNotPlaced() {
        Rewired.Player player;
        // 5 chips are less than the trap's cost of 8.
        Hero hero = TakeTrapToBuildArea(5, out player);

        Press(player, InputActionID.Build, true);

        Assert.Null(GameObject.Find("SpikeTrap(Clone)"));
        Assert.Equal(5, DataManager.Instance.GetResourceAmount(ResourceTypes.Chip));
        // The hero keeps holding the trap in the build area, so another press could still place
        // it.
        Assert.Equal(PlayerStatus.ITEM_BUILDING, hero.getStatus());
    }

    [Fact]
    public void AStickPushedRightWithASlightTiltPicksTheRightSlot() {
        CombatWorld.Build();
        DataManager.Instance.currentGameData.unlockedSkills.Add(3);   // Bart's block, in the right slot beside his turret
        HeroOnGround(1);                                          // Bart
        Engine.RunFrames(2);
        Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);
        Press(player, InputActionID.Build, true);                 // opens the item menu
        player.SetAxis((int)InputActionID.Move, 1f);
        // 0.1 is inside the dead zone, so only the rightward push counts, and the right slot is
        // picked over the top one.
        player.SetAxis((int)InputActionID.MoveVertical, 0.1f);    // within the dead zone
        Engine.RunFrames(2);
        // The menu's item-name text shows which slot is selected.
        Assert.Equal("Block", Object.FindObjectOfType<HeroSelectingMenu>().itemNameText.text);
    }

    /// <summary>A spike trap Clu has placed, standing built, with the given health.</summary>
    static DestructibleBuilding PlacedTrap(int hp) {
        CombatWorld.Build();
        Hero hero = CombatWorld.Hero(Vector2.zero);
        Engine.RunFrames(1);
        GameObject trap = Object.Instantiate(ItemPrefab(SpikeTrapID));
        trap.GetComponent<Buildable>().Initialize(hero, SpikeTrapID, 1);
        Engine.RunFrames(1);
        DestructibleBuilding building = trap.GetComponent<DestructibleBuilding>();
        // The health is set only after a frame has let the trap finish setting up.
        building.SetCurrentHP(hp);
        return building;
    }

    [Theory]
    [InlineData(20, 8)]
    [InlineData(19, 7)]
    [InlineData(15, 5)]
    [InlineData(2, 0)]
    public void ADamagedBuildingRefundsOneUnitLessForEachSliceOfHealthItLost(int hp, int refund) {
        DestructibleBuilding building = PlacedTrap(hp);

        building.Refund();

        // The chips read are the refund alone, so the test relies on the combat world starting
        // with none. An undamaged trap returns all 8, losing a single point already costs one
        // chip, and a trap at 2 HP returns nothing.
        Assert.Equal(refund, DataManager.Instance.GetResourceAmount(ResourceTypes.Chip));
    }

    [Fact]
    public void BartsSwingRepairsADamagedTrapItHits() {
        HeroWorld.Play(false);
        HeroBart bart = (HeroBart)HeroWorld.Bart;
        // The switch hands control to Bart, whose swing the test needs; the trap stands one unit
        // to his right.
        HeroWorld.Clu.SwitchCharacter(Directions.RIGHT);
        GameObject trap = Object.Instantiate(ItemPrefab(SpikeTrapID), bart.transform.position + new Vector3(1f, 0f, 0f), Quaternion.identity);
        trap.GetComponent<Buildable>().Initialize(HeroWorld.Clu, SpikeTrapID, 1);
        Engine.RunFrames(2);
        DestructibleBuilding building = trap.GetComponent<DestructibleBuilding>();
        building.SetCurrentHP(15);

        Pad.Tap(InputActionID.Attack);                          // aim, then swing on release
        // No animation clip is played, so the swing's weapon trigger is enabled by hand.
        bart.weaponTrigger.gameObject.SetActive(true);          // the swing clip's hit frame
        Engine.RunFrames(1);

        // The swing brings the trap from 15 to 18 HP.
        Assert.Equal(18, building.health.currHP);
        // At 18 the trap is still below full health, so it can be repaired again.
        Assert.True(trap.GetComponent<Buildable>().IsRepairable());
    }

    [Fact]
    public void APlacedTurretFiresAtAnEnemyInFrontAndItsBulletHurtsIt() {
        CombatWorld.Build();
        Hero hero = CombatWorld.Hero(new Vector2(-5f, 0f));
        Engine.RunFrames(1);

        GameObject placed = Object.Instantiate(ItemPrefab(TurretID), Vector3.zero, Quaternion.identity);
        placed.GetComponent<Buildable>().Initialize(hero, TurretID, 1);    // as Hero.BuildItem places it
        // The ghost state is set by hand after Initialize, in the order the test's comment gives
        // for Hero.BuildItem.
        placed.GetComponent<Buildable>().SetState(BuildableState.GHOST);
        Engine.RunFrames(60);
        // Sixty frames with no enemy in sight leave no projectile in the scene.
        Assert.Null(Object.FindObjectOfType<Projectile>());        // nothing in sight yet
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(new Vector2(4f, 0f), 20);
        Engine.RunFrames(4);

        Projectile shot = Object.FindObjectOfType<Projectile>();
        // A velocity of 10 along +x sends the shot toward the enemy at x 4.
        Assert.Equal(new Vector2(10f, 0f), shot._rigidbody.velocity);
        // The hit is delivered by sending OnTriggerEnter2D with the enemy's body collider, not by
        // physics; HP is checked against a range rather than one value.
        shot.gameObject.SendMessage("OnTriggerEnter2D", enemy.bodyCollider);
        Assert.InRange(enemy.destructible.GetHP(), 14, 16);
    }
}
