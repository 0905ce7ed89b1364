using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The level of LevelScene with a shopkeeper: the hero prefab carries its hero trigger, the
/// MenuManager prefab the shop menu, and the level a TriggeredShop selling the Workshop's items.
/// </summary>
public static class ShopWorld {
    public static Rewired.Player P1 { get { return Rewired.ReInput.players.GetPlayer(0); } }
    public static Hero Clu { get { return HeroManager.S.heroes[0]; } }

    /// <summary>A child object; its components wake only if the parent is active, as in a loaded prefab.</summary>
    public static GameObject Part(string name, Transform parent, params Type[] types) {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        foreach (Type t in types) go.AddComponent(t);
        return go;
    }

    static Text Label(string name, Transform parent) { return Part(name, parent, typeof(Text)).GetComponent<Text>(); }

    public static void Boot() {
        LevelScene.Boot();
        Transform prefabs = MenuManager.S.loadingScreenPrefab.transform.parent;
        HudPrefab.Complete(ShopPrefab(prefabs));
        AegisDialogueUI dialogue = DialogController.S.dialogUI;   // its prefab's bottom bar hints
        dialogue.bottomBarDisplayOptions = dialogue.gameObject.AddComponent<BottomBarDisplayOptions>();
        dialogue.bottomBarDisplayOptions.enabled = false;
        // The game's HeroManager lists every hero; the shop looks up whose weapon an item is.
        HeroManager.HeroPrefabInfo[] infos = { HeroManager.S.heroPrefabs[0], Info(HeroTypes.BART, typeof(HeroBart), prefabs),
            Info(HeroTypes.KOBO, typeof(HeroKobo), prefabs) };
        UnityEngine.Object.DestroyImmediate(HeroManager.S.gameObject);
        GameObject hm = new GameObject("HeroManager");
        hm.SetActive(false);
        HeroManager heroManager = hm.AddComponent<HeroManager>();
        heroManager.npcInfos = new List<HeroManager.NpcInfo>();
        heroManager.koboVisibilityRanges = new List<VisibilityRange>();
        heroManager.heroPrefabs = infos;
        hm.SetActive(true);
        GameObject clu = infos[0].heroPrefab;
        GameObject trigger = Part("HeroTrigger", clu.transform, typeof(BoxCollider2D));
        trigger.GetComponent<BoxCollider2D>().isTrigger = true;
        trigger.AddComponent<HeroTrigger>();
        GameObject hint = Part("InputHint", prefabs, typeof(SpriteRenderer));
        hint.AddComponent<ButtonGUIControl>().buttonSprite = hint.GetComponent<SpriteRenderer>();
        PoolManager.S.inputHintPrefab = hint;
    }

    static HeroManager.HeroPrefabInfo Info(HeroTypes type, Type heroClass, Transform prefabs) {
        HeroManager.HeroPrefabInfo info = new HeroManager.HeroPrefabInfo();
        info.heroType = type;
        info.heroPrefab = Part(type.ToString(), prefabs, heroClass);
        info.heroData = Resources.Load<HeroData>("Data/Heroes/" + type + "Data");
        return info;
    }

    public static ItemDescriptionPanel DescriptionPanel(Transform parent) {
        GameObject panelGO = Part("Description", parent);
        ItemDescriptionPanel panel = panelGO.AddComponent<ItemDescriptionPanel>();
        panel.nameText = Label("Name", panelGO.transform);
        panel.descriptionText = Label("Text", panelGO.transform);
        panel.statsText = Label("Stats", panelGO.transform);
        panel.icon = Part("Icon", panelGO.transform, typeof(Image)).GetComponent<Image>();
        panel.costIcons = new List<Image>();
        panel.costTexts = new List<Text>();
        return panel;
    }

    /// <summary>The equipment menu prefab with Clu's panel of three cards.</summary>
    public static GameObject EquipmentPrefab() {
        GameObject go = Part("Equipment", MenuManager.S.loadingScreenPrefab.transform.parent, typeof(Canvas));
        EquipmentUI ui = go.AddComponent<EquipmentUI>();
        ui.descriptionPanel = DescriptionPanel(go.transform);
        ui.bottomBarDisplayOptions = go.AddComponent<BottomBarDisplayOptions>();
        ui.bottomBarDisplayOptions.rightAlignedOptions = new List<BottomBarDisplayOption>();
        ui.defaultColor = Color.white;
        ui.equippedColor = Color.green;
        ui.highlightColorP1 = Color.yellow;
        GameObject panelGO = Part("CluPanel", go.transform);
        EquipmentPanel panel = panelGO.AddComponent<EquipmentPanel>();
        panel.heroType = HeroTypes.CLU;
        panel.cardAnchor = Part("Cards", panelGO.transform).transform;
        for (int i = 0; i < 3; i++) {
            GameObject cardGO = Part("Card" + i, panel.cardAnchor, typeof(Image));
            cardGO.transform.localPosition = new Vector3(i, 0, 0);
            EquipmentCard card = cardGO.AddComponent<EquipmentCard>();
            card.backdropImage = cardGO.GetComponent<Image>();
            card.itemImage = Part("Item", cardGO.transform, typeof(Image)).GetComponent<Image>();
            card.labelBackdrop = Part("LabelBg", cardGO.transform, typeof(Image)).GetComponent<Image>();
            card.label = Label("Label", cardGO.transform);
        }
        ui.characterPanels = new List<EquipmentPanel> { panel };
        return go;
    }

    static GameObject ShopPrefab(Transform prefabs) {
        GameObject go = Part("Shop", prefabs, typeof(Canvas));
        BottomBarDisplayOptions bar = go.AddComponent<BottomBarDisplayOptions>();
        bar.leftAlignedOptions = new List<BottomBarDisplayOption>();
        bar.rightAlignedOptions = new List<BottomBarDisplayOption> {
            new BottomBarDisplayOption("Menu/Select", new[] { InputActionID.UISubmit }),
            new BottomBarDisplayOption("Menu/Back", new[] { InputActionID.Cancel }) };
        bar.showChip = true;
        GameObject menuGO = Part("ItemMenu", go.transform);
        ShopItemMenu menu = menuGO.AddComponent<ShopItemMenu>();
        menu.leftArrow = Part("Left", menuGO.transform, typeof(Image)).GetComponent<Image>();
        menu.rightArrow = Part("Right", menuGO.transform, typeof(Image)).GetComponent<Image>();
        menu.cardAnchor = Part("Cards", menuGO.transform).transform;
        for (int i = 0; i < 4; i++) {
            GameObject slot = Part("Card" + i, menu.cardAnchor);
            slot.transform.localPosition = new Vector3(i % 2, -(i / 2), 0);
            if (i > 0) continue;
            ShopItemCard card = slot.AddComponent<ShopItemCard>();
            card.icon = Part("Icon", slot.transform, typeof(Image)).GetComponent<Image>();
            card.cardBG = slot.AddComponent<Image>();
            card.labelBackdrop = Part("LabelBg", slot.transform, typeof(Image)).GetComponent<Image>();
            card.label = Label("Label", slot.transform);
            menu.itemCard0 = card;
        }
        menu.descriptionPanel = DescriptionPanel(menuGO.transform);
        ShopUI ui = go.AddComponent<ShopUI>();
        ui.shopItemMenu = menu;
        ui.bottomBarOptions = bar;
        ui.itemCardParams = new ItemCardParams();
        ui.dialogueDatabase = Resources.Load<PixelCrushers.DialogueSystem.DialogueDatabase>("Dialogue/DialogueDatabase");
        ui.chipCostTextID = "Shop/ChipCost";
        ui.rpCostTextID = "Shop/RPCost";
        ui.buyTextID = "Shop/Buy";
        ui.freeTextID = "Shop/Free";
        ui.soldTextID = "Shop/Sold";
        ui.lockedTextID = "Shop/Locked";
        return go;
    }

    /// <summary>Boots, starts a new game whose furthest level is 1-2, and loads the level with the shopkeeper.</summary>
    public static TriggeredShop Play(int chips, bool boot = true) {
        if (boot) Boot();
        Engine.RunFrames(2);
        DataManager.Instance.ResetToInitialData(0);
        DataManager.Instance.currentGameData.nextLevel = new AreaLevelID(0, 1);
        GameManager.S.LoadBonusLevel(DataManager.Instance.areaLevelData.GetBonusLevelData(LevelScene.Name));
        Engine.RunFrames(120);
        DataManager.Instance.SetResourceAmount(ResourceTypes.Chip, chips);
        GameObject go = new GameObject("Shopkeeper", typeof(BoxCollider2D));
        go.SetActive(false);
        go.tag = "HeroTrigger";
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        TriggeredShop shop = go.AddComponent<TriggeredShop>();
        shop.shopID = 1;
        shop.conversationOverrides = new List<TriggeredShop.ShopConversation>();
        shop.tutorials = new List<TriggeredShop.ShopTutorial>();
        go.SetActive(true);
        Engine.RunFrames(1);
        return shop;
    }

    public static void Press(InputActionID action) {
        P1.SetButton((int)action, true);
        Engine.RunFrames(1);
        P1.SetButton((int)action, false);
        Engine.RunFrames(1);
    }

    public static void Stick(float x, float y) {
        P1.SetAxis((int)InputActionID.Move, x);
        P1.SetAxis((int)InputActionID.MoveVertical, y);
        Engine.RunFrames(1);
        P1.SetAxis((int)InputActionID.Move, 0);
        P1.SetAxis((int)InputActionID.MoveVertical, 0);
        Engine.RunFrames(1);
    }

    /// <summary>The hero walks up to the shopkeeper and presses the trigger button.</summary>
    public static void Enter(TriggeredShop shop) {
        Clu.heroTrigger.SendMessage("OnTriggerEnter2D", shop.GetComponent<Collider2D>());
        Press(InputManager.S.triggerAction);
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
        ShopWorld.Stick(1f, 0f);                        // the Heavy Wrench, next to the turret upgrade
        ShopWorld.Press(InputActionID.UISubmit);        // asks to confirm
        ShopWorld.Press(InputActionID.UISubmit);        // buys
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
        ShopWorld.Stick(1f, 0f);
        if (down != 0) ShopWorld.Stick(0f, down);
        ShopWorld.Press(InputActionID.UISubmit);
        ShopWorld.Press(InputActionID.UISubmit);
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
        ShopWorld.Press(InputActionID.UICancel);                       // ignored
        ShopWorld.Press(InputActionID.UISubmit);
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
        GameObject go = new GameObject("Nick", typeof(BoxCollider2D));
        go.SetActive(false);
        go.tag = "HeroTrigger";
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        TriggeredShopNick nick = go.AddComponent<TriggeredShopNick>();
        nick.shopID = 1;
        nick.conversationID = 32;
        nick.visibilityRanges = new List<VisibilityRange>();
        nick.nickConversations = new List<TriggeredShopNick.NickConversation> {
            new TriggeredShopNick.NickConversation { bargainItem = "Heavy Wrench", itemID = 3, requiredChip = 500 } };
        go.SetActive(true);
        Engine.RunFrames(1);
        ShopWorld.Clu.heroTrigger.SendMessage("OnTriggerEnter2D", go.GetComponent<Collider2D>());
        ShopWorld.Press(InputManager.S.triggerAction);
        List<string> lines = new List<string>();
        for (int i = 0; i < 10 && DialogController.S.IsConversationActive(); i++) {   // "Sure.", then "Deal!"
            Engine.RunFrames(60);
            lines.Add(ShopWorld.Line());
            ShopWorld.Press(InputActionID.UISubmit);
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
        ShopWorld.Stick(1f, 0f);
        Assert.False(ui.descriptionPanel.gameObject.activeSelf);          // an empty slot has nothing to describe
        Assert.Equal(ui.equippedColor, cards[0].backdropImage.color);     // the card left behind shows as equipped
        ShopWorld.Press(InputActionID.UISubmit);                          // refused
        Assert.Equal(ui.equippedColor, cards[0].backdropImage.color);
        ShopWorld.Press(InputActionID.UICancel);
        Engine.RunFrames(30);
        Assert.False(menu.activeInHierarchy);
        Assert.Equal(4, InventoryManager.GetEquippedWeaponID(HeroTypes.CLU));
    }
}
