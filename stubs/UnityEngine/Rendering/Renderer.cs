// Stand-in for Unity's UnityEngine.Renderer family (Renderer, SpriteRenderer, MeshRenderer, LineRenderer, TrailRenderer, MeshFilter, Mesh): data holders; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        static readonly List<string> s_sortingLayers = new List<string> { "Default" };

        public bool enabled = true;
        public int sortingOrder;
        public int sortingLayerID;
        Material _sharedMaterial;
        // A clone starts with the original's material as its shared one and makes its own copy when asked.
        [System.NonSerialized] Material _instance;
        readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();

        // Layer ids are handed out by name, "Default" being 0, so name and id stay in step.
        public string sortingLayerName
        {
            get { return sortingLayerID >= 0 && sortingLayerID < s_sortingLayers.Count ? s_sortingLayers[sortingLayerID] : "Default"; }
            set
            {
                int id = s_sortingLayers.IndexOf(value);
                if (id < 0) { s_sortingLayers.Add(value); id = s_sortingLayers.Count - 1; }
                sortingLayerID = id;
            }
        }

        public Material sharedMaterial
        {
            get { return _sharedMaterial; }
            set { _sharedMaterial = value; _instance = null; }
        }

        // As in Unity, reading material gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (_instance == null && _sharedMaterial != null)
                {
                    _instance = new Material(_sharedMaterial);
                    _sharedMaterial = _instance;
                }
                return _instance;
            }
            set { _sharedMaterial = value; _instance = value; }
        }

        public Material[] materials
        {
            get { Material m = material; return m == null ? new Material[0] : new Material[] { m }; }
        }

        // A point at the object's position; SpriteRenderer gives its sprite's extent.
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        // Visible when enabled, active, and the bounds lie in front of an enabled camera's view.
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                foreach (Camera cam in Camera.allCameras)
                {
                    Vector3 lo = cam.WorldToViewportPoint(b.min);
                    Vector3 hi = cam.WorldToViewportPoint(b.max);
                    if (Mathf.Max(lo.z, hi.z) > 0f && Mathf.Max(lo.x, hi.x) >= 0f && Mathf.Min(lo.x, hi.x) <= 1f
                        && Mathf.Max(lo.y, hi.y) >= 0f && Mathf.Min(lo.y, hi.y) <= 1f) return true;
                }
                return false;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { _block.CopyFrom(properties); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.CopyFrom(_block); }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public bool flipY;

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Bounds sb = sprite.bounds;
                Vector3 s = transform.lossyScale;
                Vector3 size = new Vector3(Mathf.Abs(sb.size.x * s.x), Mathf.Abs(sb.size.y * s.y), Mathf.Abs(sb.size.z * s.z));
                return new Bounds(transform.TransformPoint(sb.center), size);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        List<Vector3> _positions = new List<Vector3> { Vector3.zero, Vector3.zero };

        public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];

        // As in Unity, vertices reads and writes copies.
        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = (Vector3[])value.Clone(); }
        }
    }
}
