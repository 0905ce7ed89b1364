// Stand-in for Unity's Application, Screen and Cursor. persistentDataPath comes from the
// GAME_DATA_PATH environment variable, so a run or a test can use its own folder.
using System;
using System.IO;

namespace UnityEngine {

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, PS4 = 25, XboxOne = 27, Switch = 32 }

    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }

    public static class Application {
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isConsolePlatform { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string version { get { return "1.0"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static string persistentDataPath {
            get {
                string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        /// <summary>
        /// Only logs the URL, while Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

        /// <summary>
        /// Logs and raises a quit flag instead of shutting down the player as Unity does.
        /// </summary>
        public static void Quit() {
            Debug.Log("Application.Quit");
            Engine.QuitRequested = true;
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public static class Screen {
        static int s_width = 1920, s_height = 1080;
        static bool s_fullScreen = true;

        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
        public static float dpi { get { return 96f; } }
        public static bool fullScreen { get { return s_fullScreen; } set { s_fullScreen = value; } }
        /// <summary>
        /// Keeps only full screen or windowed: setting exclusive full screen or a maximized window
        /// reads back as FullScreenWindow, while Unity reports the mode that was set.
        /// </summary>
        public static FullScreenMode fullScreenMode { get { return s_fullScreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; } set { s_fullScreen = value != FullScreenMode.Windowed; } }
        public static int sleepTimeout { get; set; }

        public static Resolution currentResolution { get { return new Resolution { width = s_width, height = s_height, refreshRate = 60 }; } }

        public static Resolution[] resolutions {
            get {
                return new Resolution[] {
                    new Resolution { width = 1280, height = 720, refreshRate = 60 },
                    new Resolution { width = 1600, height = 900, refreshRate = 60 },
                    new Resolution { width = 1920, height = 1080, refreshRate = 60 },
                };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen) {
            s_width = width;
            s_height = height;
            s_fullScreen = fullscreen;
        }

        /// <summary>
        /// The preferred refresh rate is ignored here, while Unity uses it.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }
        public static void SetResolution(int width, int height, FullScreenMode mode) { SetResolution(width, height, mode != FullScreenMode.Windowed); }
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// Empty, so the cursor image never changes, unlike Unity.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
