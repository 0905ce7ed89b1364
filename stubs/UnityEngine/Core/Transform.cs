// Stand-in for Unity's Transform: the hierarchy and local/world position, rotation and scale,
// computed for real.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable {
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public bool hasChanged { get; set; }

        public Vector3 localPosition {
            get { return m_localPosition; }
            set { m_localPosition = value; hasChanged = true; }
        }

        public Quaternion localRotation {
            get { return m_localRotation; }
            set { m_localRotation = value; hasChanged = true; }
        }

        public Vector3 localScale {
            get { return m_localScale; }
            set { m_localScale = value; hasChanged = true; }
        }

        public Vector3 localEulerAngles {
            get { return m_localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.TRS(position, rotation, lossyScale); } }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Transform parent {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Transform root {
            get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; }
        }

        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int index) {
            if (index < 0 || index >= m_children.Count) throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }

        public IEnumerator GetEnumerator() { return new List<Transform>(m_children).GetEnumerator(); }

        public Transform Find(string n) {
            string[] parts = n.Split('/');
            Transform t = this;
            foreach (string p in parts) {
                Transform found = null;
                foreach (Transform c in t.m_children) if (c.gameObject.name == p) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        public Transform FindChild(string n) { return Find(n); }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays) {
            bool was = gameObject.activeInHierarchy;
            SetParentNoActivation(p, worldPositionStays);
            Engine.ActivationChanged(gameObject, was);
        }

        internal void SetParentNoActivation(Transform p, bool worldPositionStays) {
            if (p == m_parent) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            else gameObject.m_dontDestroy = false;
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x == 0 ? scale.x : scale.x / ps.x, ps.y == 0 ? scale.y : scale.y / ps.y, ps.z == 0 ? scale.z : scale.z / ps.z);
            }
            hasChanged = true;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) {
            this.position = position;
            this.rotation = rotation;
        }

        public void DetachChildren() {
            foreach (Transform c in m_children.ToArray()) c.SetParent(null, true);
        }

        public int GetSiblingIndex() { return m_parent == null ? 0 : m_parent.m_children.IndexOf(this); }

        public void SetSiblingIndex(int index) {
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(Mathf.Clamp(index, 0, m_parent.m_children.Count), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { if (m_parent != null) SetSiblingIndex(m_parent.m_children.Count); }

        public bool IsChildOf(Transform p) {
            for (Transform t = this; t != null; t = t.m_parent) if (t == p) return true;
            return false;
        }

        public Vector3 TransformPoint(Vector3 p) {
            Vector3 local = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
            return m_parent == null ? local : m_parent.TransformPoint(local);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 inParent = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition);
            return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 TransformVector(Vector3 v) { return TransformPoint(v) - TransformPoint(Vector3.zero); }
        public Vector3 InverseTransformVector(Vector3 v) { return InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero); }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

        public void Translate(Vector3 translation, Space relativeTo) {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
        public void Translate(Vector3 translation, Transform relativeTo) { position += relativeTo == null ? translation : relativeTo.TransformDirection(translation); }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

        public void Rotate(Vector3 eulers, Space relativeTo) {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }

        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo) {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle) {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }

    public class UnityException : Exception {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
