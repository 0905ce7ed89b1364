using FMODUnity;
using UnityEngine;
using Xunit;

/// <summary>J4: the pause menu and its tabs, opened by Start in a level (the level scene of LevelFlowTests).</summary>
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

        Pad.Down();                                          // down to Settings
        Pad.Press(InputActionID.UISubmit);
        GameObject settings = MenuManager.S.GetMenuGO(MenuType.Settings);
        Assert.True(settings.activeSelf);
        Assert.False(popup.activeSelf);
        Pad.Press(InputActionID.UICancel);
        Assert.False(settings.activeSelf);
        Assert.True(popup.activeSelf);
        Pad.Press(InputActionID.UISubmit);                       // continue: on to the difficulty popup
        Assert.True(MenuManager.S.GetMenuGO(MenuType.DifficultyPopup).activeSelf);
    }
}
