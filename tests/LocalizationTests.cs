using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The language choice relocalizes the menus' texts and is kept in the player data.</summary>
public class LocalizationTests : GameTest {
    static Text Label(string name) {
        return Object.FindObjectOfType<TitleScreen>().options.Find(o => o.label.name == name).label;
    }

    static string Text(MenuType menu, string path) {
        return MenuManager.S.GetMenuGO(menu).transform.Find(path).GetComponent<Text>().text;
    }

    [Fact]
    public void LanguageChosenInTheSettingsRelocalizesTheMenusAndTheirFontAndIsKeptForTheNextStart() {
        TitleScene.SetUp();
        SettingsUI settings = SettingsTests.OpenFromTitle();
        Assert.Equal("Story", Label("Story").text);
        Pad.Down();
        SettingsTests.Right();                            // Language
        Pad.Press(InputActionID.UISubmit);
        Pad.Down();                                       // English -> 日本語
        Pad.Press(InputActionID.UISubmit);
        Assert.Equal("jp", DialogController.S.GetLanguage());
        Assert.Equal("ストーリー", Label("Story").text);
        Assert.Equal("設定", Label("Settings").text);
        Assert.Equal("SansJP", Label("Story").font.name);
        SettingsTests.Up();                               // English again: the Sans font back
        Pad.Press(InputActionID.UISubmit);
        Assert.Equal("Sans", Label("Story").font.name);
        Pad.Down();
        Pad.Press(InputActionID.UISubmit);
        Pad.Press(InputActionID.UICancel);
        Assert.Equal("サウンド", settings.transform.Find("MainPanel/Buttons/Audio/Label").GetComponent<Text>().text);
        Pad.Press(InputActionID.UICancel);

        for (int i = 0; i < 3; i++) SettingsTests.Up();   // Settings, Endless, Tutorial, Story
        Title.Press(InputActionID.UISubmit);
        Engine.RunFrames(30);
        Assert.Equal("消去", Text(MenuType.SaveLoadMenu, "Erase/Title"));
        Assert.Equal("コピー", Text(MenuType.SaveLoadMenu, "Copy/Title"));
        Assert.Equal("難易度", Text(MenuType.SaveLoadMenu, "Difficulty/Title"));
        Title.Press(InputActionID.UISubmit);              // the first slot, empty: a new game
        Title.Press(InputActionID.UISubmit);              // the co-op popup
        Assert.Equal("設定", Text(MenuType.CoOpPopup, "Settings/Label"));
        Title.Press(InputActionID.UISubmit);              // the difficulty popup
        Assert.Equal("ノーマル", Text(MenuType.DifficultyPopup, "Normal/Label"));
        Assert.Equal("ハード", Text(MenuType.DifficultyPopup, "Hard/Label"));
        Assert.Equal("インセイン", Text(MenuType.DifficultyPopup, "Insane/Label"));

        Engine.Reset();                                   // the next start, over the same save folder
        TitleScene.SetUp();
        Engine.RunFrames(2);
        Assert.Equal("jp", DialogController.S.GetLanguage());
        Assert.Equal("ストーリー", Label("Story").text);
    }

    [Fact]
    public void RegionLanguageAppliesOnlyWhileThePlayerHasNoLanguageSaved() {
        TitleScene.SetUp();
        Engine.RunFrames(2);
        Assert.True(DialogController.S.TrySetLanguageForRegion("jp"));   // as a first run on a Japanese system
        Assert.Equal("ストーリー", Label("Story").text);
        DialogController.S.SetLanguage("en");
        Assert.False(DialogController.S.TrySetLanguageForRegion("jp"));
        Assert.Equal("en", DialogController.S.GetLanguage());
    }

    /// <summary>The title scene's dialogue manager, with its font group (English, Japanese fonts).</summary>
    [Theory]
    [InlineData("jp", "Sans", "SansJP")]
    [InlineData("fr", "SansJP", "Sans")]     // a language with no font in the group: the group's first
    [InlineData("jp", "Pixel", "Pixel")]     // a font in no group stays
    public void TextFontFollowsTheLanguageWithinItsGroup(string language, string font, string expected) {
        TitleScene.SetUp();
        Engine.RunFrames(2);
        DialogController dc = DialogController.S;
        Font pixel = new Font { name = "Pixel" };
        System.Func<string, Font> named = n => n == "Pixel" ? pixel : dc.languageFontGroups[0].languageFonts.Find(p => p.font.name == n).font;
        dc.SetLanguage(language);
        Assert.Same(named(expected), dc.GetFontForText(named(font)));
    }
}
