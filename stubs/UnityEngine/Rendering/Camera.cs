// Stand-in for Unity's Camera (and CameraClearFlags, Light): a perspective camera at its transform whose
// point conversions compute for real from fieldOfView, the screen size and the transform; nothing renders.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                    if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // The camera rendering right now; nothing renders here, so there is none.
        public static Camera current { get { return null; } }

        internal static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled) list.Add(c);
                return list.ToArray();
            }
        }

        int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        float aspect { get { return (float)pixelWidth / pixelHeight; } }

        // Half the view height at distance 1 along the view direction.
        float HalfHeightPerUnit { get { return Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f); } }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float halfH = v.z * HalfHeightPerUnit;
            float halfW = halfH * aspect;
            Vector3 local = new Vector3((v.x - 0.5f) * 2f * halfW, (v.y - 0.5f) * 2f * halfH, v.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Quaternion r = transform.rotation;
            Quaternion inv = new Quaternion(-r.x, -r.y, -r.z, r.w);
            Vector3 local = inv * (p - transform.position);
            float halfH = local.z * HalfHeightPerUnit;
            float halfW = halfH * aspect;
            return new Vector3(local.x / (2f * halfW) + 0.5f, local.y / (2f * halfH) + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
    }
}
