// Stand-in for Unity's UnityEngine.AssetBundleManifest: the list of bundle names a manifest bundle holds (none is ever loaded here).
namespace UnityEngine {
    public class AssetBundleManifest : Object {
        string[] _bundles = new string[0];

        public string[] GetAllAssetBundles() { return (string[])_bundles.Clone(); }
    }
}
