// Stand-in for Unity's UnityEngine.Object: names, instance ids, destroy at the end of the frame,
// Instantiate (clones a GameObject tree and re-points references inside the clone) and the
// "destroyed object equals null" rule.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object {
        static int s_nextId = 1;
        internal int m_id;
        internal bool m_destroyed;
        string m_name;

        public Object() {
            m_id = s_nextId++;
        }

        public virtual string name {
            get { return m_name; }
            set { m_name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() {
            return m_id;
        }

        public override string ToString() {
            return name + " (" + GetType().FullName + ")";
        }

        public override int GetHashCode() {
            return m_id;
        }

        public override bool Equals(object other) {
            Object o = other as Object;
            if (o == null && other != null) return false;
            return this == o;
        }

        static bool IsNull(Object o) {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b) {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        public static implicit operator bool(Object o) {
            return !IsNull(o);
        }

        // Destroy ------------------------------------------------------------------------------

        public static void Destroy(Object obj) {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t) {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) {
            DestroyImmediate(obj);
        }

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
        }

        // Find ---------------------------------------------------------------------------------

        public static T FindObjectOfType<T>() where T : Object {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type) {
            foreach (Object o in Engine.FindAll(type, false)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object {
            List<T> list = new List<T>();
            foreach (Object o in Engine.FindAll(typeof(T), false)) list.Add((T)o);
            return list.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type) {
            return new List<Object>(Engine.FindAll(type, false)).ToArray();
        }

        // Instantiate --------------------------------------------------------------------------

        public static T Instantiate<T>(T original) where T : Object {
            return (T)Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            return (T)Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object {
            return (T)Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            return (T)Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
            return (T)Clone(original, parent, true, position, rotation);
        }

        public static Object Instantiate(Object original) {
            return Clone(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent) {
            return Clone(original, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            return Clone(original, null, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) {
            return Clone(original, parent, true, position, rotation);
        }

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject;
            Component srcComp = original as Component;
            if (srcComp != null) srcGo = srcComp.gameObject;
            if (srcGo == null) {
                Object copy = (Object)original.MemberwiseClone();
                copy.m_id = s_nextId++;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = Cloner.CloneTree(srcGo, map);
            clone.name = srcGo.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) {
                t.SetParentNoActivation(parent, position.HasValue || worldStays);
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            Engine.Register(clone);
            Engine.ActivateTree(clone);
            if (srcComp != null) return (Object)map[srcComp];
            return clone;
        }

        internal Object ShallowCopy() {
            Object o = (Object)MemberwiseClone();
            o.m_id = s_nextId++;
            return o;
        }
    }

    /// <summary>Copies a GameObject tree as Unity's serializer would: serialized fields are copied,
    /// and references that point inside the copied tree are re-pointed at the copies.</summary>
    static class Cloner {
        static readonly Assembly s_stubs = typeof(Object).Assembly;

        internal static GameObject CloneTree(GameObject src, Dictionary<object, object> map) {
            List<KeyValuePair<Component, Component>> comps = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyObjects(src, map, comps);
            foreach (KeyValuePair<Component, Component> pair in comps) {
                CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
            }
            return root;
        }

        static GameObject CopyObjects(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> comps) {
            GameObject go = new GameObject(src.name, true);
            map[src] = go;
            go.m_activeSelf = src.m_activeSelf;
            go.m_tag = src.m_tag;
            go.m_layer = src.m_layer;
            foreach (Component c in src.m_components) {
                Component nc;
                if (c is Transform) {
                    Transform st = (Transform)c;
                    Transform nt = (Transform)Activator.CreateInstance(c.GetType(), true);
                    nt.m_gameObject = go;
                    nt.m_localPosition = st.m_localPosition;
                    nt.m_localRotation = st.m_localRotation;
                    nt.m_localScale = st.m_localScale;
                    go.m_transform = nt;
                    nc = nt;
                } else {
                    nc = (Component)Activator.CreateInstance(c.GetType(), true);
                    nc.m_gameObject = go;
                }
                go.m_components.Add(nc);
                map[c] = nc;
                comps.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform child in src.transform.m_children) {
                GameObject ngo = CopyObjects(child.gameObject, map, comps);
                ngo.transform.m_parent = go.transform;
                go.transform.m_children.Add(ngo.transform);
            }
            return go;
        }

        static bool IsSerialized(FieldInfo f) {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.DeclaringType.Assembly == s_stubs) return true;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        internal static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map) {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                    && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (!IsSerialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
            if (src is Behaviour) ((Behaviour)dst).m_enabled = ((Behaviour)src).m_enabled;
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth) {
            if (v == null) return null;
            Object uo = v as Object;
            if (uo != null) {
                object mapped;
                return map.TryGetValue(uo, out mapped) ? mapped : v;
            }
            Type type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || depth > 8) return v;
            if (type.IsArray) {
                Array a = (Array)v;
                if (a.Rank != 1) return a.Clone();
                Array na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                IList list = (IList)v;
                IList nl = (IList)Activator.CreateInstance(type);
                foreach (object e in list) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            if (!type.IsValueType && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null
                    && type.Assembly != typeof(object).Assembly) {
                object copy = Activator.CreateInstance(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (!IsSerialized(f)) continue;
                        f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
                    }
                }
                return copy;
            }
            return v;
        }
    }
}
