/*
 * Relic scraps and bonus-level NPCs are exercised through LevelScene's level and the caravan.
 * AddRelic lays one scrap carrying GearID as the level's only one-time object. Picking it up must
 * reach the game data and survive a checkpoint restart, and a save that logged more one-time
 * objects than the level has must still load. OfferDatabase and Entry build a conversation in code
 * with a yes branch and a no branch, which the NPC tests answer with pad taps.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Bonus levels offered by their NPC, and relic scraps laid in levels as one-time objects.</summary>
public class RelicTests : GameTest {
    const short GearID = 1;   // Resources/Data/RelicData.json

    /// <summary>
    /// AddRelic is passed as addObjects, so it runs after SetUp has made and activated the
    /// LevelManager. It then replaces that level's empty one-time object array, and
    /// FindObjectOfType finds the level SetUp created.
    /// </summary>
    static void AddRelic() {
        GameObject go = new GameObject("RelicScrap");
        go.transform.position = new Vector3(4, 1, 0);
        go.AddComponent<CircleCollider2D>().isTrigger = true;
        ResourceScrap scrap = go.AddComponent<ResourceScrap>();
        scrap.resource = ResourceTypes.Chip;
        scrap.relicID = GearID;
        Object.FindObjectOfType<Level>().areaOneTimeObject = new[] { go };
    }

    [Fact]
    public void RelicPickedUpIsKeptInTheGameData() {
        LevelScene.Play(AddRelic);
        GameObject scrap = GameObject.Find("RelicScrap");
        Assert.Equal(0, LevelManager.S.level.collectedScrapCount);

        scrap.SendMessage("OnTriggerEnter2D", HeroManager.S.heroes[0].GetComponent<Collider2D>());
        // Unity destroys objects at the end of a frame, so one frame runs before the check. The
        // scrap then compares equal to null through Unity's overloaded equality.
        Engine.RunFrames(1);
        Assert.True(scrap == null);
        Assert.Equal(1, LevelManager.S.level.collectedScrapCount);
        Assert.Contains(GearID, DataManager.Instance.currentGameData.collectedRelics);

        GameManager.S.RestartFromCheckpoint();   // the checkpoint copy keeps it too
        Engine.RunFrames(120);
        Assert.Contains(GearID, DataManager.Instance.currentGameData.collectedRelics);
    }

    [Fact]
    public void AnAreaLevelStartsFromASaveThatLoggedMoreOneTimeObjectsThanItHas() {
        LevelScene.Boot();
        // The area level is registered under Area1_Level1 with the same set-up plus the scrap,
        // which makes one one-time object in all.
        SceneManager.RegisterScene("Area1_Level1", LevelScene.Scene(AddRelic));
        Engine.RunFrames(2);
        DataManager data = DataManager.Instance;
        data.ResetToInitialData(0);
        AreaLevelID id = new AreaLevelID(0, 0);
        data.currentGameData.nextLevel = new AreaLevelID(0, 1);     // 1-1 beaten: replayed without its intro
        // The log has two entries against the level's one object. The asserts show the extra entry
        // is ignored: one scrap is counted and play starts.
        data.currentGameData.GetLevelSaveData(id).areaObjectLog = new[] { false, true };   // the level once had two
        GameManager.S.LoadNextLevelFromCaravan(id, data.areaLevelData.GetLevelDataFromAreaLevelID(id));
        Engine.RunFrames(240);
        Assert.Equal(1, LevelManager.S.level.totalScrapCount);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
    }

    public static DialogueEntry Entry(int id, int actor, string text, string script, params int[] links) {
        // The conversant is 6 unless the actor is 6, in which case it is 10. So entry 1, spoken by
        // 10, faces 6, and entries 2 and 3, spoken by 6, face 10. Each link number becomes an
        // outgoing link to that entry id.
        DialogueEntry e = new DialogueEntry { id = id, ActorID = actor, ConversantID = actor == 6 ? 10 : 6, DialogueText = text, Sequence = "", userScript = script };
        foreach (int link in links) e.outgoingLinks.Add(new Link { destinationDialogueID = link });
        return e;
    }

    /// <summary>The area's dialogue database with the NPC's offer: a yes sets "response" true.</summary>
    static DialogueDatabase OfferDatabase() {
        DialogueDatabase db = ScriptableObject.CreateInstance<DialogueDatabase>();
        // Id 40 is the one the NPC test sets as both the intro and the default conversation. Entry
        // 0 is a blank start that leads to the question, which branches to the two answers. Each
        // answer's userScript sets the response variable.
        Conversation offer = new Conversation { id = 40, Title = "Bonus/Offer" };
        offer.dialogueEntries.Add(Entry(0, 0, "", null, 1));
        offer.dialogueEntries.Add(Entry(1, 10, "Care to try the Knight's Trial?", null, 2, 3));
        offer.dialogueEntries.Add(Entry(2, 6, "Sure.", "Variable[\"response\"] = true"));
        offer.dialogueEntries.Add(Entry(3, 6, "Not now.", "Variable[\"response\"] = false"));
        db.conversations.Add(offer);
        return db;
    }

    [Theory]
    [InlineData(false, true)]     // "Sure." loads the bonus level
    [InlineData(true, false)]     // "Not now." leaves the NPC ready to ask again
    public void BonusLevelNpcLoadsItsLevelWhenTheOfferIsTaken(bool decline, bool loads) {
        LevelScene.Play(null, game => game.unlockedWeapons.Add(2));   // the level asks for the Heavy Wrench
        DialogController.S.TryAddDatabase(OfferDatabase());
        TriggeredBonusLevelNPC npc = ShopWorld.Triggered<TriggeredBonusLevelNPC>("TrialKnight");
        npc.bonusLevelKey = AreaLevelData.BonusLevelKey.ShovelKnight;
        npc.introConversationID = npc.defaultConversationID = 40;
        npc.gameObject.SetActive(true);
        Engine.RunFrames(1);

        ShopWorld.Use(npc);
        Engine.RunFrames(60);
        Pad.Tap(InputManager.S.confirmActionID);   // the offer's answers
        Engine.RunFrames(60);
        // Down moves the choice from the first answer to the second, "Not now.".
        if (decline) Pad.Down();
        Pad.Tap(InputManager.S.confirmActionID);   // the hero answers
        Engine.RunFrames(60);
        Pad.Tap(InputManager.S.confirmActionID);   // the conversation ends
        Engine.RunFrames(120);
        // The NPC is destroyed with the old scene only when the level loads, and Unity's
        // overloaded == then reports it as null.
        Assert.Equal(loads, npc == null);                // the level was loaded afresh
        if (!loads) Assert.False(npc.isTriggered);
    }

    static void Npc(string name, AreaLevelData.BonusLevelKey key) {
        TriggeredBonusLevelNPC npc = ShopWorld.Triggered<TriggeredBonusLevelNPC>(name);
        npc.bonusLevelKey = key;
        npc.gameObject.SetActive(true);
    }

    [Fact]
    public void BeatingABonusLevelHidesOnlyItsOwnNpcInTheCaravan() {
        LevelScene.Play(null, game => { game.unlockedWeapons.Add(2); game.unlockedWeapons.Add(4); });
        // The scene is registered before the level ends, so the Caravan scene the win screen loads
        // runs this set-up, with one NPC for each bonus level key.
        SceneManager.RegisterScene("Caravan", () => {
            CaravanScene.SetUp();
            Npc("TrialKnight", AreaLevelData.BonusLevelKey.ShovelKnight);
            Npc("TimeRift", AreaLevelData.BonusLevelKey.Lunais);
        });
        GameObject.Find("EndLevelTrigger").SendMessage("OnTriggerEnter2D", HeroManager.S.heroes[0].GetComponent<Collider2D>());
        Engine.RunFrames(180);
        Pad.Press(InputActionID.UISubmit);         // the win screen goes on to the caravan
        Engine.RunFrames(60);
        Assert.Equal("Caravan", SceneManager.GetActiveScene().name);
        Assert.Null(GameObject.Find("TrialKnight"));   // the Knight's Trial is beaten
        Assert.NotNull(GameObject.Find("TimeRift"));   // the Time Rift is still offered
    }

    [Fact]
    public void DumbKoboShowsTheFoundRelicsAndCancelGoesBackToPlay() {
        CaravanScene.Play();
        // The relic is recorded straight into the game data, so the viewer should list only the
        // Gear.
        DataManager.Instance.currentGameData.OnRelicCollected(GearID);
        TriggeredDumbKobo kobo = GameObject.Find("DumbKobo").GetComponent<TriggeredDumbKobo>();

        ShopWorld.Use(kobo);
        Engine.RunFrames(60);
        Pad.Tap(InputManager.S.confirmActionID);   // the answers
        Engine.RunFrames(60);
        Pad.Down();                                // "The relics"
        Pad.Tap(InputManager.S.confirmActionID);
        Engine.RunFrames(60);
        Pad.Tap(InputManager.S.confirmActionID);   // the conversation ends
        Engine.RunFrames(60);
        RelicViewerUI viewer = MenuManager.S.currentMenuGO.GetComponent<RelicViewerUI>();
        Assert.Equal("Gear\nA gear from an old machine.\n", viewer.relicsText.text.Replace("\r", ""));   // not the Lantern, still unfound
        Assert.Equal("Relics 1/4", viewer.progressText.text);

        Pad.Tap(InputActionID.UICancel);
        Engine.RunFrames(30);
        Assert.False(viewer.gameObject.activeSelf);
        Assert.False(MenuManager.S.isMenuOpen);
        // The axis is set on the player directly and held over two frames, because Pad.Push would
        // zero it after one. Moving at runSpeed shows that control came back once the viewer
        // closed.
        Pad.P1.SetAxis((int)InputActionID.Move, 1f);   // the hero runs on
        Engine.RunFrames(2);
        Assert.Equal(ShopWorld.Clu.runSpeed, ShopWorld.Clu.rigidBody2D.velocity.x);
        Pad.P1.SetAxis((int)InputActionID.Move, 0f);
    }
}
