// The start: plays the engine's part. It registers the scenes, loads the title scene, runs frames
// and reads typed commands from standard input until quit, the end of input or Application.Quit.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
    public static int Main(string[] args) {
        Start();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null) {
            if (!Run(line, Console.Out)) break;
        }
        // As the engine does when the application ends.
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>()) {
            go.SendMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver);
        }
        return 0;
    }

    /// <summary>Registers the scenes and loads the title scene (the first frame runs the load).</summary>
    public static void Start() {
        RegisterScenes();
        SceneManager.LoadScene(TitleScene.Name);
        Engine.RunFrames(1);
    }

    /// <summary>
    /// The build list: the engine's splash first (the game returns to the title by build index 1),
    /// the title, then the scenes AreaLevelData names. Only the title scene has a set-up here.
    /// </summary>
    public static void RegisterScenes() {
        List<string> names = new List<string> { "Splash", TitleScene.Name, TitleScene.TutorialScene, TitleScene.EndlessScene };
        AreaLevelData data = AreaLevelData.GetReference();
        names.Add(data.caravanSceneName);
        names.Add(data.creditsSceneName);
        foreach (AreaLevelData.AreaData area in data.areaDatas) {
            foreach (AreaLevelData.LevelData level in area.levelDatas) AddLevel(names, level);
        }
        foreach (AreaLevelData.BonusLevelData bonus in data.bonusLevelDatas) AddLevel(names, bonus.levelData);
        foreach (string path in data.demoLevels) names.Add(AreaLevelData.GetSceneNameFromPath(path));
        names.AddRange(data.testScenes);
        foreach (string name in names) {
            if (!string.IsNullOrEmpty(name)) SceneManager.RegisterScene(name, name == TitleScene.Name ? TitleScene.SetUp : (Action)null);
        }
    }

    static void AddLevel(List<string> names, AreaLevelData.LevelData level) {
        if (level == null) return;
        foreach (AreaLevelData.CutsceneData c in level.preLevelCutscenes) names.Add(c.sceneName);
        names.Add(level.levelName);
        foreach (AreaLevelData.CutsceneData c in level.postLevelCutscenes) names.Add(c.sceneName);
    }

    /// <summary>
    /// Runs one typed command; returns false for quit. ACTION is an InputActionID name, optionally
    /// prefixed with a player id ("p1:Jump" is player 1; player 0 when there is no prefix).
    /// </summary>
    public static bool Run(string line, TextWriter output) {
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return true;
        try {
            switch (w[0]) {
                case "press": // down for one frame, then up for one frame
                    Button(w[1], true);
                    Engine.RunFrames(1);
                    Button(w[1], false);
                    Engine.RunFrames(1);
                    break;
                case "hold": Button(w[1], true); break;
                case "release": Button(w[1], false); break;
                case "axis":
                    Rewired.Player player;
                    InputActionID id = Action(w[1], out player);
                    player.SetAxis((int)id, float.Parse(w[2], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "connect": // plugs in a pad (named by the rest of the line) and prints its id
                    Rewired.Joystick pad = Rewired.ReInput.ConnectJoystick(w.Length > 1 ? string.Join(" ", w, 1, w.Length - 1) : "Gamepad");
                    output.WriteLine("joystick " + pad.id + " connected");
                    break;
                case "disconnect": // unplugs the pad with that id
                    if (!Rewired.ReInput.DisconnectJoystick(int.Parse(w[1]))) output.WriteLine("no joystick " + w[1]);
                    break;
                case "frames": Engine.RunFrames(w.Length > 1 ? int.Parse(w[1]) : 1); break;
                case "screen": PrintScreen(output); break;
                case "quit": return false;
                default: output.WriteLine("unknown command: " + w[0]); break;
            }
        } catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException) {
            output.WriteLine("bad command: " + line.Trim() + " (" + e.Message + ")");
        }
        return true;
    }

    static void Button(string action, bool down) {
        Rewired.Player player;
        InputActionID id = Action(action, out player);
        player.SetButton((int)id, down);
    }

    static InputActionID Action(string name, out Rewired.Player player) {
        int playerId = 0;
        int colon = name.IndexOf(':');
        if (colon > 0 && name[0] == 'p') {
            playerId = int.Parse(name.Substring(1, colon - 1));
            name = name.Substring(colon + 1);
        }
        player = Rewired.ReInput.players.GetPlayer(playerId);
        if (player == null) throw new ArgumentException("no player " + playerId);
        return (InputActionID)Enum.Parse(typeof(InputActionID), name, true);
    }

    /// <summary>
    /// Prints the active scene, the open menus and the text of every active Text that is not
    /// faded out, with its colour when it is not white (menus mark the cursor by colour).
    /// </summary>
    public static void PrintScreen(TextWriter output) {
        output.WriteLine("scene: " + SceneManager.GetActiveScene().name);
        MenuManager mm = MenuManager.S;
        if (mm != null) {
            List<string> open = new List<string>();
            foreach (MenuManager.MenuInfo info in mm.menuInfos) {
                if (info.instance != null && info.instance.activeInHierarchy) open.Add(info.menuType.ToString());
            }
            output.WriteLine("menus: " + (open.Count > 0 ? string.Join(", ", open) : "none"));
        }
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>()) {
            if (string.IsNullOrEmpty(text.text) || Alpha(text) <= 0f) continue; // faded out
            Color c = text.color;
            string mark = c.r == 1f && c.g == 1f && c.b == 1f ? "" : " [" + Hex(text.color) + "]";
            output.WriteLine("  " + HierarchyPath(text.transform) + ": " + text.text.Replace("\n", " / ") + mark);
        }
    }

    /// <summary>The text's alpha times the alpha of every CanvasGroup above it.</summary>
    static float Alpha(Text text) {
        float a = text.color.a;
        for (Transform t = text.transform; t != null; t = t.parent) {
            CanvasGroup g = t.GetComponent<CanvasGroup>();
            if (g != null) a *= g.alpha;
        }
        return a;
    }

    static string Hex(Color c) {
        return string.Format("#{0:X2}{1:X2}{2:X2}", (int)(255 * c.r + 0.5f), (int)(255 * c.g + 0.5f), (int)(255 * c.b + 0.5f));
    }

    static string HierarchyPath(Transform t) {
        return t.parent == null ? t.name : HierarchyPath(t.parent) + "/" + t.name;
    }
}
