using FMODUnity;
using UnityEngine;
using Xunit;

/// <summary>The pause menu and its tabs, opened by Start in a level (the level scene of LevelFlowTests).</summary>
public class PauseMenuTests : GameTest {
    [Fact]
    public void StartOpensPauseMenuTabsMoveWithShouldersAndCancelResumes() {
        LevelScene.Play();
        Pad.Press(InputActionID.Start);
        Assert.NotNull(MenuManager.S.currentMenuGO.GetComponent<SettingsUI>());
        Assert.Equal(GameStatuses.MENU, GameManager.S.currentGameStatus);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(MenuManager.S.topBar.leftShoulder.activeSelf);   // the LB/RB tab hints
        Assert.Contains(RuntimeManager.Instances, i => i.Path == "event:/ui/pause");

        Pad.Press(InputActionID.UILeftTrigger);                  // LB from the first tab wraps to the last
        Assert.Contains(RuntimeManager.Instances, i => i.Path == "event:/ui/tab_left");
        Assert.NotNull(MenuManager.S.currentMenuGO.GetComponent<MenuLoadGame>());
        Pad.Press(InputActionID.UIRightTrigger);
        GameObject settings = MenuManager.S.currentMenuGO;
        Assert.NotNull(settings.GetComponent<SettingsUI>());

        Pad.Press(InputActionID.UICancel);
        Assert.False(MenuManager.S.isMenuOpen);
        Assert.False(settings.activeSelf);
        Assert.False(MenuManager.S.topBar.leftShoulder.activeSelf);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Assert.Equal(1f, Time.timeScale);
    }

    /// <summary>Down to the popup's Settings and into them; their Cancel brings the popup back. Returns the settings.</summary>
    static GameObject SettingsAndBack(GameObject popup) {
        Pad.Down();
        Pad.Press(InputActionID.UISubmit);
        GameObject settings = MenuManager.S.GetMenuGO(MenuType.Settings);
        Assert.True(settings.activeSelf);
        Assert.False(popup.activeSelf);
        Pad.Press(InputActionID.UICancel);
        Assert.False(settings.activeSelf);
        Assert.True(popup.activeSelf);
        return settings;
    }

    [Fact]
    public void CoOpPopupOpensTheSettingsAndComesBackWhenTheyClose() {
        TitleScene.SetUp();
        Engine.RunFrames(400);                               // past the logos
        Pad.Press(InputActionID.UISubmit);                       // press start
        Pad.Press(InputActionID.UISubmit);                       // Story: the save slots
        Pad.Press(InputActionID.UISubmit);                       // the first slot, empty: a new game?
        Pad.Press(InputActionID.UISubmit);                       // yes: the co-op popup
        GameObject popup = MenuManager.S.GetMenuGO(MenuType.CoOpPopup);
        Assert.True(popup.activeSelf);
        SettingsAndBack(popup);
        Pad.Press(InputActionID.UISubmit);                       // continue: on to the difficulty popup
        Assert.True(MenuManager.S.GetMenuGO(MenuType.DifficultyPopup).activeSelf);
    }

    [Fact]
    public void TheDisconnectedPopupsSettingsCloseBackToItAndStartPausesAfterIt() {
        LevelScene.Play();
        Pad.Press(InputActionID.Start);                          // paused once and resumed
        Pad.Press(InputActionID.UICancel);
        Rewired.ReInput.ConnectJoystick("Gamepad");                 // player 1 takes the first pad
        Rewired.Joystick pad = Rewired.ReInput.ConnectJoystick("Gamepad");   // player 2 plugs in
        Engine.RunFrames(2);
        Rewired.ReInput.DisconnectJoystick(pad.id);                 // and unplugs: the popup
        GameObject settings = SettingsAndBack(MenuManager.S.GetMenuGO(MenuType.ControllerDisconnected));
        Assert.Equal(GameStatuses.MENU, GameManager.S.currentGameStatus);
        Pad.Press(InputActionID.UISubmit);                       // continue in single player mode
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Pad.Press(InputActionID.Start);
        Assert.Same(settings, MenuManager.S.currentMenuGO);
        Assert.Equal(GameStatuses.MENU, GameManager.S.currentGameStatus);
    }
}
