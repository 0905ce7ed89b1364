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
}
