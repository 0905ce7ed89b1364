/*
 * Builds the caravan hub in code and plays it from a saved game. CaravanScene.SetUp gives a
 * LevelManager a CaravanLevel with one save point and two shops gated by level ranges, then adds
 * the world-map table and the DumbKobo trigger. Play registers that builder, writes a save whose
 * current and next level are both 1-2, and reaches the hub by loading that slot. The tests then
 * drive the hub with the virtual pad: the map, cancel, the skip-caravan popup after 2-1, the save
 * place and an unlocked conversation. Most tests start from Play and rely on its fixed frame
 * counts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The caravan hub as its scene holds it: the LevelManager with a CaravanLevel and its save point,
/// the shops shown by level range, and the table where the world map opens.
/// </summary>
public static class CaravanScene {
    /// <summary>
    /// Indices are zero-based, as the assertions show: Lv(0, 1) is the level called 1-2, scene
    /// Area1_Level2, and Lv(1, 0) is 2-1.
    /// </summary>
    public static AreaLevelID Lv(int area, int level) { return new AreaLevelID(area, level); }

    public static void SetUp() {
        LevelScene.LevelManagerObject<CaravanLevel>("Caravan", caravan => {
            caravan.musicOverrides = new List<CaravanLevel.MusicOverride>();
            caravan.bartControlRange = Range(Lv(9, 0), AreaLevelID.None);   // never in this game's two areas
            // The one save point is an empty child under a SavePoints container parented to the
            // caravan.
            GameObject points = new GameObject("SavePoints");
            points.transform.SetParent(caravan.transform);
            new GameObject("SavePoint0").transform.SetParent(points.transform);
            caravan.shopsAnchor = new GameObject("Shops");
            caravan.shopsAnchor.transform.SetParent(caravan.transform);
            // Workshop's range opens at 1-1 and Upgrades' at 1-2. With the save's furthest level
            // at 1-2, the first test finds Workshop but not Upgrades.
            Shop("Workshop", caravan.shopsAnchor.transform, Range(Lv(0, 0), AreaLevelID.None));
            Shop("Upgrades", caravan.shopsAnchor.transform, Range(Lv(0, 1), AreaLevelID.None));
        });

        LevelScene.DamageManagerObject();
        TriggeredOpenMenu map = ShopWorld.Triggered<TriggeredOpenMenu>("WorldMapTable");
        map.menuType = MenuType.WorldMap;
        map.gameObject.SetActive(true);
        TriggeredDumbKobo kobo = ShopWorld.Triggered<TriggeredDumbKobo>("DumbKobo");
        kobo.conversationID = 41;   // Kobo/Menu
        kobo.hallOfBuildersLevelKey = AreaLevelData.BonusLevelKey.HallOfBuilders;
        kobo.gameObject.SetActive(true);
    }

    /// <summary>
    /// Every call in this class passes AreaLevelID.None as the hide bound, so only the show bound
    /// differs between ranges.
    /// </summary>
    static VisibilityRange Range(AreaLevelID show, AreaLevelID hide) {
        VisibilityRange range = new VisibilityRange();
        range.showAfterLevel = show;
        range.hideAfterLevel = hide;
        return range;
    }

    static void Shop(string name, Transform parent, VisibilityRange range) {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        // Shop leaves the object inactive, and Unity defers a component's Awake until its object
        // is active. Yet the first test finds Workshop with GameObject.Find, which returns only
        // active objects. So an in-range shop is switched on once the level runs.
        go.SetActive(false);
        go.AddComponent<CaravanObjectVisibility>().visibilityRanges = new List<VisibilityRange> { range };
    }

    /// <summary>A saved game in slot 1 whose furthest level is 1-2, loaded from its slot.</summary>
    public static void Play(int caravanConversation = 0) {
        LevelScene.Boot();
        SceneManager.RegisterScene("Caravan", SetUp);
        Engine.RunFrames(2);
        DataManager data = DataManager.Instance;
        // Slot index 0 is what the summary calls slot 1. The same index is saved below and then
        // loaded.
        data.ResetToInitialData(0);
        data.currentGameData.nextLevel = Lv(0, 1);
        data.currentGameData.currentLevel = Lv(0, 1);
        // The default of 0 unlocks nothing. A positive ID is added before saving, so it travels
        // with the slot into the hub.
        if (caravanConversation > 0) data.currentGameData.unlockedCaravanConversations.Add(caravanConversation);
        // The hub is reached by loading this saved slot rather than by LoadLevel, so the 1-2
        // progress must be written first.
        data.SaveCurrentGame();
        Engine.RunFrames(5);
        data.TryLoadLevelFromSlot(0);
        Engine.RunFrames(120);
    }
}

/// <summary>The caravan hub, its world map and its save.</summary>
public class CaravanTests : GameTest {
    static WorldMapOverlay Map() { return MenuManager.S.GetMenuGO(MenuType.WorldMap).GetComponent<WorldMapOverlay>(); }
    static void Confirm() { Pad.Tap(InputActionID.UISubmit); }
    static void Right() { Pad.Push(InputActionID.Move, 1f); }
    static void Left() { Pad.Push(InputActionID.Move, -1f); }

    [Fact]
    public void CaravanShowsItsShopsAndTheMapStartsTheChosenLevelSavingOnTheWay() {
        CaravanScene.Play();
        Assert.Equal("Caravan", SceneManager.GetActiveScene().name);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Assert.True(GameObject.Find("Workshop") != null);
        Assert.True(GameObject.Find("Upgrades") == null);   // shown after 1-2 is beaten
        Assert.True(MenuManager.S.topBar.resourcesPanel.activeSelf);

        // The amount is set after Play's save. Seven chips can only reach slot index 0 if leaving
        // through the map saves again.
        DataManager.Instance.SetResourceAmount(ResourceTypes.Chip, 7);   // chips won in the caravan
        ShopWorld.Use(GameObject.Find("WorldMapTable").GetComponent<TriggeredOpenMenu>());
        WorldMapOverlay map = Map();
        Assert.True(map.gameObject.activeSelf);
        Assert.Equal("Onisci Marsh", map.nameText.text);    // the area of the next level, 1-2
        Right();
        Assert.Equal("Frozen Peaks", map.nameText.text);
        Confirm();                                          // its first level, 2-1, is past 1-2: refused
        Assert.Equal("Frozen Peaks", map.nameText.text);
        // Left returns to Onisci Marsh. Confirm then opens its levels on the first, 1-1 "Marsh
        // Outskirts", not on the next level 1-2.
        Left();
        Confirm();
        Assert.Equal("Onisci Marsh 1.1", map.prefixText.text);
        Assert.Equal("Marsh Outskirts", map.nameText.text);
        Assert.Equal(3, map.rewardImages.FindAll(i => i.gameObject.activeSelf).Count);   // beaten: its three rewards
        Right();
        Assert.Equal("Marsh Ruins", map.nameText.text);
        Assert.DoesNotContain(map.rewardImages, i => i.gameObject.activeSelf);
        Confirm();
        Engine.RunFrames(180);
        Assert.Equal("Area1_Level2", SceneManager.GetActiveScene().name);
        // The scene name counts from one while Lv counts from zero. The current level stays at
        // Lv(0, 1) after the map starts it.
        Assert.Equal(CaravanScene.Lv(0, 1), DataManager.Instance.currentGameData.currentLevel);
        Assert.Equal(7, DataManager.Instance.savedGames[0].GetResourceSaveData(ResourceTypes.Chip).amount);   // saved on leaving
    }

    [Fact]
    public void CancelStepsBackFromALevelToItsAreaThenLeavesTheMapWhichTheTableOpensAgain() {
        CaravanScene.Play();
        TriggeredOpenMenu table = GameObject.Find("WorldMapTable").GetComponent<TriggeredOpenMenu>();
        ShopWorld.Use(table);
        WorldMapOverlay map = Map();
        Confirm();
        Assert.Equal("Marsh Outskirts", map.nameText.text);
        // The first cancel steps back from the level list to the area; the second one below closes
        // the map and the menu together.
        Pad.Tap(InputActionID.UICancel);
        Assert.Equal("Onisci Marsh", map.nameText.text);
        Pad.Tap(InputActionID.UICancel);
        Assert.False(map.gameObject.activeSelf);
        Assert.False(MenuManager.S.isMenuOpen);
        // No second ShopWorld.Use is needed. Tapping the trigger action alone reopens the map from
        // the same table.
        Pad.Tap(InputManager.S.triggerAction);
        Assert.True(map.gameObject.activeSelf);
        // Running on shows that reopening the map does not by itself leave the caravan.
        Engine.RunFrames(120);
        Assert.Equal("Caravan", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LeavingALevelThatSkipsTheCaravanOffersTheSkipPopupWhoseContinueStartsTheNextLevel() {
        LevelScene.Boot();
        SceneManager.RegisterScene("Area2_Level1", LevelScene.Scene());
        Engine.RunFrames(2);
        DataManager data = DataManager.Instance;
        data.ResetToInitialData(0);
        data.currentGameData.currentLevel = CaravanScene.Lv(1, 0);
        data.currentGameData.nextLevel = CaravanScene.Lv(1, 1);   // 2-1 just beaten
        GameManager.S.LoadLevel("Area2_Level1");
        Engine.RunFrames(120);

        // TryLoadNextScene does not leave at once: after 30 frames Area2_Level1 is still active
        // and the popup is open.
        GameManager.S.TryLoadNextScene();
        Engine.RunFrames(30);
        Assert.Equal("Area2_Level1", SceneManager.GetActiveScene().name);
        SkipCaravanPopup popup = MenuManager.S.GetMenuGO(MenuType.SkipCaravanPopup).GetComponent<SkipCaravanPopup>();
        Assert.True(popup.gameObject.activeSelf);
        // One step down moves the highlight to Continue, checked by its colour equalling
        // highlightButtonColor.
        Pad.Down();
        Assert.Equal(popup.highlightButtonColor, popup.continueButton.color);
        Pad.Tap(InputActionID.UISubmit);        // Continue, without saving
        Engine.RunFrames(180);
        Assert.Equal("Area2_Level2", SceneManager.GetActiveScene().name);
        // The current level now equals the nextLevel set before loading, 2-2.
        Assert.Equal(CaravanScene.Lv(1, 1), data.currentGameData.currentLevel);
    }

    [Fact]
    public void SavePlaceGreetsOpensTheSaveMenuThenSaysGoodbyeAndCanBeUsedAgain() {
        CaravanScene.Play();
        TriggeredSavePlace place = ShopWorld.Triggered<TriggeredSavePlace>("SavePlace");
        place.conversationID = 31;
        place.gameObject.SetActive(true);
        Engine.RunFrames(1);
        DataManager.Instance.SetResourceAmount(ResourceTypes.Chip, 9);
        ShopWorld.Use(place);
        Engine.RunFrames(60);
        // The greeting is checked against both lines the test accepts.
        Assert.Contains(ShopWorld.Line(), new[] { "Want to record your progress?", "Back again? Let's write it down." });
        Pad.Tap(InputActionID.UISubmit);
        Engine.RunFrames(30);
        GameObject saveMenu = MenuManager.S.GetMenuGO(MenuType.SaveLoadMenu);
        Assert.True(saveMenu.activeSelf);
        Pad.Down();                       // slot 2, empty
        Pad.Tap(InputActionID.UISubmit);
        Pad.Tap(InputActionID.UISubmit);        // confirmed
        // Nine chips, set after Play's save, are found in savedGames[1]. So this save went to the
        // slot chosen one step down.
        Assert.Equal(9, DataManager.Instance.savedGames[1].GetResourceSaveData(ResourceTypes.Chip).amount);
        Pad.Tap(InputActionID.UICancel);
        Engine.RunFrames(60);
        Assert.False(saveMenu.activeSelf);
        Assert.Equal("Good luck out there!", ShopWorld.Line());
        Pad.Tap(InputActionID.UISubmit);
        Engine.RunFrames(5);
        Assert.False(DialogController.S.IsConversationActive());
        // After the goodbye both the conversation and the place's triggered flag are cleared, so
        // the place can be used again.
        Assert.False(place.isTriggered);
    }

    [Fact]
    public void AConversationUnlockedForTheCaravanPlaysOnceOnArrivalWithTheTopBarHidden() {
        // Conversation 31 is the save place's greeting. Here it is unlocked in the save rather
        // than started by the trigger.
        CaravanScene.Play(31);
        Assert.True(DialogController.S.IsConversationActive());
        Assert.Contains(ShopWorld.Line(), new[] { "Want to record your progress?", "Back again? Let's write it down." });
        // The ID is removed from the unlocked list once it plays, so a later arrival would not
        // play it again.
        Assert.Empty(DataManager.Instance.currentGameData.unlockedCaravanConversations);
        // The resources panel is hidden while it plays, unlike the first test where it shows on
        // arrival.
        Assert.False(MenuManager.S.topBar.resourcesPanel.activeSelf);
    }
}
