using UnityEngine;
using Xunit;

/// <summary>J4: the pause menu and its tabs, opened by Start in a level (the level scene of LevelFlowTests).</summary>
public class PauseMenuTests : GameTest {
    static void Press(InputActionID action) {
        Rewired.Player p1 = Rewired.ReInput.players.GetPlayer(0);
        p1.SetButton((int)action, true);
        Engine.RunFrames(1);
        p1.SetButton((int)action, false);
        Engine.RunFrames(30);
    }

    [Fact]
    public void StartOpensPauseMenuTabsMoveWithShouldersAndCancelResumes() {
        LevelScene.Play();
        Press(InputActionID.Start);
        Assert.NotNull(MenuManager.S.currentMenuGO.GetComponent<SettingsUI>());
        Assert.Equal(GameStatuses.MENU, GameManager.S.currentGameStatus);
        Assert.Equal(0f, Time.timeScale);

        Press(InputActionID.UILeftTrigger);                  // LB from the first tab wraps to the last
        Assert.NotNull(MenuManager.S.currentMenuGO.GetComponent<MenuLoadGame>());
        Press(InputActionID.UIRightTrigger);
        GameObject settings = MenuManager.S.currentMenuGO;
        Assert.NotNull(settings.GetComponent<SettingsUI>());

        Press(InputActionID.UICancel);
        Assert.False(MenuManager.S.isMenuOpen);
        Assert.False(settings.activeSelf);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Assert.Equal(1f, Time.timeScale);
    }
}
