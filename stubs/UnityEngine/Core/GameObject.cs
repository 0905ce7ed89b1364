// Stand-in for Unity's GameObject: components, active state, tag, layer, Find and messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

    public sealed class GameObject : Object {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal string m_tag = "Untagged";
        internal int m_layer;
        internal bool m_dontDestroy;
        internal string m_scene;

        // Used by the cloner: makes the object and its Transform without registering it yet.
        internal GameObject(string name, bool unregistered) {
            this.name = name;
        }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Engine.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name) {
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public bool isStatic { get; set; }

        public bool activeInHierarchy {
            get {
                if (m_destroyed || !m_activeSelf) return false;
                Transform p = m_transform.m_parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public string tag {
            get { return m_tag; }
            // Any string is accepted here, and CompareTag simply compares strings, whereas Unity
            // rejects a tag that is not defined in the Tag Manager.
            set { m_tag = value; }
        }

        public int layer {
            get { return m_layer; }
            // Any int is stored here, whereas Unity only allows layers 0 to 31 and logs an error
            // for other values.
            set { m_layer = value; }
        }

        public SceneManagement.Scene scene {
            get { return SceneManagement.SceneManager.GetSceneByName(transform.root.gameObject.m_scene); }
        }

        public bool CompareTag(string tag) { return m_tag == tag; }

        public void SetActive(bool value) {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            Engine.ActivationChanged(this, was);
        }

        // Components -------------------------------------------------------------------------

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach (Type req in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 }) {
                    if (req != null && GetComponent(req) == null) AddComponent(req);
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            if (c is Transform) {
                Transform old = m_transform;
                Transform nt = (Transform)c;
                nt.m_localPosition = old.m_localPosition;
                nt.m_localRotation = old.m_localRotation;
                nt.m_localScale = old.m_localScale;
                nt.m_parent = old.m_parent;
                nt.m_children.AddRange(old.m_children);
                foreach (Transform ch in nt.m_children) ch.m_parent = nt;
                if (old.m_parent != null) {
                    int i = old.m_parent.m_children.IndexOf(old);
                    old.m_parent.m_children[i] = nt;
                }
                m_components[m_components.IndexOf(old)] = nt;
                m_transform = nt;
                old.m_destroyed = true;
                return nt;
            }
            m_components.Add(c);
            if (activeInHierarchy) Engine.AwakeAndEnable(c);
            return c;
        }

        static bool Matches(Component c, Type type) {
            return !c.m_destroyed && type.IsInstanceOfType(c);
        }

        public T GetComponent<T>() {
            foreach (Component c in m_components) if (!c.m_destroyed && c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type) {
            foreach (Component c in m_components) if (Matches(c, type)) return c;
            return null;
        }

        public Component GetComponent(string type) {
            foreach (Component c in m_components) if (!c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component) {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() {
            List<T> list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results) {
            results.Clear();
            foreach (Component c in m_components) if (!c.m_destroyed && c is T) results.Add((T)(object)c);
        }

        public Component[] GetComponents(Type type) {
            List<Component> list = new List<Component>();
            foreach (Component c in m_components) if (Matches(c, type)) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive) {
            foreach (Component c in Engine.Descendants(this, includeInactive)) if (c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive) {
            foreach (Component c in Engine.Descendants(this, includeInactive)) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            List<T> list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) {
            results.Clear();
            foreach (Component c in Engine.Descendants(this, includeInactive)) if (c is T) results.Add((T)(object)c);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) {
            List<Component> list = new List<Component>();
            foreach (Component c in Engine.Descendants(this, includeInactive)) if (type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInParent<T>() {
            for (Transform t = m_transform; t != null; t = t.m_parent) {
                if (!t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public Component GetComponentInParent(Type type) {
            for (Transform t = m_transform; t != null; t = t.m_parent) {
                if (!t.gameObject.activeInHierarchy) continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive) {
            List<T> list = new List<T>();
            for (Transform t = m_transform; t != null; t = t.m_parent) {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                list.AddRange(t.gameObject.GetComponents<T>());
            }
            return list.ToArray();
        }

        // Messages ---------------------------------------------------------------------------

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            bool received = false;
            foreach (Component c in m_components.ToArray()) {
                if (c.m_destroyed) continue;
                received |= Engine.SendTo(c, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            for (Transform t = m_transform; t != null; t = t.m_parent) {
                // The options argument is ignored and DontRequireReceiver is always used, so this
                // never logs a missing receiver, whereas Unity logs an error under RequireReceiver
                // when nothing receives the message.
                t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            }
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) {
            // The options argument is ignored here, so no error is logged when no component
            // receives the message, whereas Unity logs one under RequireReceiver.
            foreach (Component c in Engine.Descendants(this, false)) Engine.SendTo(c, methodName, parameter);
        }

        // Find -------------------------------------------------------------------------------

        public static GameObject Find(string name) {
            if (name.Contains("/")) {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (GameObject go in Engine.Roots()) {
                    if (go.name != parts[0] || !go.activeInHierarchy) continue;
                    Transform t = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Engine.AllGameObjects()) if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        public static GameObject FindGameObjectWithTag(string tag) {
            foreach (GameObject go in Engine.AllGameObjects()) if (go.m_tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Engine.AllGameObjects()) if (go.m_tag == tag && go.activeInHierarchy) list.Add(go);
            return list.ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type) {
            // Only an empty named object with a Transform is made here, whereas Unity also adds a
            // MeshFilter, a MeshRenderer and a matching Collider.
            return new GameObject(type.ToString());
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
}
