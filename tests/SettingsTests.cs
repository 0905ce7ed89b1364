using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J3: the settings menu of the title scene changes settings and stores them in the player data.</summary>
public class SettingsTests : GameTest {
    static void Press(InputActionID action) {
        Rewired.Player p1 = Rewired.ReInput.players.GetPlayer(0);
        p1.SetButton((int)action, true);
        Engine.RunFrames(1);
        p1.SetButton((int)action, false);
        Engine.RunFrames(30);
    }

    static void Stick(float y) {
        Rewired.Player p1 = Rewired.ReInput.players.GetPlayer(0);
        p1.SetAxis((int)InputActionID.MoveVertical, y);
        Engine.RunFrames(1);
        p1.SetAxis((int)InputActionID.MoveVertical, 0);
        Engine.RunFrames(1);
    }

    [Fact]
    public void SettingsButtonsChangeVolumeAndAutoSaveAndTheyAreStored() {
        TitleScene.SetUp();
        Engine.RunFrames(2);
        MenuManager.S.DelayOpenMenu(MenuType.Settings);    // as the title's Settings option does
        Engine.RunFrames(30);
        GameObject settings = MenuManager.S.currentMenuGO;

        Press(InputActionID.UISubmit);                      // the cursor starts on music volume down
        Assert.Equal(0.9f, MusicManager.S.musicVolume, 3);
        Assert.Equal("90/100", settings.GetComponent<SettingsUI>().musicVolumeText.text);
        Stick(-1f);                                         // wraps to the bottom row: auto-save off
        Press(InputActionID.UISubmit);
        Assert.False(DataManager.Instance.autoSaveOnLevelComplete);
        Press(InputActionID.UICancel);
        Assert.False(settings.activeSelf);
        Assert.False(MenuManager.S.isMenuOpen);

        Engine.Reset();                                     // the next start reads the stored settings
        TitleScene.SetUp();
        Engine.RunFrames(2);
        Assert.Equal(0.9f, MusicManager.S.musicVolume, 3);
        Assert.False(DataManager.Instance.autoSaveOnLevelComplete);
    }
}
