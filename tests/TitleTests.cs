/*
 * Drives the title scene by typed commands sent to Program.Run and checks the text its screen
 * command prints: the logos give way to the start prompt, submit swaps it for the options, Story
 * opens the save menu and cancel closes it, and moving up to Quit and submitting requests a quit.
 * The steps share one program, so each starts where the last ended.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The host's own title scene, driven through typed input commands.</summary>
public class TitleTests : GameTest {
    /// <summary>
    /// Runs the commands in order on one writer and returns everything they printed.
    /// </summary>
    static string Type(params string[] commands) {
        StringWriter output = new StringWriter();
        foreach (string command in commands) Program.Run(command, output);
        return output.ToString();
    }

    [Fact]
    public void LogosPassThenStartShowsTheOptionsAndQuitEndsTheProgram() {
        Program.Start();
        string logos = Type("frames 60", "screen");
        Assert.Contains("scene: TitleScreen", logos);
        Assert.Contains("GutsLogo", logos);
        Assert.DoesNotContain("PressStart", logos);

        string start = Type("frames 360", "screen");
        Assert.Contains("Start/PressStart: Press Start", start);
        Assert.DoesNotContain("Options/Story", start);

        string options = Type("press UISubmit", "frames 40", "screen"); // the prompt fades out
        Assert.DoesNotContain("PressStart", options);
        Assert.Contains("Options/Story: Story [#FFEB04]", options); // the cursor's colour
        foreach (string option in new[] { "Tutorial", "Endless", "Settings", "Quit" }) {
            // With carriage returns removed, the line must end right after the name, so these
            // options carry no cursor colour.
            Assert.Contains("Options/" + option + ": " + option + "\n", options.Replace("\r", ""));
        }

        string story = Type("press UISubmit", "frames 30", "screen");
        Assert.Contains("menus: SaveLoadMenu", story);
        Assert.Contains("Slot1/Title: New Game", story);

        string back = Type("press UICancel", "frames 30", "screen");
        Assert.Contains("menus: none", back);

        // Up from the first option wraps to the last one, Quit.
        string quit = Type("axis MoveVertical 1", "frames 1", "axis MoveVertical 0", "frames 1", "screen");
        Assert.Contains("Options/Quit: Quit [#FFEB04]", quit);
        Assert.False(Engine.QuitRequested);
        Type("press UISubmit");
        Assert.True(Engine.QuitRequested);
    }
}
