using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TitleScene;

/// <summary>
/// The level of LevelScene with a shopkeeper: a TriggeredShop selling the Workshop's items in the
/// title scene's shop menu.
/// </summary>
public static class ShopWorld {
    public static Hero Clu { get { return HeroManager.S.heroes[0]; } }


    /// <summary>Boots, starts a new game whose furthest level is 1-2, and loads the level (with addObjects' objects) and the shopkeeper.</summary>
    public static TriggeredShop Play(int chips, System.Action addObjects = null) {
        LevelScene.Play(addObjects, game => game.nextLevel = new AreaLevelID(0, 1));
        DataManager.Instance.SetResourceAmount(ResourceTypes.Chip, chips);
        TriggeredShop shop = Triggered<TriggeredShop>("Shopkeeper");
        shop.shopID = 1;
        shop.gameObject.SetActive(true);
        Engine.RunFrames(1);
        return shop;
    }



    /// <summary>Something the hero uses with the trigger button (tagged HeroTrigger), built inactive for the caller to fill and wake.</summary>
    public static T Triggered<T>(string name) where T : Component {
        GameObject go = Root(name, typeof(BoxCollider2D));
        go.tag = "HeroTrigger";
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        return Add<T>(go);
    }

    /// <summary>The hero walks up to the thing and presses the trigger button.</summary>
    public static void Use(Component thing) {
        Clu.heroTrigger.SendMessage("OnTriggerEnter2D", thing.GetComponent<Collider2D>());
        Pad.Tap(InputManager.S.triggerAction);
    }

    /// <summary>The hero walks up to the shopkeeper and presses the trigger button.</summary>
    public static void Enter(TriggeredShop shop) {
        Use(shop);
        Engine.RunFrames(5);   // the shop's greeting starts
    }

    /// <summary>The HUD's bottom bar, read without GetBottomBarUI (which shows it).</summary>
    public static BottomBarUI Bar { get { return MenuManager.S.hudCanvas.GetComponentInChildren<BottomBarUI>(true); } }

    /// <summary>The bottom bar's hints: each shown description with the key its button names.</summary>
    public static string Hints() {
        List<string> hints = new List<string>();
        foreach (GameObject group in Bar.buttonGroups) {
            if (!group.activeInHierarchy) continue;
            foreach (Text t in group.GetComponentsInChildren<Text>()) hints.Add(t.text);
        }
        return string.Join(" ", hints);
    }

    public static string Line() { return DialogController.S.dialogUI.dialogue.npcSubtitle.line.text; }

    /// <summary>Start pauses on the first tab; RB moves on to the equipment tab.</summary>
    public static EquipmentUI OpenEquipment() {
        Pad.Press(InputActionID.Start);
        Pad.Press(InputActionID.UIRightTrigger);
        return MenuManager.S.currentMenuGO.GetComponent<EquipmentUI>();
    }
}

/// <summary>Buying from the shop through the shopkeeper and the shop menu.</summary>
public class ShopTests : GameTest {
    [Fact]
    public void ShopkeeperSellsTheSelectedItemForChips() {
        TriggeredShop shop = ShopWorld.Play(50);
        ShopWorld.Enter(shop);
        Assert.True(MenuManager.S.IsShopActive());
        Assert.Contains(ShopWorld.Line(), new[] { "Welcome! Have a look around.", "Oh, customers! Take your time." });
        Assert.Equal("Select Return Back Escape", ShopWorld.Hints());   // the bottom bar's hints, with their keys
        Pad.Push(InputActionID.Move, 1f);                        // the Heavy Wrench, next to the turret upgrade
        Pad.Tap(InputActionID.UISubmit);        // asks to confirm
        Assert.Equal("<color=#FFEB04>Heavy Wrench</color> for <color=#FFEB04>40 chips</color>? Press again to buy.", ShopWorld.Line());   // name and cost in the highlight
        Pad.Tap(InputActionID.UISubmit);        // buys
        Assert.Equal(10, DataManager.Instance.GetResourceAmount(ResourceTypes.Chip));
        Assert.Contains((short)2, DataManager.Instance.currentGameData.unlockedWeapons);
        Assert.Equal("10", ShopWorld.Bar.chipGO.GetComponent<ResourceUI>().countText.text);
        Assert.Contains(ShopWorld.Line(), new[] { "Thanks! Use it well.", "Pleasure doing business." });
    }

    [Theory]
    [InlineData(30, false, 0, "You don't have enough chips for that.")]   // the wrench costs 40
    [InlineData(50, true, 0, "You already own that one.")]
    [InlineData(50, false, -1, "That one isn't for sale yet.")]          // the Longbow, under it: from area 2 on
    public void ShopkeeperRefusesWhenChipsAreShortOrTheItemIsOwnedOrLocked(int chips, bool owned, float down, string line) {
        TriggeredShop shop = ShopWorld.Play(chips);
        if (owned) DataManager.Instance.currentGameData.unlockedWeapons.Add(2);
        ShopWorld.Enter(shop);
        Pad.Push(InputActionID.Move, 1f);
        if (down != 0) Pad.Push(InputActionID.MoveVertical, down);
        Pad.Tap(InputActionID.UISubmit);
        Pad.Tap(InputActionID.UISubmit);
        Assert.Equal(line, ShopWorld.Line());
        Assert.Equal(chips, DataManager.Instance.GetResourceAmount(ResourceTypes.Chip));
        Assert.Equal(owned, DataManager.Instance.currentGameData.unlockedWeapons.Contains(2));
        Engine.RunFrames(150);                                   // past the counter's flash
        Assert.EndsWith("Select Return Back Escape", ShopWorld.Hints());   // the shop keeps its hints
    }

    [Fact]
    public void ShopTutorialTopsUpTheChipsHidesTheWayOutAndBuysOnTheFirstConfirm() {
        ShopWorld.Play(0);
        DialogController.S.TryPlaySequence("ShopTutorial(1, 3)");   // a tutorial conversation's command: shop 1, the wrench
        Engine.RunFrames(5);
        Assert.True(MenuManager.S.IsShopActive());
        Assert.Equal(40, DataManager.Instance.GetResourceAmount(ResourceTypes.Chip));   // just enough
        Assert.Equal("Select Return", ShopWorld.Hints());             // no Back
        Pad.Tap(InputActionID.UICancel);                       // ignored
        Pad.Tap(InputActionID.UISubmit);
        Engine.RunFrames(90);
        Assert.Equal(0, DataManager.Instance.GetResourceAmount(ResourceTypes.Chip));
        Assert.Contains((short)2, DataManager.Instance.currentGameData.unlockedWeapons);
        Assert.False(MenuManager.S.IsShopActive());
    }

    [Theory]
    [InlineData(600, true)]     // the deal: the Heavy Wrench for 500 chips
    [InlineData(100, false)]    // too few chips: "come back later", and the merchant can be asked again
    public void MerchantHagglesAnItemForChipsWhenThePlayerCanPay(int chips, bool bought) {
        ShopWorld.Play(chips);
        TriggeredShopNick nick = ShopWorld.Triggered<TriggeredShopNick>("Nick");
        nick.shopID = 1;
        nick.conversationID = 32;
        nick.nickConversations.Add(new TriggeredShopNick.NickConversation { bargainItem = "Heavy Wrench", itemID = 3, requiredChip = 500 });
        nick.gameObject.SetActive(true);
        Engine.RunFrames(1);
        ShopWorld.Use(nick);
        List<string> lines = new List<string>();
        for (int i = 0; i < 10 && DialogController.S.IsConversationActive(); i++) {   // "Sure.", then "Deal!"
            Engine.RunFrames(60);
            lines.Add(ShopWorld.Line());
            Pad.Tap(InputActionID.UISubmit);
        }
        Assert.False(DialogController.S.IsConversationActive());
        Assert.Contains(bought ? "A Heavy Wrench, just for you. 500 chips. Deal?" : "Come back when you have more chips.", lines);
        Assert.Equal(100, DataManager.Instance.GetResourceAmount(ResourceTypes.Chip));
        Assert.Equal(bought, DataManager.Instance.currentGameData.unlockedWeapons.Contains(2));
        Assert.Equal(!bought, nick.enabled && !nick.isTriggered);   // a deal is made once
    }

    [Fact]
    public void EquipmentTabListsOnlyTheUpgradeOfAChainBesideTheRifleAndRefusesAnEmptySlot() {
        ShopWorld.Play(0);
        InventoryManager.UnlockWeapon(HeroTypes.CLU, 3);                  // rewards: the Bow,
        InventoryManager.UnlockWeapon(HeroTypes.CLU, 4);                  // then the Longbow that upgrades it
        EquipmentUI ui = ShopWorld.OpenEquipment();
        EquipmentCard[] cards = ui.GetComponentsInChildren<EquipmentCard>();
        Assert.Equal("Rifle", ui.descriptionPanel.nameText.text);
        Pad.Push(InputActionID.Move, 1f);
        Assert.Equal("Longbow", ui.descriptionPanel.nameText.text);       // the Bow it replaced is not listed
        Pad.Push(InputActionID.Move, 1f);
        Assert.Equal(ui.lockSprite, cards[2].itemImage.sprite);
        Assert.False(ui.descriptionPanel.gameObject.activeSelf);          // an empty slot has nothing to describe
        Assert.Equal(ui.equippedColor, cards[0].backdropImage.color);     // the card left behind shows as equipped
        Pad.Tap(InputActionID.UISubmit);                          // refused
        Assert.Equal(ui.equippedColor, cards[0].backdropImage.color);
        Pad.Press(InputActionID.UICancel);
        Assert.False(ui.gameObject.activeInHierarchy);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Assert.Equal(7, InventoryManager.GetEquippedWeaponID(HeroTypes.CLU));
    }

    [Fact]
    public void AShotgunBoughtInTheShopIsChosenForBartInTheEquipmentTabAndFiredWhenHeLeads() {
        TriggeredShop shop = ShopWorld.Play(50, () => LevelManager.S.selectedHero = new[] { HeroTypes.CLU, HeroTypes.BART });
        ShopWorld.Enter(shop);
        Pad.Push(InputActionID.Move, 1f);
        Pad.Push(InputActionID.Move, 1f);                        // the grid scrolls to the Bow
        Pad.Push(InputActionID.MoveVertical, -1f);               // and the Shotgun under it
        Pad.Tap(InputActionID.UISubmit);
        Pad.Tap(InputActionID.UISubmit);
        Assert.Equal(20, DataManager.Instance.GetResourceAmount(ResourceTypes.Chip));
        Pad.Tap(InputActionID.UICancel);
        Engine.RunFrames(150);                                   // the farewell
        Assert.False(MenuManager.S.IsShopActive());

        EquipmentUI ui = ShopWorld.OpenEquipment();
        for (int i = 0; i < 5; i++) Pad.Push(InputActionID.Move, 1f);   // past Clu's four cards and Bart's wrench
        Assert.Equal("Shotgun", ui.descriptionPanel.nameText.text);
        Pad.Tap(InputActionID.UISubmit);
        Pad.Press(InputActionID.UICancel);                       // closing applies the choice
        Assert.Equal(8, InventoryManager.GetEquippedWeaponID(HeroTypes.BART));

        Pad.Tap(InputActionID.SwitchCharacterRight);             // Bart leads
        Engine.RunFrames(60);
        Pad.Tap(InputActionID.UISubmit);
        Engine.RunFrames(2);
        Hero bart = HeroManager.S.GetHero(HeroTypes.BART);
        Assert.Equal(bart, GameManager.S.GetPlayerInfo(0).currHero);
        Assert.IsType<HeroWeaponBartShotgun>(bart.currentWeapon);
        Pad.Tap(InputActionID.Attack);
        DestructibleWeapon blast = GameObject.Find("ShotgunBlast").GetComponent<DestructibleWeapon>();
        Assert.Equal(5, blast.attackDamage);
        Assert.True(blast.transform.position.x > bart.transform.position.x);   // in front of him
    }

    /// <summary>The text ids that data name, through lists, nested entries and the assets they refer to.</summary>
    static void TextIDs(object data, List<string> ids, HashSet<object> seen) {
        if (data == null || !seen.Add(data)) return;
        if (data is System.Collections.IEnumerable && !(data is string)) {
            foreach (object item in (System.Collections.IEnumerable)data) TextIDs(item, ids, seen);
            return;
        }
        System.Type type = data.GetType();
        if (type.Assembly != typeof(GameManager).Assembly || data is Component) return;
        for (System.Type t = type; t != null; t = t.BaseType) {
            foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly)) {
                object value = f.GetValue(data);
                if (f.IsDefined(typeof(LocalizedTextIDAttribute), true)) {
                    if (!string.IsNullOrEmpty(value as string)) ids.Add((string)value);
                } else if (value != null && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum) {
                    TextIDs(value, ids, seen);
                }
            }
        }
    }

    [Fact]
    public void EveryTextIDTheDataNameHasItsText() {
        TitleScene.SetUp();
        Engine.RunFrames(1);
        DataManager data = DataManager.Instance;
        List<string> ids = new List<string>();
        TextIDs(new object[] { data.sharedHeroData, data.shopData, data.relicData, data.areaLevelData }, ids, new HashSet<object>());
        Assert.Contains("Shop_WalletUpgrade_Name", ids);
        Assert.Empty(ids.FindAll(id => DialogController.S.GetLocalizedText(id) == null));
    }
}
