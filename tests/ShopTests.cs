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


    /// <summary>The equipment menu prefab with Clu's panel of three cards.</summary>
    public static GameObject EquipmentPrefab() {
        GameObject go = Child("Equipment", MenuManager.S.loadingScreenPrefab.transform.parent, typeof(Canvas));
        EquipmentUI ui = go.AddComponent<EquipmentUI>();
        ui.descriptionPanel = TitleScene.DescriptionPanel(go.transform);
        ui.bottomBarDisplayOptions = go.AddComponent<BottomBarDisplayOptions>();
        ui.bottomBarDisplayOptions.rightAlignedOptions = new List<BottomBarDisplayOption>();
        ui.defaultColor = Color.white;
        ui.equippedColor = Color.green;
        ui.highlightColorP1 = Color.yellow;
        GameObject panelGO = Child("CluPanel", go.transform);
        EquipmentPanel panel = panelGO.AddComponent<EquipmentPanel>();
        panel.heroType = HeroTypes.CLU;
        panel.cardAnchor = Child("Cards", panelGO.transform).transform;
        for (int i = 0; i < 3; i++) {
            GameObject cardGO = Child("Card" + i, panel.cardAnchor, typeof(Image));
            cardGO.transform.localPosition = new Vector3(i, 0, 0);
            EquipmentCard card = cardGO.AddComponent<EquipmentCard>();
            card.backdropImage = cardGO.GetComponent<Image>();
            card.itemImage = Child("Item", cardGO.transform, typeof(Image)).GetComponent<Image>();
            card.labelBackdrop = Child("LabelBg", cardGO.transform, typeof(Image)).GetComponent<Image>();
            card.label = Label("Label", cardGO.transform, "");
        }
        ui.characterPanels = new List<EquipmentPanel> { panel };
        return go;
    }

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
}

/// <summary>J16: buying from the shop through the shopkeeper and the shop menu.</summary>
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
    public void EquipmentMenuListsTheUpgradedWeaponEquippedAndRefusesAnEmptySlot() {
        ShopWorld.Play(0);
        GameObject prefab = ShopWorld.EquipmentPrefab();
        InventoryManager.UnlockWeapon(HeroTypes.CLU, 4);                  // a reward: the Longbow upgrades the Bow
        GameObject menu = UnityEngine.Object.Instantiate(prefab);         // as the pause menu's equipment tab
        MenuManager.S.OpenMenu(menu);
        Engine.RunFrames(30);
        EquipmentUI ui = menu.GetComponent<EquipmentUI>();
        EquipmentCard[] cards = menu.GetComponentsInChildren<EquipmentCard>();
        Assert.Equal("Longbow", ui.descriptionPanel.nameText.text);        // the Bow it replaced is not listed
        Assert.Equal(ui.lockSprite, cards[1].itemImage.sprite);
        Pad.Push(InputActionID.Move, 1f);
        Assert.False(ui.descriptionPanel.gameObject.activeSelf);          // an empty slot has nothing to describe
        Assert.Equal(ui.equippedColor, cards[0].backdropImage.color);     // the card left behind shows as equipped
        Pad.Tap(InputActionID.UISubmit);                          // refused
        Assert.Equal(ui.equippedColor, cards[0].backdropImage.color);
        Pad.Tap(InputActionID.UICancel);
        Engine.RunFrames(30);
        Assert.False(menu.activeInHierarchy);
        Assert.Equal(4, InventoryManager.GetEquippedWeaponID(HeroTypes.CLU));
    }
}
