// Stand-in for Unity's UnityEngine.Gizmos: editor drawing; the calls do nothing.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }
}
