using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J25: the language choice relocalizes the menus' texts and is kept in the player data.</summary>
public class LocalizationTests : GameTest {
    static Text Label(string name) {
        return Object.FindObjectOfType<TitleScreen>().options.Find(o => o.label.name == name).label;
    }

    [Fact]
    public void ChosenLanguageRelocalizesTheMenusAndIsKeptForTheNextStart() {
        TitleScene.SetUp();
        Engine.RunFrames(2);
        Assert.Equal("Story", Label("Story").text);

        DialogController.S.SetLanguage("jp");            // as the settings language panel does
        Assert.Equal("ストーリー", Label("Story").text);
        Assert.Equal("設定", Label("Settings").text);
        Assert.Equal("決定", DialogController.S.GetLocalizedText("Menu/Confirm"));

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

    /// <summary>The dialogue manager prefab with one font group (English, Japanese fonts).</summary>
    [Theory]
    [InlineData("jp", "Sans", "SansJP")]
    [InlineData("fr", "SansJP", "Sans")]     // a language with no font in the group: the group's first
    [InlineData("jp", "Pixel", "Pixel")]     // a font in no group stays
    public void TextFontFollowsTheLanguageWithinItsGroup(string language, string font, string expected) {
        Dictionary<string, Font> fonts = new Dictionary<string, Font>();
        foreach (string name in new[] { "Sans", "SansJP", "Pixel" }) fonts[name] = new Font { name = name };
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        GameObject canvas = new GameObject("DialogueCanvas");
        canvas.transform.SetParent(prefabs.transform);
        canvas.AddComponent<AegisDialogueUI>().wordBubbleImages.Add(canvas.AddComponent<Image>());
        GameObject go = new GameObject("Dialogue Manager");
        go.SetActive(false);
        go.AddComponent<DialogueSystemController>().displaySettings.localizationSettings.language = language;
        DialogController dc = go.AddComponent<DialogController>();
        dc.canvasPrefab = canvas;
        dc.actorNameTextIDs = new List<DialogController.ActorNameTextID>();
        dc.languageFontGroups = new List<LanguageFontGroup> { new LanguageFontGroup { languageFonts = new List<LanguageFontPair> {
            new LanguageFontPair { languageCode = "en", font = fonts["Sans"] },
            new LanguageFontPair { languageCode = "jp", font = fonts["SansJP"] } } } };
        go.SetActive(true);
        Assert.Same(fonts[expected], dc.GetFontForText(fonts[font]));
    }
}
