using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The switch inputs hand player 1 from one hero to the other; the toggle gathers followers;
/// a plugged-in pad brings in player 2.</summary>
public class HeroSwitchTests : GameTest {
    [Fact]
    public void SwitchInputPicksTheOtherHeroWhoThenTakesTheStickAndToggleRecallsAFollower() {
        HeroWorld.Play(true);
        Hero clu = HeroWorld.Clu, bart = HeroWorld.Bart;

        Pad.Tap(InputActionID.SwitchCharacterRight);   // time stops on the selection
        Assert.Equal(GameStatuses.MENU, GameManager.S.currentGameStatus);
        Engine.RunFrames(60);
        Pad.Tap(InputActionID.UISubmit);
        Engine.RunFrames(2);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Assert.Equal(bart, GameManager.S.GetPlayerInfo(0).currHero);
        Assert.False(clu.IsControlledByPlayer());
        Assert.Contains(clu, GameManager.S.GetPlayerInfo(0).heroSwitchOrder);

        Pad.P1.SetAxis((int)InputActionID.Move, 1f);
        Engine.RunFrames(2);
        Assert.Equal(bart.runSpeed, bart.rigidBody2D.velocity.x);
        Assert.Equal(0f, clu.rigidBody2D.velocity.x);
        Pad.P1.SetAxis((int)InputActionID.Move, 0f);

        Pad.Tap(InputActionID.ToggleCharacter);
        Assert.True(clu.IsFollowingOthers());
        Assert.True(bart.IsLeadingFollowers());
        for (int i = 0; i < 30; i++) {                          // no physics: Bart runs ahead by hand
            bart.transform.position += new Vector3(0.2f, 0f, 0f);
            Engine.RunFrames(1);
        }
        Assert.Equal(clu.runSpeed, clu.rigidBody2D.velocity.x); // the follower runs after him
    }

    [Fact]
    public void HoldingToggleOpensTheCharacterMenuWhoseChoiceTakesControlOnRelease() {
        HeroWorld.Play(true);
        Pad.P1.SetButton((int)InputActionID.ToggleCharacter, true);
        Engine.RunFrames(40);                                  // past HeroManager.characterMenuOpenDelay
        CharacterMenu menu = Object.FindObjectOfType<CharacterMenu>();
        Assert.Equal(GameStatuses.MENU, GameManager.S.currentGameStatus);
        Pad.P1.SetAxis((int)InputActionID.Move, 1f);     // the right-hand choice: the second hero
        Engine.RunFrames(2);
        Assert.Equal(0f, HeroWorld.Clu.rigidBody2D.velocity.x); // the stick steers the menu, not the hero
        Pad.P1.SetAxis((int)InputActionID.Move, 0f);
        Pad.P1.SetButton((int)InputActionID.ToggleCharacter, false);
        Engine.RunFrames(3);
        Assert.False(menu.gameObject.activeSelf);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Assert.Equal(HeroWorld.Bart, GameManager.S.GetPlayerInfo(0).currHero);
    }

    [Fact]
    public void APluggedInPadBringsInPlayerTwoAndUnpluggingItShowsAPopupWhoseChoiceResumesPlay() {
        HeroWorld.Play(true);
        Hero clu = HeroWorld.Clu, bart = HeroWorld.Bart;
        Rewired.ReInput.ConnectJoystick("Gamepad");                   // the first pad goes to player 1
        Rewired.Joystick pad = Rewired.ReInput.ConnectJoystick("Gamepad");
        Engine.RunFrames(2);
        Assert.Equal(2, InputManager.S.playerCount);
        Rewired.Player p2 = Rewired.ReInput.players.GetPlayer(1);
        p2.SetAxis((int)InputActionID.Move, 1f);
        Engine.RunFrames(2);
        Assert.Equal(bart.runSpeed, bart.rigidBody2D.velocity.x);   // player 2 steers the second hero
        Assert.Equal(0f, clu.rigidBody2D.velocity.x);
        p2.SetAxis((int)InputActionID.Move, 0f);

        Rewired.ReInput.DisconnectJoystick(pad.id);                   // the disconnected popup pauses
        GameObject popup = MenuManager.S.GetMenuGO(MenuType.ControllerDisconnected);
        Assert.True(popup.activeSelf);
        Assert.Equal(GameStatuses.MENU, GameManager.S.currentGameStatus);
        Pad.Press(InputActionID.UISubmit);                            // continue in single player mode
        Assert.False(popup.activeSelf);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Pad.Press(InputActionID.Start);
        Assert.NotNull(MenuManager.S.currentMenuGO.GetComponent<SettingsUI>());
    }

    [Fact]
    public void TheSwitchInputKeepsTheHeroWhenTheOtherOneHasFainted() {
        HeroWorld.Play(false);
        ImpactSet hit = new ImpactSet();
        hit.damage = 100;
        HeroWorld.Bart.ApplyDamage(hit);
        Pad.Tap(InputActionID.SwitchCharacterRight);
        Engine.RunFrames(60);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Assert.Equal(HeroWorld.Clu, GameManager.S.GetPlayerInfo(0).currHero);
    }

    // A level that takes the party from the save walks it in and hands over control; from 1-2 on,
    // where KOBOData unlocks him, Kobo comes along as the companion at player 1's hero.
    [Theory]
    [InlineData(0, false)]
    [InlineData(1, true)]
    public void ALevelThatPicksThePartyFromTheSaveWalksItInWithKoboFromLevelOneTwo(int levelIndex, bool kobo) {
        LevelScene.Boot();
        AreaLevelID id = new AreaLevelID(0, levelIndex);
        SceneManager.RegisterScene("Area1_Level" + (levelIndex + 1), () => {
            LevelScene.SetUp();
            LevelManager.S.automaticHeroSelection = true;
            LevelManager.S.GetComponentInChildren<Level>().charactersWalkIn = true;
            LevelScene.DamageManagerObject();
            GameObject ground = new GameObject("Ground");
            ground.layer = Layers.Ground;
            ground.AddComponent<BoxCollider2D>().size = new Vector2(60f, 1f);
        });
        Engine.RunFrames(2);
        DataManager data = DataManager.Instance;
        data.ResetToInitialData(0);
        data.currentGameData.nextLevel = new AreaLevelID(0, 1);     // 1-1 beaten, as the caravan's map replays it or goes on
        GameManager.S.LoadNextLevelFromCaravan(id, data.areaLevelData.GetLevelDataFromAreaLevelID(id));
        Engine.RunFrames(240);

        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Assert.Equal(new[] { HeroTypes.CLU, HeroTypes.BART }, HeroManager.S.heroes.ConvertAll(h => h.GetHeroType()));
        KoboCompanion companion = Object.FindObjectOfType<KoboCompanion>();
        Assert.Equal(kobo, companion != null);
        if (kobo) Assert.True(Vector3.Distance(companion.transform.position, HeroWorld.Clu.transform.position) < 2f);
    }
}
