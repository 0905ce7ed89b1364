/*
 * Builds the credits scene and the backer minigame scene in code and drives the game's ending
 * through them. CreditsScene sets up a scrolling CreditsUI with four staff entries, a final card
 * and a hidden results panel. MinigameScene adds, on top of a level, a 20 by 6 room, two name
 * anchors, a shootable name template, a chip drop, a tower base and a results menu. The tests
 * cover the credits and summary, the DumbKobo route to the minigame, and minigame scoring. Child
 * comes in through the static import of TitleScene.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TitleScene;

/// <summary>The credits scene as its scene file holds it: the scrolling staff credits, the final card and the run summary.</summary>
public static class CreditsScene {
    /// <summary>
    /// The canvas is built inactive and only activated at the end. Unity defers CreditsUI's Awake
    /// and OnEnable on an inactive object, so they run after every field below is set.
    /// </summary>
    public static void SetUp() {
        GameObject go = new GameObject("CreditsCanvas", typeof(RectTransform), typeof(Canvas));
        go.SetActive(false);
        RectTransform root = go.GetComponent<RectTransform>();
        root.sizeDelta = new Vector2(320, 180);
        CreditsUI credits = go.AddComponent<CreditsUI>();
        credits.rootTransform = root;
        credits.scrollSpeed = 120;
        credits.textPrefab = Child("CreditText", go.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        credits.textPrefab.GetComponent<RectTransform>().sizeDelta = new Vector2(320, 60);
        credits.staffCredits = new List<CreditsUI.StaffData>();
        // Each entry shows up as a Text named after its title. Its text is the italic title, a
        // blank line, the name and a blank line, as the first credits test checks for Design.
        foreach (string title in new[] { "Design", "Programming", "Art", "Music" }) {
            credits.staffCredits.Add(new CreditsUI.StaffData { title = title, name = title + " Person" });
        }
        credits.finalCredit = Child("TheEnd", go.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        // The results panel starts hidden. The first test waits for it to become active before
        // reading the summary.
        credits.finalResultsRoot = Child("Results", go.transform);
        credits.finalResultsRoot.SetActive(false);
        credits.finalResultsTextLeft = Child("Left", credits.finalResultsRoot.transform, typeof(Text)).GetComponent<Text>();
        credits.finalResultsTextRight = Child("Right", credits.finalResultsRoot.transform, typeof(Text)).GetComponent<Text>();
        // Only the left column gets a text ID. The right column holds the values, and the first
        // test reads the first six of its lines.
        credits.finalResultsTextLeftID = "Credits/Results";
        go.SetActive(true);
    }
}

/// <summary>
/// The backer minigame's scene: a room whose top the names leave through, the level's managers,
/// the name template (a shootable CreditTarget), chip drops, the tower base and the results menu.
/// </summary>
public static class MinigameScene {
    public const string Name = "CreditsMinigame";
    /// <summary>
    /// The chip template is parented under the same object that holds the menu's loading screen
    /// prefab.
    /// </summary>
    static Transform Prefabs { get { return MenuManager.S.loadingScreenPrefab.transform.parent; } }

    public static void SetUp() {
        // LevelScene.SetUp runs first, so the minigame sits in a normal level with its managers
        // before its own objects are added.
        LevelScene.SetUp();
        GameObject room = new GameObject("Room", typeof(BoxCollider2D));
        room.GetComponent<BoxCollider2D>().size = new Vector2(20, 6);   // up to y = 3
        room.AddComponent<Room>().cameraBounds = room.GetComponent<BoxCollider2D>();
        new GameObject("ResourceManager").AddComponent<ResourceManager>();
        LevelScene.DamageManagerObject().isEquipmentColorEnabled = false;

        GameObject go = new GameObject("Minigame");
        go.SetActive(false);
        CreditsMinigame game = go.AddComponent<CreditsMinigame>();
        game.canvas = Child("Canvas", go.transform, typeof(Canvas)).GetComponent<Canvas>();
        game.scoreText = Child("Score", game.canvas.transform, typeof(Text)).GetComponent<Text>();
        game.nameAnchors = new List<Transform>();
        // The anchors sit at (0, -3) and (4, -3), on the bottom edge of the 6-high room centred at
        // the origin. The names start there and leave through the top at y = 3.
        for (int i = 0; i < 2; i++) {
            GameObject anchor = Child("Anchor" + i, go.transform);
            anchor.transform.position = new Vector3(4 * i, -3, 0);
            game.nameAnchors.Add(anchor.transform);
        }
        // The template gets a Destructible with no collidable subobjects. This is the piece the
        // test's sword hits to break a name.
        GameObject name = Child("Name", go.transform, typeof(TextMesh), typeof(BoxCollider2D), typeof(Destructible));
        CreditTarget target = name.AddComponent<CreditTarget>();
        target.textMesh = name.GetComponent<TextMesh>();
        target.boxCollider = name.GetComponent<BoxCollider2D>();
        target.destructible = name.GetComponent<Destructible>();
        target.destructible.collidableSubobjects = new CollisionRelay[0];
        game.namePrefab = name;
        // Each chip is worth 5. One broken name dropping one chip is why a single pickup leaves
        // the score at "5".
        GameObject chip = Child("Chip", Prefabs, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(SpriteRenderer));
        Resource resource = chip.AddComponent<Resource>();
        resource.resource = ResourceTypes.Chip;
        resource.resourceAmount = 5;
        // A single threshold from 0 points means every name, at any score, uses white and drops
        // the chip.
        game.pointColorThresholds = new List<CreditsMinigame.PointColorThreshold> { new CreditsMinigame.PointColorThreshold {
            pointThreshold = 0, color = Color.white, drops = new List<DropInfo> { new DropInfo { dropPrefab = chip } } } };
        GameObject tdBase = Child("TowerBase", go.transform, typeof(BoxCollider2D));
        game.tdBase = tdBase.AddComponent<TowerDefenseBase>();
        game.tdBase.explodeCollider = tdBase.GetComponent<BoxCollider2D>();
        game.tdBaseCollisionRelay = tdBase.AddComponent<CollisionRelay>();
        game.resultsUI = Results(go.transform);
        go.SetActive(true);
    }

    static MinigameResultsUI Results(Transform parent) {
        GameObject go = Child("Results", parent, typeof(Canvas));
        go.SetActive(false);
        MinigameResultsUI ui = go.AddComponent<MinigameResultsUI>();
        ui.finalScore = Child("Score", go.transform, typeof(Text)).GetComponent<Text>();
        ui.highScoreLabel = Child("HighScoreLabel", go.transform);
        ui.highScoreText = Child("HighScore", go.transform, typeof(Text)).GetComponent<Text>();
        ui.prizes = new List<MinigameResultsUI.MinigamePrizeInfo>();
        // Each prize pays four chips per point: 5 points gives 20 chips and 100 points gives 400.
        // The theory's first case expects 20.
        foreach (int points in new[] { 5, 100 }) {
            GameObject prize = Child("Prize" + points, go.transform, typeof(Image));
            ui.prizes.Add(new MinigameResultsUI.MinigamePrizeInfo {
                pointLabel = Child("Points", prize.transform, typeof(Text)).GetComponent<Text>(),
                chipLabel = Child("Chips", prize.transform, typeof(Text)).GetComponent<Text>(),
                icon = prize.GetComponent<Image>(), pointThreshold = points, chipAmount = points * 4 });
        }
        ui.pointTextID = "Minigame/Points";
        ui.chipTextID = "Shop/ChipCost";
        return ui;
    }
}

/// <summary>The end of the game: credits, the run summary, and the backer minigame.</summary>
public class CreditsTests : GameTest {
    [Fact]
    public void CreditsRollThenTheRunSummaryWaitsForConfirmAndReturnsToTheTitle() {
        LevelScene.Boot();
        SceneManager.RegisterScene("Credits", CreditsScene.SetUp);
        Engine.RunFrames(2);
        DataManager.Instance.ResetToInitialData(0);
        DataManager.Instance.currentGameData.gameMetrics.enemyCount = 42;
        GameManager.S.LoadLevel("Credits");
        Engine.RunFrames(150);
        Assert.Equal("Credits", SceneManager.GetActiveScene().name);
        List<string> shown = new List<string>();
        foreach (Text t in Object.FindObjectsOfType<Text>()) if (t.name == "Design" || t.name == "Programming") shown.Add(t.text);
        Assert.Contains("<i>Design</i>\n\nDesign Person\n\n", shown);

        CreditsUI credits = Object.FindObjectOfType<CreditsUI>();
        // 600 more frames let the staff entries scroll through before the results panel is
        // checked.
        Engine.RunFrames(600);
        Assert.True(credits.finalResultsRoot.activeSelf);
        // The slice [..6] takes the first six lines of the right column. The fifth is the enemy
        // count set to 42 before loading.
        Assert.Equal(new[] { "Insane", "00:00", "0", "0", "42", "0" }, credits.finalResultsTextRight.text.Split('\n')[..6]);
        Pad.Tap(InputActionID.UISubmit);
        Engine.RunFrames(120);
        Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
        Assert.True(Object.FindObjectOfType<TitleScreen>().bonusArt.activeSelf);   // the title shows its after-credits art
    }

    [Fact]
    public void DumbKoboSendsThePlayerToTheMinigameInTheHallOfBuilders() {
        CaravanScene.Play();
        int built = SceneManager.sceneCountInBuildSettings;
        SceneManager.RegisterScene(MinigameScene.Name, MinigameScene.SetUp);
        Assert.Equal(built, SceneManager.sceneCountInBuildSettings);   // the program's build list holds it
        TriggeredDumbKobo kobo = GameObject.Find("DumbKobo").GetComponent<TriggeredDumbKobo>();

        ShopWorld.Use(kobo);
        Engine.RunFrames(60);
        // Three confirms, 60 frames apart, walk the DumbKobo conversation to its end. The last one
        // sends the player on to the minigame scene.
        Pad.Tap(InputManager.S.confirmActionID);   // the answers
        Engine.RunFrames(60);
        Pad.Tap(InputManager.S.confirmActionID);   // "Hall of Builders"
        Engine.RunFrames(60);
        Pad.Tap(InputManager.S.confirmActionID);   // the conversation ends
        Engine.RunFrames(150);
        Assert.Equal(MinigameScene.Name, SceneManager.GetActiveScene().name);
        Assert.NotNull(Object.FindObjectOfType<CreditTarget>());   // the names rise
    }

    /// <summary>The minigame loaded as a level; Clu shoots "Abby Allen" and picks up the chip it drops.</summary>
    static CreditsMinigame PlayAndScoreOneChip(int highScore) {
        LevelScene.Boot();
        SceneManager.RegisterScene(MinigameScene.Name, MinigameScene.SetUp);
        Engine.RunFrames(2);
        DataManager.Instance.ResetToInitialData(0);
        // The high score is written before the level loads. It decides below whether the 5-point
        // prize is new.
        DataManager.Instance.currentGameData.minigameHighScore = highScore;
        GameManager.S.LoadLevel(MinigameScene.Name);
        Engine.RunFrames(150);                          // names fade in as they rise from the anchors
        CreditTarget first = null;
        foreach (CreditTarget t in Object.FindObjectsOfType<CreditTarget>()) if (t.textMesh.text == "Abby Allen") first = t;
        Assert.NotNull(first);                          // the 25 tier is under the threshold: no "Alex Ames"

        GameObject sword = new GameObject("Sword", typeof(BoxCollider2D));   // Clu's swing
        sword.SetActive(false);
        // The layer is set while the object is inactive, so the DestructibleWeapon is enabled
        // already on the player weapon layer.
        sword.layer = Layers.PlayerWeapon;
        sword.AddComponent<DestructibleWeapon>().collidableSubobjects = new CollisionRelay[0];
        sword.SetActive(true);
        Engine.RunFrames(1);
        // The hit is delivered by calling OnTriggerEnter2D directly with the name's collider
        // rather than through physics. One frame later the dropped chip exists.
        sword.SendMessage("OnTriggerEnter2D", first.boxCollider);
        Engine.RunFrames(1);
        Resource chip = Object.FindObjectOfType<Resource>();
        // The pickup is simulated the same way, with the first hero's collider, so the chip scores
        // without the hero walking to it.
        chip.SendMessage("OnTriggerEnter2D", HeroManager.S.heroes[0].GetComponent<Collider2D>());
        return Object.FindObjectOfType<CreditsMinigame>();
    }

    [Theory]
    [InlineData(-1, 20)]    // first play: the 5-point prize pays 20 chips
    [InlineData(5, 0)]      // that prize was already won
    public void MinigameNamesShotDropChipsThatScoreAndTheResultsPayANewPrizeThenGoToTheCaravan(int highScore, int prizeChips) {
        CreditsMinigame game = PlayAndScoreOneChip(highScore);
        Assert.Equal("5", game.scoreText.text);
        // The chip raises the score but not the saved chip amount, which stays 0 until the results
        // pay out.
        Assert.Equal(0, DataManager.Instance.GetResourceAmount(ResourceTypes.Chip));   // chips score, not pay

        Engine.RunFrames(900);                          // the rest of the names leave the room
        Assert.True(game.resultsUI.gameObject.activeSelf);
        // With a high score of -1, the score of 5 reaches the 5-point prize for the first time and
        // pays 20. With 5 already recorded nothing new is reached, so 0.
        Assert.Equal(prizeChips, DataManager.Instance.GetResourceAmount(ResourceTypes.Chip));   // never the 100-point one
        Assert.Equal(5, DataManager.Instance.currentGameData.minigameHighScore);
        Pad.Tap(InputActionID.UISubmit);
        Engine.RunFrames(120);
        Assert.Equal("Caravan", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void MinigameHeroesFaintingHalveTheScoreAndGetUpAtTheSavePoint() {
        CreditsMinigame game = PlayAndScoreOneChip(-1);
        Hero clu = HeroManager.S.heroes[0];
        // Clu is moved to (5, 5), above the room's top edge at y = 3, before the shared health
        // loss makes him faint.
        clu.transform.position = new Vector3(5, 5, 0);
        HeroManager.S.AddSharedHealth(clu, -12);
        Assert.Equal("3", game.scoreText.text);          // 5 - round(2.5)
        Engine.RunFrames(40);
        // Forty frames later he stands at (0, 1, 0), the level's save point, and is no longer
        // fainted.
        Assert.Equal(new Vector3(0, 1, 0), clu.transform.position);
        Assert.NotEqual(PlayerStatus.FAINT, clu.heroStatus);
    }
}
