using Rewired.UI.ControlMapper;
using UnityEngine;
using Xunit;

/// <summary>
/// The settings menu of the title scene changes settings and stores them in the player data. Its
/// first panel holds two rows: Audio, Game, Screen over Controls, Language, DLC, then Difficulty
/// (in a game only).
/// </summary>
public class SettingsTests : GameTest {
    /// <summary>The title by input: past the logos, Start, then down to the Settings option.</summary>
    public static SettingsUI OpenFromTitle() {
        Engine.RunFrames(400);
        Pad.Press(InputActionID.UISubmit);
        for (int i = 0; i < 3; i++) Pad.Down();             // Story, Tutorial, Endless, Settings
        Pad.Press(InputActionID.UISubmit);
        return MenuManager.S.currentMenuGO.GetComponent<SettingsUI>();
    }

    public static void Up() { Pad.Push(InputActionID.MoveVertical, 1f); }
    public static void Right() { Pad.Push(InputActionID.Move, 1f); }

    [Fact]
    public void AudioAndGamePanelsChangeTheSettingsAndTheNextStartKeepsThem() {
        TitleScene.SetUp();
        SettingsUI ui = OpenFromTitle();
        Pad.Press(InputActionID.UISubmit);                  // Audio: the cursor starts on Music +, the top row
        float top = ui.buttonHighlight.position.y;
        Pad.Down();                                         // Music -
        Assert.True(ui.buttonHighlight.position.y < top);
        Pad.Press(InputActionID.UISubmit);
        Assert.Equal(0.9f, MusicManager.S.musicVolume, 3);
        Assert.Equal("90/100", ui.musicVolumeText.text);
        Pad.Press(InputActionID.UICancel);                  // back on Audio

        Right();                                            // Game: camera mode, vibration, autosave
        Pad.Press(InputActionID.UISubmit);
        Pad.Press(InputActionID.UISubmit);                  // split screen: always
        Assert.Equal(CameraMode.MiddlePoint, CameraManager.S.currentCameraMode);
        Assert.Equal(ui.highlightColor, ui.splitCamBtnBg.color);
        Right();
        Pad.Down();                                         // vibration off
        Pad.Press(InputActionID.UISubmit);
        Assert.False(InputManager.S.isRumbleEnabled);
        Up();
        Assert.Equal(top, ui.buttonHighlight.position.y);   // vibration on, the top row again
        Right();
        Pad.Down();                                         // autosave off
        Pad.Press(InputActionID.UISubmit);
        Assert.False(DataManager.Instance.autoSaveOnLevelComplete);
        Pad.Press(InputActionID.UICancel);
        Pad.Press(InputActionID.UICancel);
        Assert.False(ui.gameObject.activeSelf);
        Assert.False(MenuManager.S.isMenuOpen);

        Engine.Reset();                                     // the next start reads the stored settings
        TitleScene.SetUp();
        Engine.RunFrames(2);
        Assert.Equal(0.9f, MusicManager.S.musicVolume, 3);
        Assert.False(DataManager.Instance.autoSaveOnLevelComplete);
        Assert.False(InputManager.S.isRumbleEnabled);
        Assert.Equal(CameraMode.MiddlePoint, CameraManager.S.currentCameraMode);
    }

    [Fact]
    public void ScreenPanelSetsWindowedModeAndResolutionWhichTheNextStartRestores() {
        try {
            TitleScene.SetUp();
            OpenFromTitle();
            Right();
            Right();                                        // Screen
            Pad.Press(InputActionID.UISubmit);
            Pad.Down();                                     // full screen -> windowed
            Pad.Press(InputActionID.UISubmit);
            Assert.False(Screen.fullScreen);
            Right();                                        // over to the resolution list,
            Pad.Down();                                     // past 1920 x 1080 to the top: 1280 x 720
            Pad.Press(InputActionID.UISubmit);
            Assert.Equal(1280, Screen.width);
            Pad.Press(InputActionID.UICancel);
            Pad.Press(InputActionID.UICancel);
            Assert.False(MenuManager.S.isMenuOpen);

            Engine.Reset();
            Screen.SetResolution(1920, 1080, true);         // the desktop at the next start
            TitleScene.SetUp();
            Assert.Equal(720, Screen.height);
            Assert.False(Screen.fullScreen);
        } finally {
            Screen.SetResolution(1920, 1080, true);
        }
    }

    [Fact]
    public void InputPanelOpensTheRemappingScreenAndSavesTheMapsWhenItCloses() {
        TitleScene.SetUp();
        SettingsUI ui = OpenFromTitle();
        Pad.Down();                                         // Controls
        Pad.Press(InputActionID.UISubmit);
        SettingsPanelInput panel = ui.GetComponentInChildren<SettingsPanelInput>();
        Assert.Equal("Player 1", panel.labelP1.text);
        Pad.Press(SettingsPanelInput.openInputMapperAction);
        ControlMapper mapper = Object.FindObjectOfType<ControlMapper>();
        Assert.True(mapper.isOpen);
        Assert.False(panel.gameObject.activeInHierarchy);
        Pad.Press(InputActionID.UICancel);
        Assert.True(panel.gameObject.activeInHierarchy);
        Assert.True(mapper == null);                        // a fresh one is made for the next opening
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dataPath, SaveLoad.kInputPrefsFileName)));
    }

    [Fact]
    public void EveryPanelOpensFromThePauseMenuAndEachDifficultyChosenThereIsSavedToTheSlot() {
        LevelScene.Play();
        Pad.Press(InputActionID.Start);                     // the pause menu opens on its settings tab
        SettingsUI ui = MenuManager.S.currentMenuGO.GetComponent<SettingsUI>();
        System.Action[] moves = { () => { }, Pad.Down, Right, Up, Right, Pad.Down };
        string[] panels = { "AudioPanel", "InputPanel", "LanguagePanel", "GamePanel", "ScreenPanel", "DLCPanel" };
        for (int i = 0; i < moves.Length; i++) {
            moves[i]();
            Pad.Press(InputActionID.UISubmit);
            Assert.True(ui.transform.Find(panels[i]).gameObject.activeSelf, panels[i]);
            Assert.False(ui.defaultPanel.gameObject.activeSelf);
            Pad.Press(InputActionID.UICancel);
            Assert.True(ui.defaultPanel.gameObject.activeSelf);
        }
        Right();                                            // Difficulty, shown in a game
        Pad.Press(InputActionID.UISubmit);
        Pad.Down();                                         // Normal -> Hard
        Pad.Press(InputActionID.UISubmit);
        Assert.Equal(DifficultyMode.Hard, DataManager.Instance.currentGameData.gameDifficulty);
        Assert.Equal(DifficultyMode.Hard, DataManager.Instance.savedGames[0].gameDifficulty);
        Assert.True(ui.defaultPanel.gameObject.activeSelf);
        Pad.Press(InputActionID.UISubmit);                  // Difficulty again: the popup opens each time
        Pad.Down();                                         // Hard -> Insane
        Pad.Press(InputActionID.UISubmit);
        Assert.Equal(DifficultyMode.Insane, DataManager.Instance.savedGames[0].gameDifficulty);
    }
}
