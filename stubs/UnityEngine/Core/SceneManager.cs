// Stand-in for Unity's SceneManager. The host registers the build list of scene names, each with
// the set-up that creates its objects (stand-in only: RegisterScene). Loading a scene destroys what
// was not kept with DontDestroyOnLoad, runs the set-up and raises sceneLoaded; a scene with no
// set-up loads empty and says so in the log. LoadScene loads at the start of the next frame; LoadSceneAsync
// reads the scene in the background for a frame and loads at the start of the frame after.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {

    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene {
        internal string m_name;
        internal int m_index;

        public string name { get { return m_name; } }
        public int buildIndex { get { return m_index; } }
        public string path { get { return m_name == null ? null : "Assets/Scenes/" + m_name + ".unity"; } }
        public bool isLoaded { get { return m_name != null && SceneManager.s_loaded.Contains(m_name); } }
        public bool IsValid() { return m_name != null; }

        public GameObject[] GetRootGameObjects() {
            string n = m_name;
            return Engine.Roots().Where(g => g.m_scene == n).ToArray();
        }

        public override bool Equals(object o) { return o is Scene && ((Scene)o).m_name == m_name; }
        public override int GetHashCode() { return m_name == null ? 0 : m_name.GetHashCode(); }
        public static bool operator ==(Scene a, Scene b) { return a.m_name == b.m_name; }
        public static bool operator !=(Scene a, Scene b) { return a.m_name != b.m_name; }
    }

    public static class SceneManager {
        static readonly List<string> s_build = new List<string>();
        static readonly Dictionary<string, Action> s_setups = new Dictionary<string, Action>();
        static readonly List<KeyValuePair<string, AsyncOperation>> s_pending = new List<KeyValuePair<string, AsyncOperation>>();
        internal static readonly List<string> s_loaded = new List<string>();
        internal static string s_activeName;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>Stand-in only: adds a scene to the build list with the set-up that creates its objects.</summary>
        public static void RegisterScene(string name, Action setUp) {
            if (!s_build.Contains(name)) s_build.Add(name);
            s_setups[name] = setUp;
        }

        internal static void ResetScenes() {
            s_build.Clear();
            s_setups.Clear();
            s_pending.Clear();
            s_loaded.Clear();
            s_activeName = null;
        }

        public static int sceneCount { get { return s_loaded.Count; } }
        public static int sceneCountInBuildSettings { get { return s_build.Count; } }

        static Scene Make(string name) {
            Scene s;
            s.m_name = name;
            s.m_index = name == null ? -1 : s_build.IndexOf(name);
            return s;
        }

        public static Scene GetActiveScene() { return Make(s_activeName); }
        public static Scene GetSceneByName(string name) { return s_loaded.Contains(name) ? Make(name) : default(Scene); }
        public static Scene GetSceneByBuildIndex(int index) { return index >= 0 && index < s_build.Count ? Make(s_build[index]) : default(Scene); }
        public static Scene GetSceneAt(int index) { return Make(s_loaded[index]); }
        public static bool SetActiveScene(Scene scene) { s_activeName = scene.name; return true; }

        static string NameOf(int index) {
            if (index < 0 || index >= s_build.Count) throw new ArgumentException("Scene with build index " + index + " is not in the build list");
            return s_build[index];
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameOf(sceneBuildIndex), mode); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) {
            Queue(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return Queue(sceneName, LoadSceneMode.Single, 2); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, mode, 2); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Queue(NameOf(sceneBuildIndex), LoadSceneMode.Single, 2); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Queue(NameOf(sceneBuildIndex), mode, 2); }

        static AsyncOperation Queue(string name, LoadSceneMode mode, int frames = 1) {
            AsyncOperation op = new AsyncOperation();
            op.m_progress = 0.9f;
            op.m_frame = Time.frameCount + frames;
            op.m_activate = () => Load(name, mode);
            s_pending.Add(new KeyValuePair<string, AsyncOperation>(name, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) {
            foreach (GameObject go in GetSceneByName(sceneName).GetRootGameObjects()) Engine.DestroyNow(go);
            s_loaded.Remove(sceneName);
            if (sceneUnloaded != null) sceneUnloaded(Make(sceneName));
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(int index) { return UnloadSceneAsync(NameOf(index)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadSceneAsync(scene.name); }

        /// <summary>Performs the loads that were asked for (called by the frame loop).</summary>
        internal static void ProcessPendingLoads() {
            foreach (KeyValuePair<string, AsyncOperation> p in s_pending.ToArray()) {
                if (!p.Value.allowSceneActivation || Time.frameCount < p.Value.m_frame) continue;
                s_pending.Remove(p);
                p.Value.m_activate();
                p.Value.Complete();
            }
        }

        static void Load(string name, LoadSceneMode mode) {
            Scene old = GetActiveScene();
            if (mode == LoadSceneMode.Single) {
                Engine.UnloadScene();
                foreach (string n in s_loaded.ToArray()) if (sceneUnloaded != null) sceneUnloaded(Make(n));
                s_loaded.Clear();
            }
            if (!s_build.Contains(name)) {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            s_loaded.Add(name);
            string prevActive = s_activeName;
            s_activeName = name;
            Time.LevelLoaded();
            Action setUp;
            if (s_setups.TryGetValue(name, out setUp) && setUp != null) setUp();
            else Debug.Log("Scene '" + name + "' has no set-up here: it loads empty");
            if (mode == LoadSceneMode.Additive && prevActive != null) s_activeName = prevActive;
            if (sceneLoaded != null) sceneLoaded(Make(name), mode);
            if (mode == LoadSceneMode.Single && activeSceneChanged != null) activeSceneChanged(old, Make(name));
        }
    }
}
