using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The caravan hub as its scene holds it: the LevelManager with a CaravanLevel and its save point,
/// the shops shown by level range, and the world map's area and level nodes.
/// </summary>
public static class CaravanScene {
    public static AreaLevelID Lv(int area, int level) { return new AreaLevelID(area, level); }

    public static void SetUp() {
        LevelScene.LevelManagerObject<CaravanLevel>("Caravan", caravan => {
            caravan.musicOverrides = new List<CaravanLevel.MusicOverride>();
            caravan.bartControlRange = Range(Lv(9, 0), AreaLevelID.None);   // never in this game's two areas
            GameObject points = new GameObject("SavePoints");
            points.transform.SetParent(caravan.transform);
            new GameObject("SavePoint0").transform.SetParent(points.transform);
            caravan.shopsAnchor = new GameObject("Shops");
            caravan.shopsAnchor.transform.SetParent(caravan.transform);
            Shop("Workshop", caravan.shopsAnchor.transform, Range(Lv(0, 0), AreaLevelID.None));
            Shop("Upgrades", caravan.shopsAnchor.transform, Range(Lv(0, 1), AreaLevelID.None));
        });

        LevelScene.DamageManagerObject();
        GameObject map = new GameObject("WorldMap");
        map.AddComponent<WorldMapOverlay>();
        Area("Area1", map.transform, Lv(0, 0), Lv(0, 1));
        Area("Area2", map.transform, Lv(1, 0), Lv(1, 1));
    }

    static VisibilityRange Range(AreaLevelID show, AreaLevelID hide) {
        VisibilityRange range = new VisibilityRange();
        range.showAfterLevel = show;
        range.hideAfterLevel = hide;
        return range;
    }

    static void Shop(string name, Transform parent, VisibilityRange range) {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        go.SetActive(false);
        go.AddComponent<CaravanObjectVisibility>().visibilityRanges = new List<VisibilityRange> { range };
    }

    static void Area(string name, Transform parent, params AreaLevelID[] levels) {
        GameObject go = new GameObject(name, typeof(SpriteRenderer));
        go.SetActive(false);
        go.transform.SetParent(parent);
        AreaMapNode area = go.AddComponent<AreaMapNode>();
        area.visual = go.GetComponent<SpriteRenderer>();
        area.levelNodeOrder = new List<LevelMapNode>();
        foreach (AreaLevelID id in levels) {
            GameObject node = new GameObject(name + "_" + id.levelIndex, typeof(SpriteRenderer));
            node.SetActive(false);
            node.transform.SetParent(go.transform);
            LevelMapNode level = node.AddComponent<LevelMapNode>();
            level.visual = node.GetComponent<SpriteRenderer>();
            level.levelID = id;
            level.parentNode = area;
            area.levelNodeOrder.Add(level);
            node.SetActive(true);
        }
        go.SetActive(true);
    }

    /// <summary>
    /// A node as the world map selects it, locked when past the save's furthest level. No class in
    /// src drives the map from input (moves the selection, locks nodes, calls Confirm), so the
    /// tests do its part.
    /// </summary>
    public static T Node<T>(string name) where T : MapNode {
        T node = GameObject.Find(name).GetComponent<T>();
        LevelMapNode level = node as LevelMapNode;
        AreaMapNode area = node as AreaMapNode;
        AreaLevelID first = level != null ? level.levelID : area.levelNodeOrder[0].levelID;
        node.SetIsLocked(first > DataManager.Instance.currentGameData.nextLevel);
        return node;
    }

    /// <summary>A saved game in slot 1 whose furthest level is 1-2, loaded from its slot.</summary>
    public static void Play(int caravanConversation = 0) {
        LevelScene.Boot();
        SceneManager.RegisterScene("Caravan", SetUp);
        Engine.RunFrames(2);
        DataManager data = DataManager.Instance;
        data.ResetToInitialData(0);
        data.currentGameData.nextLevel = Lv(0, 1);
        data.currentGameData.currentLevel = Lv(0, 1);
        if (caravanConversation > 0) data.currentGameData.unlockedCaravanConversations.Add(caravanConversation);
        data.SaveCurrentGame();
        Engine.RunFrames(5);
        data.TryLoadLevelFromSlot(0);
        Engine.RunFrames(120);
    }
}

/// <summary>J19: the caravan hub, its world map and its save.</summary>
public class CaravanTests : GameTest {
    [Fact]
    public void CaravanShowsItsShopsAndTheMapStartsTheChosenLevelSavingOnTheWay() {
        CaravanScene.Play();
        Assert.Equal("Caravan", SceneManager.GetActiveScene().name);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Assert.True(GameObject.Find("Workshop") != null);
        Assert.True(GameObject.Find("Upgrades") == null);   // shown after 1-2 is beaten
        Assert.True(MenuManager.S.topBar.resourcesPanel.activeSelf);

        DataManager.Instance.SetResourceAmount(ResourceTypes.Chip, 7);   // chips won in the caravan
        WorldMapOverlay map = Object.FindObjectOfType<WorldMapOverlay>();
        MapNode first = CaravanScene.Node<AreaMapNode>("Area1").Confirm(map);
        Assert.Equal("Area1_0", first.name);
        MapNode chosen = CaravanScene.Node<LevelMapNode>("Area1_1");
        Assert.Null(chosen.Confirm(map));
        Engine.RunFrames(180);
        Assert.Equal("Area1_Level2", SceneManager.GetActiveScene().name);
        Assert.Equal(CaravanScene.Lv(0, 1), DataManager.Instance.currentGameData.currentLevel);
        Assert.Equal(7, DataManager.Instance.savedGames[0].GetResourceSaveData(ResourceTypes.Chip).amount);   // saved on leaving
    }

    [Theory]
    [InlineData("Area2")]        // its first level, 2-1, is past the save's furthest level 1-2
    [InlineData("Area2_0")]
    public void ALockedMapNodeStaysSelectedAndLoadsNothing(string node) {
        CaravanScene.Play();
        WorldMapOverlay map = Object.FindObjectOfType<WorldMapOverlay>();
        MapNode locked = node == "Area2" ? (MapNode)CaravanScene.Node<AreaMapNode>(node) : CaravanScene.Node<LevelMapNode>(node);
        Assert.Same(locked, locked.Confirm(map));
        Engine.RunFrames(120);
        Assert.False(GameManager.S.IsLoadingLevel());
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

        GameManager.S.TryLoadNextScene();
        Engine.RunFrames(30);
        Assert.Equal("Area2_Level1", SceneManager.GetActiveScene().name);
        SkipCaravanPopup popup = MenuManager.S.GetMenuGO(MenuType.SkipCaravanPopup).GetComponent<SkipCaravanPopup>();
        Assert.True(popup.gameObject.activeSelf);
        Pad.Down();
        Assert.Equal(popup.highlightButtonColor, popup.continueButton.color);
        Pad.Tap(InputActionID.UISubmit);        // Continue, without saving
        Engine.RunFrames(180);
        Assert.Equal("Area2_Level2", SceneManager.GetActiveScene().name);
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
        Assert.Contains(ShopWorld.Line(), new[] { "Want to record your progress?", "Back again? Let's write it down." });
        Pad.Tap(InputActionID.UISubmit);
        Engine.RunFrames(30);
        GameObject saveMenu = MenuManager.S.GetMenuGO(MenuType.SaveLoadMenu);
        Assert.True(saveMenu.activeSelf);
        Pad.Down();                       // slot 2, empty
        Pad.Tap(InputActionID.UISubmit);
        Pad.Tap(InputActionID.UISubmit);        // confirmed
        Assert.Equal(9, DataManager.Instance.savedGames[1].GetResourceSaveData(ResourceTypes.Chip).amount);
        Pad.Tap(InputActionID.UICancel);
        Engine.RunFrames(60);
        Assert.False(saveMenu.activeSelf);
        Assert.Equal("Good luck out there!", ShopWorld.Line());
        Pad.Tap(InputActionID.UISubmit);
        Engine.RunFrames(5);
        Assert.False(DialogController.S.IsConversationActive());
        Assert.False(place.isTriggered);
    }

    [Fact]
    public void AConversationUnlockedForTheCaravanPlaysOnceOnArrivalWithTheTopBarHidden() {
        CaravanScene.Play(31);
        Assert.True(DialogController.S.IsConversationActive());
        Assert.Contains(ShopWorld.Line(), new[] { "Want to record your progress?", "Back again? Let's write it down." });
        Assert.Empty(DataManager.Instance.currentGameData.unlockedCaravanConversations);
        Assert.False(MenuManager.S.topBar.resourcesPanel.activeSelf);
    }
}
