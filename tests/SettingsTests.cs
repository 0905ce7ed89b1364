using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J3: the settings menu of the title scene changes settings and stores them in the player data.</summary>
public class SettingsTests : GameTest {
    static SettingsButton SettingButton(string name, Transform parent, SettingsButtonType type, float x, float y) {
        GameObject go = new GameObject(name, typeof(Image));
        go.transform.SetParent(parent);
        go.transform.position = new Vector3(x, y, 0);
        SettingsButton button = go.AddComponent<SettingsButton>();
        button.subAction = type;
        button.backdropImage = go.GetComponent<Image>();
        button.labelTextID = button.descriptionTextID = "Settings/" + name;
        return button;
    }

    /// <summary>A submenu panel of the settings prefab, opened by a button on a new bottom row of the first panel.</summary>
    static T SubPanel<T>(string name) where T : SettingsPanel {
        SettingsUI ui = MenuManager.S.GetMenuInfo(MenuType.Settings).menuPrefab.GetComponent<SettingsUI>();
        GameObject go = new GameObject(name + "Panel");
        go.SetActive(false);
        go.transform.SetParent(ui.transform);
        T panel = go.AddComponent<T>();
        BottomRowButton(name, SettingsButtonAction.OpenSubMenu).subMenu = panel;
        return panel;
    }

    /// <summary>A button of the settings prefab's first panel, on a new bottom row beside a spare one.</summary>
    static SettingsButton BottomRowButton(string name, SettingsButtonAction action) {
        Transform first = MenuManager.S.GetMenuInfo(MenuType.Settings).menuPrefab.GetComponent<SettingsUI>().defaultPanel.transform;
        SettingButton("Spare", first, SettingsButtonType.None, 1, -1);
        SettingsButton button = SettingButton(name, first, SettingsButtonType.None, 0, -1);
        button.action = action;
        return button;
    }

    /// <summary>A panel's scrolling list of count buttons.</summary>
    static RectTransform ButtonList(string name, Transform panel, int count) {
        RectTransform list = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        list.SetParent(panel);
        for (int i = 0; i < count; i++) {
            GameObject b = new GameObject(name + i, typeof(Image), typeof(Button));
            b.transform.SetParent(list);
            b.GetComponent<Button>().image = b.GetComponent<Image>();
        }
        return list;
    }

    /// <summary>Opens the settings menu, as the title's Settings option does, and the panel of its bottom row.</summary>
    static void OpenBottomRowPanel() {
        Engine.RunFrames(2);
        MenuManager.S.DelayOpenMenu(MenuType.Settings);
        Engine.RunFrames(30);
        Pad.Down();                                         // wraps to the bottom row
        Pad.Press(InputActionID.UISubmit);
    }

    [Fact]
    public void SettingsButtonsChangeVolumeAndAutoSaveAndTheyAreStored() {
        TitleScene.SetUp();
        Engine.RunFrames(400);                              // past the logos
        Pad.Press(InputActionID.UISubmit);                  // press start
        for (int i = 0; i < 3; i++) Pad.Down();             // Story, Tutorial, Endless, Settings
        Pad.Press(InputActionID.UISubmit);
        GameObject settings = MenuManager.S.currentMenuGO;

        Pad.Press(InputActionID.UISubmit);                  // the cursor starts on music volume down
        Assert.Equal(0.9f, MusicManager.S.musicVolume, 3);
        Assert.Equal("90/100", settings.GetComponent<SettingsUI>().musicVolumeText.text);
        Pad.Down();                                         // wraps to the bottom row: auto-save off
        Pad.Press(InputActionID.UISubmit);
        Assert.False(DataManager.Instance.autoSaveOnLevelComplete);
        Pad.Press(InputActionID.UICancel);
        Assert.False(settings.activeSelf);
        Assert.False(MenuManager.S.isMenuOpen);

        Engine.Reset();                                     // the next start reads the stored settings
        TitleScene.SetUp();
        Engine.RunFrames(2);
        Assert.Equal(0.9f, MusicManager.S.musicVolume, 3);
        Assert.False(DataManager.Instance.autoSaveOnLevelComplete);
    }

    [Fact]
    public void ScreenPanelSetsWindowedModeAndResolutionWhichTheNextStartRestores() {
        try {
            TitleScene.SetUp();
            SettingsPanelScreen panel = SubPanel<SettingsPanelScreen>("Screen");
            panel.fullscreenButton = SettingButton("FullscreenMode", panel.transform, SettingsButtonType.FullscreenMode, 0, 0);
            panel.windowButton = SettingButton("WindowedMode", panel.transform, SettingsButtonType.WindowedMode, 1, 0);
            panel.resPanelButton = SettingButton("Resolution", panel.transform, SettingsButtonType.None, 2, 0);
            panel.resPanelImage = panel.resPanelButton.backdropImage;
            panel.resScrollArrows = new GameObject("Arrows");
            panel.resolutionsParent = ButtonList("Resolutions", panel.transform, 3);
            OpenBottomRowPanel();                           // Screen
            Pad.Down();                                     // full screen -> windowed
            Pad.Press(InputActionID.UISubmit);
            Assert.False(Screen.fullScreen);
            Pad.Push(InputActionID.Move, 1f);               // over to the resolution list,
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
        SettingsPanelInput panel = SubPanel<SettingsPanelInput>("Input");
        SettingButton("Player1Keyboard", panel.transform, SettingsButtonType.Player1Keyboard, 0, 0);
        SettingButton("Player2OFF", panel.transform, SettingsButtonType.Player2OFF, 0, -1);
        OpenBottomRowPanel();                               // Input
        Pad.Press(SettingsPanelInput.openInputMapperAction);
        ControlMapper mapper = Object.FindObjectOfType<ControlMapper>();
        panel = MenuManager.S.currentMenuGO.GetComponentInChildren<SettingsPanelInput>(true);
        Assert.True(mapper.isOpen);
        Assert.False(panel.gameObject.activeSelf);
        Pad.Press(InputActionID.UICancel);
        Assert.True(panel.gameObject.activeSelf);
        Assert.True(mapper == null);                        // a fresh one is made for the next opening
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dataPath, SaveLoad.kInputPrefsFileName)));
    }

    [Fact]
    public void LanguagePanelSwitchesToTheLanguageChosenInItsListAndStoresIt() {
        TitleScene.SetUp();
        SettingsPanelLanguage panel = SubPanel<SettingsPanelLanguage>("Language");
        panel.scrollPanelButton = SettingButton("Languages", panel.transform, SettingsButtonType.None, 0, 0);
        panel.scrollPanelImage = panel.scrollPanelButton.backdropImage;
        panel.scrollArrows = new GameObject("Arrows");
        panel.languagesParent = ButtonList("Languages", panel.transform, 2);
        OpenBottomRowPanel();                               // Language
        Pad.Down();                                         // English -> 日本語
        Pad.Press(InputActionID.UISubmit);
        Assert.Equal("jp", DialogController.S.GetLanguage());
        Assert.Equal("jp", DataManager.Instance.playerData.prefLanguage);
    }

    [Fact]
    public void DifficultyIsChosenFromThePauseSettingsAndSavedToTheSlot() {
        LevelScene.Play();
        BottomRowButton("Difficulty", SettingsButtonAction.ChooseDifficulty);
        Pad.Press(InputActionID.Start);                         // the pause menu opens on its settings tab
        Pad.Down();                                         // bottom row: Difficulty
        Pad.Press(InputActionID.UISubmit);
        Pad.Down();                                         // Normal -> Hard
        Pad.Press(InputActionID.UISubmit);
        Assert.Equal(DifficultyMode.Hard, DataManager.Instance.currentGameData.gameDifficulty);
        Assert.Equal(DifficultyMode.Hard, DataManager.Instance.savedGames[0].gameDifficulty);
        Assert.True(MenuManager.S.currentMenuGO.GetComponent<SettingsUI>().defaultPanel.gameObject.activeSelf);
    }
}
