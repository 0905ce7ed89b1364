// Stand-in for Unity's Debug: writes each message to standard error with its level.
using System;

namespace UnityEngine {

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug {
        /// <summary>
        /// Fixed at false in this stub, whereas Unity returns true in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }
        public static bool developerConsoleVisible { get; set; }

        static void Write(string level, object message) {
            Console.Error.WriteLine("[" + level + "] " + message);
        }

        public static void Log(object message) { Write("Log", message); }
        /// <summary>
        /// The context object is ignored here and in every other context overload, whereas Unity
        /// uses it to link the message to that object in the editor console.
        /// </summary>
        public static void Log(object message, Object context) { Write("Log", message); }
        public static void LogFormat(string format, params object[] args) { Write("Log", string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write("Log", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogWarning(object message, Object context) { Write("Warning", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning", string.Format(format, args)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { Write("Warning", string.Format(format, args)); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogError(object message, Object context) { Write("Error", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error", string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write("Error", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception", exception); }
        public static void LogAssertion(object message) { Write("Assert", message); }

        public static void Assert(bool condition) { if (!condition) Write("Assert", "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write("Assert", message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write("Assert", message); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write("Assert", string.Format(format, args)); }

        /// <summary>
        /// Break and all the DrawLine and DrawRay overloads do nothing in this stub, whereas Unity
        /// pauses the editor or draws the line in the Scene view.
        /// </summary>
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
    }
}
