// Stand-in only (not a Unity API): the frame loop that plays the engine's part. It keeps the live
// GameObjects, calls the lifecycle messages by name as Unity does (Awake/OnEnable on activation,
// Start before the first Update, then FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end of
// frame), runs Invoke and coroutines, and destroys queued objects at the end of the frame.
// The host and the tests drive it with Engine.RunFrames(n); each frame advances Time by 1/60 s.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

    public static class Engine {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        internal static int s_phase; // 0 outside a frame, 1 fixed, 2 update, 3 late/gui, 4 end of frame

        /// <summary>Set by Application.Quit; the host ends when it sees it.</summary>
        public static bool QuitRequested;

        /// <summary>Runs n frames.</summary>
        public static void RunFrames(int n) {
            for (int i = 0; i < n && !QuitRequested; i++) Frame();
        }

        /// <summary>Quits as Unity does (OnApplicationQuit to every script), destroys every object and resets time and scenes (tests call it first).</summary>
        public static void Reset() {
            foreach (GameObject go in Roots().ToArray()) {
                foreach (Component c in Descendants(go, true)) if (c is MonoBehaviour && c.m_awoken) Call(c, "OnApplicationQuit");
            }
            foreach (GameObject go in Roots().ToArray()) DestroyNow(go);
            s_objects.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroyQueue.Clear();
            QuitRequested = false;
            Time.ResetTime();
            Random.InitState(0);
            SceneManagement.SceneManager.ResetScenes();
            Resources.ClearCache();
        }

        static void Frame() {
            Time.BeginFrame();
            SceneManagement.SceneManager.ProcessPendingLoads();
            RunStarts();
            s_phase = 1;
            Time.s_inFixed = true;
            // FixedUpdate runs exactly once per frame here, whereas Unity runs it zero or more
            // times per frame depending on elapsed time and the fixed timestep.
            Broadcast("FixedUpdate");
            Time.s_inFixed = false;
            RunCoroutines(1);
            RunStarts();
            s_phase = 2;
            Broadcast("Update");
            RunInvokes();
            RunCoroutines(2);
            s_phase = 3;
            RunStarts();
            Broadcast("LateUpdate");
            // OnGUI is called once per frame here, whereas Unity calls it once per GUI event, so
            // several times in a frame.
            Broadcast("OnGUI");
            s_phase = 4;
            RunCoroutines(4);
            // Queued objects are destroyed only after LateUpdate, OnGUI and the end-of-frame
            // coroutines, whereas Unity destroys them after the Update loop and before rendering.
            ProcessDestroyQueue();
            s_phase = 0;
        }

        // Registry ---------------------------------------------------------------------------

        internal static void Register(GameObject go) {
            go.m_scene = SceneManagement.SceneManager.s_activeName;
            s_objects.Add(go);
            foreach (Transform c in go.transform.m_children) Register(c.gameObject);
        }

        internal static IEnumerable<GameObject> AllGameObjects() {
            return s_objects.Where(g => !g.m_destroyed).ToList();
        }

        internal static IEnumerable<GameObject> Roots() {
            return s_objects.Where(g => !g.m_destroyed && g.transform.m_parent == null).ToList();
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive) {
            List<Object> found = new List<Object>();
            if (type == typeof(GameObject)) {
                foreach (GameObject go in s_objects) if (!go.m_destroyed && (includeInactive || go.activeInHierarchy)) found.Add(go);
                return found;
            }
            foreach (GameObject go in s_objects) {
                if (go.m_destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                foreach (Component c in go.m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            if (!typeof(Component).IsAssignableFrom(type)) {
                foreach (Object o in Resources.Loaded()) if (type.IsInstanceOfType(o) && !o.m_destroyed) found.Add(o);
            }
            return found;
        }

        internal static IEnumerable<Component> Descendants(GameObject go, bool includeInactive) {
            if (!includeInactive && !go.activeInHierarchy) yield break;
            foreach (Component c in go.m_components.ToArray()) if (!c.m_destroyed) yield return c;
            foreach (Transform t in go.transform.m_children.ToArray()) {
                foreach (Component c in Descendants(t.gameObject, includeInactive)) yield return c;
            }
        }

        static IEnumerable<GameObject> Tree(GameObject go) {
            yield return go;
            foreach (Transform t in go.transform.m_children.ToArray()) {
                foreach (GameObject g in Tree(t.gameObject)) yield return g;
            }
        }

        // Lifecycle --------------------------------------------------------------------------

        internal static void AwakeAndEnable(Component c) {
            if (c.m_destroyed) return;
            if (!c.m_awoken) {
                c.m_awoken = true;
                Call(c, "Awake");
            }
            Behaviour b = c as Behaviour;
            if (b != null && b.m_enabled && !c.m_destroyed && c.m_gameObject.activeInHierarchy) Call(c, "OnEnable");
        }

        /// <summary>Calls Awake/OnEnable for every component of a newly active tree.</summary>
        internal static void ActivateTree(GameObject root) {
            if (!root.activeInHierarchy) return;
            foreach (GameObject go in Tree(root)) {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components.ToArray()) AwakeAndEnable(c);
            }
        }

        internal static void ActivationChanged(GameObject root, bool wasActive) {
            bool now = root.activeInHierarchy;
            if (now == wasActive) return;
            if (now) {
                ActivateTree(root);
            } else {
                foreach (GameObject go in Tree(root)) {
                    if (!go.m_activeSelf && go != root) continue;
                    foreach (Component c in go.m_components.ToArray()) {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null) StopCoroutines(mb, x => true);
                        Behaviour b = c as Behaviour;
                        if (b != null && b.m_enabled && b.m_awoken && !b.m_destroyed) Call(b, "OnDisable");
                    }
                }
            }
        }

        static readonly HashSet<Component> s_started = new HashSet<Component>();

        static void RunStarts() {
            List<Behaviour> pending = new List<Behaviour>();
            foreach (GameObject go in s_objects.ToArray()) {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components) {
                    Behaviour b = c as Behaviour;
                    if (b != null && b.m_enabled && b.m_awoken && !b.m_destroyed && !s_started.Contains(b)) pending.Add(b);
                }
            }
            foreach (Behaviour b in pending.OrderBy(b => ExecutionOrder(b.GetType()))) {
                if (b.m_destroyed || !b.isActiveAndEnabled || s_started.Contains(b) || DestroyDue(b)) continue;
                s_started.Add(b);
                Call(b, "Start");
            }
        }

        static Dictionary<string, int> s_order;

        /// <summary>The project's script execution order (ProjectSettings/ScriptExecutionOrder.txt
        /// beside the program, "order ClassName" a line); scripts not listed run at 0.</summary>
        static int ExecutionOrder(Type type) {
            if (s_order == null) {
                s_order = new Dictionary<string, int>();
                string file = System.IO.Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "ScriptExecutionOrder.txt");
                if (System.IO.File.Exists(file)) {
                    foreach (string line in System.IO.File.ReadAllLines(file)) {
                        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        if (w.Length == 2 && !w[0].StartsWith("#")) s_order[w[1]] = int.Parse(w[0]);
                    }
                }
            }
            int order;
            return s_order.TryGetValue(type.Name, out order) ? order : 0;
        }

        /// <summary>As Unity: a behaviour Destroy()ed (itself or its object) for this frame never gets Start.</summary>
        static bool DestroyDue(Component c) {
            foreach (KeyValuePair<Object, float> e in s_destroyQueue)
                if ((ReferenceEquals(e.Key, c) || ReferenceEquals(e.Key, c.m_gameObject)) && e.Value <= Time.time) return true;
            return false;
        }

        /// <summary>As Unity: a behaviour enabled (or its object activated) during a pass joins the next pass.</summary>
        static void Broadcast(string message) {
            List<Behaviour> pass = new List<Behaviour>();
            foreach (GameObject go in s_objects.ToArray()) {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components) {
                    Behaviour b = c as Behaviour;
                    if (b != null && b.m_enabled && !b.m_destroyed && s_started.Contains(b)) pass.Add(b);
                }
            }
            // The pass follows the order in which objects were registered, not the script
            // execution order that RunStarts applies to Start, whereas Unity applies that order to
            // Update, FixedUpdate and LateUpdate as well.
            foreach (Behaviour b in pass) {
                if (b.m_enabled && !b.m_destroyed && b.m_gameObject.activeInHierarchy) Call(b, message);
            }
        }

        // Messages ---------------------------------------------------------------------------

        internal static MethodInfo Find(Type type, string name, int args) {
            string key = type.FullName + "|" + name + "|" + args;
            MethodInfo m;
            if (s_methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType) {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (mi.Name == name && mi.GetParameters().Length == args && !mi.IsGenericMethodDefinition) { m = mi; break; }
                }
            }
            s_methods[key] = m;
            return m;
        }

        /// <summary>Calls a message that takes no argument, if the component has it.</summary>
        internal static object Call(Component c, string name) {
            MethodInfo m = Find(c.GetType(), name, 0);
            if (m == null) return null;
            return Run(c, m, null);
        }

        internal static object Invoke(Component c, string name, params object[] args) {
            MethodInfo m = Find(c.GetType(), name, args.Length);
            if (m == null) {
                Debug.LogError("Method " + name + " not found on " + c.GetType().Name);
                return null;
            }
            return Run(c, m, args);
        }

        /// <summary>SendMessage: a method with one parameter takes the value, one with none is called without it.</summary>
        internal static bool SendTo(Component c, string name, object value) {
            MethodInfo m = Find(c.GetType(), name, 1);
            if (m != null && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value))) {
                Run(c, m, new object[] { value });
                return true;
            }
            m = Find(c.GetType(), name, 0);
            if (m == null) return false;
            Run(c, m, null);
            return true;
        }

        static object Run(Component c, MethodInfo m, object[] args) {
            try {
                object r = m.Invoke(c, args);
                // Only a Start that returns an IEnumerator is turned into a coroutine here. Other
                // messages that return an IEnumerator, such as OnCollisionEnter, are called, but
                // their result is returned without being run, whereas Unity runs those as
                // coroutines too.
                if (r is IEnumerator && m.Name == "Start" && c is MonoBehaviour && args == null) {
                    return StartCoroutine((MonoBehaviour)c, (IEnumerator)r, m.Name);
                }
                return r;
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        // Coroutines -------------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
            Coroutine c = new Coroutine(owner, routine, methodName);
            s_coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which) {
            foreach (Coroutine c in s_coroutines.ToArray()) {
                if (c.m_owner == owner && which(c)) c.Finish();
            }
        }

        static void RunCoroutines(int phase) {
            foreach (Coroutine c in s_coroutines.ToArray()) {
                if (c.m_done) continue;
                if (c.m_owner.m_destroyed) { c.Finish(); continue; }
                if (c.Ready(phase)) c.Step();
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        // Invoke -----------------------------------------------------------------------------

        class InvokeEntry {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float repeat;
            public int frame;
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat) {
            s_invokes.Add(new InvokeEntry { target = target, method = method, due = Time.time + time, repeat = repeat, frame = Time.frameCount });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method) {
            s_invokes.RemoveAll(e => e.target == (object)target && (method == null || e.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method) {
            return s_invokes.Any(e => e.target == (object)target && (method == null || e.method == method));
        }

        static void RunInvokes() {
            foreach (InvokeEntry e in s_invokes.ToArray()) {
                if (!s_invokes.Contains(e)) continue;
                if (e.target.m_destroyed) { s_invokes.Remove(e); continue; }
                if (Time.time < e.due || e.frame >= Time.frameCount) continue;
                if (e.repeat > 0) e.due += e.repeat; else s_invokes.Remove(e);
                if (e.target.isActiveAndEnabled || e.repeat <= 0) Invoke(e.target, e.method);
            }
        }

        // Destroy ----------------------------------------------------------------------------

        internal static void QueueDestroy(Object obj, float t) {
            s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void ProcessDestroyQueue() {
            foreach (KeyValuePair<Object, float> e in s_destroyQueue.ToArray()) {
                if (Time.time < e.Value) continue;
                s_destroyQueue.Remove(e);
                if (!e.Key.m_destroyed) DestroyNow(e.Key);
            }
        }

        internal static void DestroyNow(Object obj) {
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null) {
                bool was = go.activeInHierarchy;
                List<GameObject> tree = Tree(go).ToList();
                if (was) {
                    foreach (GameObject g in tree) {
                        if (!g.activeInHierarchy) continue;
                        foreach (Component c in g.m_components.ToArray()) DisableForDestroy(c);
                    }
                }
                foreach (GameObject g in tree) {
                    foreach (Component c in g.m_components.ToArray()) {
                        if (c.m_awoken) Call(c, "OnDestroy");
                    }
                }
                if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
                foreach (GameObject g in tree) {
                    foreach (Component c in g.m_components) Forget(c);
                    g.m_destroyed = true;
                    s_objects.Remove(g);
                }
            } else if (comp != null) {
                // A Transform is silently left in place here, whereas Unity logs an error that
                // destroying the Transform component is not permitted.
                if (comp is Transform) return;
                if (comp.m_gameObject.activeInHierarchy) DisableForDestroy(comp);
                if (comp.m_awoken) Call(comp, "OnDestroy");
                comp.m_gameObject.m_components.Remove(comp);
                Forget(comp);
            } else {
                obj.m_destroyed = true;
            }
        }

        static void DisableForDestroy(Component c) {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) StopCoroutines(mb, x => true);
            Behaviour b = c as Behaviour;
            if (b != null && b.m_enabled && b.m_awoken && !b.m_destroyed) Call(b, "OnDisable");
        }

        static void Forget(Component c) {
            c.m_destroyed = true;
            s_started.Remove(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) {
                StopCoroutines(mb, x => true);
                s_invokes.RemoveAll(e => e.target == (object)mb);
            }
        }

        /// <summary>Unloads a scene: destroys every root object that was not kept with DontDestroyOnLoad.</summary>
        internal static void UnloadScene() {
            foreach (GameObject go in Roots().ToArray()) if (!go.m_dontDestroy) DestroyNow(go);
            foreach (KeyValuePair<Object, float> e in s_destroyQueue.ToArray()) if (e.Key.m_destroyed) s_destroyQueue.Remove(e);
        }
    }
}
