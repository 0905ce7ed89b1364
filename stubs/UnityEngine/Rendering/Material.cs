// Stand-in for Unity's Material, MaterialPropertyBlock, Shader, Texture, Texture2D, RenderTexture and Sprite: data holders; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, object> _props = new Dictionary<string, object>();

        Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _props = new Dictionary<string, object>(source._props);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture
        {
            get { object v; return _props.TryGetValue("_MainTex", out v) ? (Texture)v : null; }
            set { SetTexture("_MainTex", value); }
        }
        public Vector2 mainTextureScale
        {
            get { object v; return _props.TryGetValue("_MainTex_ST", out v) ? (Vector2)v : Vector2.one; }
            set { _props["_MainTex_ST"] = value; }
        }

        public void SetColor(string name, Color value) { _props[name] = value; }
        public Color GetColor(string name) { object v; return _props.TryGetValue(name, out v) ? (Color)v : Color.white; }
        public void SetFloat(string name, float value) { _props[name] = value; }
        public void SetVector(string name, Vector4 value) { _props[name] = value; }
        public void SetTexture(string name, Texture value) { _props[name] = value; }
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> _props = new Dictionary<string, object>();

        public void SetFloat(string name, float value) { _props[name] = value; }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            _props.Clear();
            foreach (KeyValuePair<string, object> kv in other._props) _props[kv.Key] = kv.Value;
        }
    }

    public class Shader : Object { }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors) { _pixels = (Color[])colors.Clone(); }
        /// <summary>
        /// Apply does nothing in this stub; in Unity it uploads the pixels set so far to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored in this stub, while Unity uses it as the bit depth of the
        /// depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public bool packed;
        // Pixels per world unit, as Unity's default import.
        public float pixelsPerUnit = 100f;
        public Vector2 pivot;

        // The sprite's extent in its local space: rect size over pixelsPerUnit, offset by the pivot (in pixels).
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                Vector3 center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
