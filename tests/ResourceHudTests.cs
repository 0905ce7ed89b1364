/*
 * Tests that picked-up resources reach the wallet in DataManager and its HUD counters, from direct
 * pickups, growing and fading-in flowers, a lever-worked generator and a bought heart upgrade.
 * Each test starts a level through LevelScene.Play or ShopWorld.Play, sometimes with a setup
 * callback such as FlowerField or GeneratorRoom that places objects before the scene starts. It
 * then advances time with Engine.RunFrames and fakes a hero's contact by sending OnTriggerEnter2D
 * with the first hero's collider. Count and HeartSprites read the HUD back as plain strings, so
 * the assertions compare what the player would see.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TitleScene;

/// <summary>Resources picked up in a level reach the wallet and the HUD.</summary>
public class ResourceHudTests : GameTest {
    /// <summary>
    /// Looks through inactive counters too, so there are three outcomes: the shown count, "hidden"
    /// for a counter that exists but is not active in the hierarchy, and "none" when no counter has
    /// that type.
    /// </summary>
    static string Count(ResourceTypes type) {
        foreach (ResourceUI ui in MenuManager.S.topBar.GetComponentsInChildren<ResourceUI>(true)) {
            if (ui.resourceType == type) return ui.gameObject.activeInHierarchy ? ui.countText.text : "hidden";
        }
        return "none";
    }

    [Fact]
    public void PickupAddsToTheWalletAndTheTopBarShowsTheCount() {
        LevelScene.Play();
        GameObject go = new GameObject("ManaPickup", typeof(CircleCollider2D));
        Resource pickup = go.AddComponent<Resource>();
        pickup.resource = ResourceTypes.Mana;
        pickup.resourceAmount = 3;
        // A frame passes before the contact so the new pickup's start-up has run by the time it is
        // touched.
        Engine.RunFrames(1);
        go.SendMessage("OnTriggerEnter2D", HeroManager.S.heroes[0].GetComponent<Collider2D>());
        Engine.RunFrames(1);
        // Unity's overloaded equality makes a destroyed object compare equal to null while the C#
        // reference still exists, so this checks that the pickup removed itself once collected.
        Assert.True(go == null);
        Assert.Equal(3, DataManager.Instance.GetResourceAmount(ResourceTypes.Mana));
        Assert.Equal("3", Count(ResourceTypes.Mana));
    }

    [Fact]
    public void AChipPickedUpInTheLevelShowsTheWalletOnTheBottomBarForAMoment() {
        LevelScene.Play();
        BottomBarUI bar = ShopWorld.Bar;
        // The bottom bar starts hidden and appears only after a chip pickup.
        Assert.False(bar.gameObject.activeSelf);
        GameObject go = new GameObject("Chip", typeof(CircleCollider2D));
        // No resourceAmount is set, so the count of "1" checked below is the pickup's own default
        // amount.
        go.AddComponent<Resource>().resource = ResourceTypes.Chip;
        Engine.RunFrames(1);
        go.SendMessage("OnTriggerEnter2D", HeroManager.S.heroes[0].GetComponent<Collider2D>());
        Engine.RunFrames(30);
        Assert.True(bar.gameObject.activeSelf);
        Assert.True(bar.chipGO.activeSelf);
        Assert.False(bar.rpGO.activeSelf);
        Assert.Equal("1", bar.chipGO.GetComponent<ResourceUI>().countText.text);
        Engine.RunFrames(90);                                            // shown for a second, then faded out
        Assert.False(bar.gameObject.activeSelf);
    }

    /// <summary>
    /// Traced per row: Mana 8 + 5 = 13 is capped to 10; Chip 3 - 5 = -2 is clamped to 0; scrap
    /// gives ceil(3 * 1.5) = 5 RP, stored as 4 + 5 = 9.
    /// </summary>
    [Theory]
    [InlineData(ResourceTypes.Mana, 8, 5, ResourceTypes.Mana, 10)]              // the wallet holds 10
    [InlineData(ResourceTypes.Chip, 3, -5, ResourceTypes.Chip, 0)]              // never below zero
    [InlineData(ResourceTypes.RESOURCE_SCRAP1, 4, 3, ResourceTypes.RP, 9)]      // scrap counts as RP: 4 + ceil(3 * 1.5)
    public void WalletCapsDisplayedResourcesClampsAtZeroAndTurnsScrapIntoRP(ResourceTypes type, int held, int add, ResourceTypes stored, int expected) {
        LevelScene.Play();
        // Fixes the scrap rate so the third row's result does not depend on the scene's configured
        // value.
        GameManager.S.ruinhunterPointsPerScrap = 1.5f;
        DataManager.Instance.SetResourceAmount(stored, held);
        GameManager.S.AddResourceAmount(type, add);
        Assert.Equal(expected, DataManager.Instance.GetResourceAmount(stored));
        // Only the mana row reaches the cap, so only it checks that the top bar's counter shows 10
        // in the full colour.
        if (type == ResourceTypes.Mana) {
            ResourceUI counter = MenuManager.S.topBar.resourceUI;
            Assert.Equal("10", counter.countText.text);
            Assert.Equal(MenuManager.S.resourceColorFull, counter.countText.color);
        }
    }

    /// <summary>
    /// The level's resource manager, a mana flower near the start that grows a stage a second and
    /// one beside it that fades in over a second.
    /// </summary>
    static void FlowerField() {
        // The flowers are parented to this object, which also holds the ResourceManager and serves
        // as its resource anchor.
        GameObject managers = new GameObject("LevelManagers");
        managers.AddComponent<ResourceManager>().resourceAnchor = managers.transform;
        GameObject go = new GameObject("ManaFlower", typeof(SpriteRenderer), typeof(CircleCollider2D));
        // The flower stays inactive while its fields are set and is switched on last, so its
        // enable and start-up code sees a configured flower.
        go.SetActive(false);
        go.transform.SetParent(managers.transform);
        go.transform.position = new Vector3(2, 1, 0);
        ResourceFlower flower = go.AddComponent<ResourceFlower>();
        flower.resourceType = ResourceTypes.Mana;
        flower.stateSprites = new Sprite[4];
        flower.spawnTime = 3f;
        flower.resourceTrigger = go.GetComponent<CircleCollider2D>();
        go.SetActive(true);
        FadeInFlower(ResourceTypes.Mana, 4f, managers.transform);
    }

    /// <summary>A flower at x under parent that fades in over a second; one at the scene's root is an exploration flower.</summary>
    internal static ResourceFlowerFadeinType FadeInFlower(ResourceTypes type, float x, Transform parent, bool spawnAtStart = true) {
        // The same inactive-until-configured order as in FlowerField; a null parent leaves the
        // flower at the scene's root.
        GameObject fading = new GameObject("FadeIn" + type + "Flower", typeof(SpriteRenderer), typeof(CircleCollider2D));
        fading.SetActive(false);
        fading.transform.SetParent(parent);
        fading.transform.position = new Vector3(x, 1, 0);
        ResourceFlowerFadeinType fadeIn = fading.AddComponent<ResourceFlowerFadeinType>();
        fadeIn.resourceType = type;
        fadeIn.stateSprites = new Sprite[1];
        fadeIn.resourceTrigger = fading.GetComponent<CircleCollider2D>();
        fadeIn.isSpawnAtStart = spawnAtStart;
        fading.SetActive(true);
        return fadeIn;
    }

    /// <summary>
    /// Exploration flowers come up one kind after another while in view, a kind first seen
    /// mid-level (its part of the level switched on later) too.
    /// </summary>
    [Fact]
    public void ExplorationFlowersInViewFadeInKindAfterKindEvenAKindSwitchedOnMidLevel() {
        // Both flowers sit at the root with spawnAtStart false; the chip flower is switched off
        // during setup, so it first appears when it is enabled after the level has started.
        ResourceFlowerFadeinType mana = null, chip = null;
        LevelScene.Play(() => {
            new GameObject("LevelManagers").AddComponent<ResourceManager>();
            mana = FadeInFlower(ResourceTypes.Mana, 3f, null, false);
            chip = FadeInFlower(ResourceTypes.Chip, 5f, null, false);
            chip.gameObject.SetActive(false);
        });
        Assert.True(mana.resourceTrigger.enabled);
        chip.gameObject.SetActive(true);
        Engine.RunFrames(120);
        Assert.True(chip.resourceTrigger.enabled);
        Assert.True(mana.resourceTrigger.enabled);
    }

    [Fact]
    public void FlowerGrowsUntilItCanBePickedAndThePickGivesItsResourceAndStartsItOver() {
        // Traced: the grown flower gives 2 mana, then the fade-in flower adds 1, for 3; after each
        // pick the trigger is disabled again, which is the flower starting over.
        LevelScene.Play(FlowerField);
        ResourceFlower flower = Object.FindObjectOfType<ResourceFlower>();
        Assert.False(flower.resourceTrigger.enabled);                 // sprouting
        Engine.RunFrames(240);
        Assert.True(flower.resourceTrigger.enabled);                  // in full bloom
        flower.SendMessage("OnTriggerEnter2D", HeroManager.S.heroes[0].GetComponent<Collider2D>());
        Assert.Equal(2, DataManager.Instance.GetResourceAmount(ResourceTypes.Mana));
        Assert.Equal("2", Count(ResourceTypes.Mana));
        Assert.False(flower.resourceTrigger.enabled);

        ResourceFlowerFadeinType fadeIn = Object.FindObjectOfType<ResourceFlowerFadeinType>();
        Assert.True(fadeIn.resourceTrigger.enabled);                  // fully faded in
        fadeIn.SendMessage("OnTriggerEnter2D", HeroManager.S.heroes[0].GetComponent<Collider2D>());
        Assert.Equal(3, DataManager.Instance.GetResourceAmount(ResourceTypes.Mana));
        Assert.Equal("3", Count(ResourceTypes.Mana));
        Assert.False(fadeIn.resourceTrigger.enabled);
    }

    [Fact]
    public void HeartsShowTheSharedHealthAndABoughtHeartUpgradeAddsAHeartAndRefills() {
        // Starting with 50 RP, the heart upgrade costs all 50, which the zero balance checked
        // below bears out.
        TriggeredShop shop = ShopWorld.Play(0);                       // the HUD prefab holds the heart sprites, full to empty
        shop.shopID = 2;                                              // the upgrades stall
        // Enough RP for one purchase from the upgrades stall.
        DataManager.Instance.SetResourceAmount(ResourceTypes.RP, 50);
        HeroManager.S.AddSharedHealth(ShopWorld.Clu, -5);             // 12 - 5: one full heart, one at 3/4, one empty
        Assert.Equal(new[] { "Heart4/4", "Heart3/4", "Heart0/4" }, HeartSprites());

        ShopWorld.Enter(shop);
        for (int i = 0; i < 3; i++) Pad.Tap(InputActionID.UISubmit);   // look, ask, buy the first item
        // One more heart than the three shown before, and the sprites show every heart refilled to
        // full.
        Assert.Equal(4, DataManager.Instance.currentGameData.totalHearts);
        Assert.Equal(0, DataManager.Instance.GetResourceAmount(ResourceTypes.RP));
        Assert.Equal(new[] { "Heart4/4", "Heart4/4", "Heart4/4", "Heart4/4" }, HeartSprites());
    }

    static string[] HeartSprites() {
        List<string> names = new List<string>();
        // Inactive children are included, but only enabled images whose names start with "Heart"
        // are kept, so heart slots beyond the current total are left out: three names before the
        // upgrade, four after.
        foreach (Image heart in MenuManager.S.topBar.playerHealth.GetComponentsInChildren<Image>(true)) {
            if (heart.name.StartsWith("Heart") && heart.enabled) names.Add(heart.sprite.name);
        }
        return names.ToArray();
    }

    /// <summary>A pre-placed generator that charges in 2 s and drops a mana pickup while a hero works its lever.</summary>
    static void GeneratorRoom() {
        // Built inactive and switched on last, as the flower setups are, so the generator starts
        // with all of its references set.
        GameObject go = new GameObject("Generator", typeof(BoxCollider2D), typeof(Rigidbody2D));
        go.SetActive(false);
        go.transform.position = new Vector3(3, 1, 0);
        ResourceGenerator generator = go.AddComponent<ResourceGenerator>();
        generator.chargeTime = 2f;
        generator.setBlockEnableColliders = new Collider2D[0];
        GameObject lever = Child("Lever", go.transform, typeof(BoxCollider2D));
        // The lever carries the trigger collider and the control item that ShopWorld.Use works in
        // the test.
        lever.tag = "HeroTrigger";
        lever.GetComponent<BoxCollider2D>().isTrigger = true;
        generator.control = lever.AddComponent<TriggeredControlItem>();
        generator.control.moveHeroToTrigger = false;
        generator.dropItems = go.AddComponent<DropItems>();
        GameObject mana = Child("ManaDrop", MenuManager.S.loadingScreenPrefab.transform.parent, typeof(Rigidbody2D), typeof(CircleCollider2D));
        mana.AddComponent<Resource>().resource = ResourceTypes.Mana;
        // The single drop entry, a mana Resource, is what the test counts to see each drop.
        generator.dropItems.drops = new List<DropInfo> { new DropInfo { dropPrefab = mana } };
        generator.dropAnchor = Child("DropAnchor", go.transform).transform;
        GameObject bar = Child("Bar", go.transform, typeof(SpriteRenderer));
        generator.progressBar = bar.AddComponent<ProgressBar>();
        generator.progressBar.fillTransform = Child("Fill", bar.transform, typeof(SpriteRenderer)).transform;
        go.SetActive(true);
    }

    [Fact]
    public void GeneratorDropsAPickupWhenWorkedThenChargesBeforeTheNext() {
        LevelScene.Play(GeneratorRoom);
        // Works the lever once; the generator is already charged, so the first drop comes at once.
        ShopWorld.Use(GameObject.Find("Lever").transform);
        Assert.Single(Object.FindObjectsOfType<Resource>());            // charged at the start: one drop at once
        // Traced: 45 frames is too little for the next charge, and 45 + 30 = 75 frames is enough
        // for a second drop.
        Engine.RunFrames(45);
        Assert.Single(Object.FindObjectsOfType<Resource>());            // still charging
        Engine.RunFrames(30);                                           // worked, the 2 s charge takes 1 s
        Assert.Equal(2, Object.FindObjectsOfType<Resource>().Length);
    }
}
