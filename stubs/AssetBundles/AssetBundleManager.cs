// Stand-in for Unity's AssetBundleManager sample (namespace AssetBundles): no bundle is ever found, so loads finish at once with no asset and an error.
using System.Collections;
using UnityEngine;

namespace AssetBundles {
    public class AssetBundleManager {
        public static string BaseDownloadingURL = "";

        /// <summary>Stays null: the manifest bundle is never found.</summary>
        public static AssetBundleManifest AssetBundleManifestObject { get { return null; } }

        /// <summary>Starts loading the manifest bundle named after the platform from BaseDownloadingURL; it is not found.</summary>
        public static AssetBundleLoadManifestOperation Initialize() {
            return new AssetBundleLoadManifestOperation(Utility.GetPlatformName(), "AssetBundleManifest");
        }

        /// <summary>No bundle is ever loaded, so there is nothing to unload.</summary>
        public static void UnloadAssetBundle(string assetBundleName) { }
    }

    public abstract class AssetBundleLoadOperation : IEnumerator {
        public object Current { get { return null; } }
        public bool MoveNext() { return !IsDone(); }
        public void Reset() { }
        public abstract bool IsDone();
    }

    /// <summary>Loading an asset from a bundle that is not found: done at once, the asset is null.</summary>
    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation {
        protected string m_DownloadingError;

        public AssetBundleLoadAssetOperation(string bundleName, string assetName) {
            m_DownloadingError = "AssetBundle " + bundleName + " not found at " + AssetBundleManager.BaseDownloadingURL + bundleName + ", cannot load " + assetName;
            Debug.LogWarning(m_DownloadingError);
        }

        public override bool IsDone() { return true; }

        public T GetAsset<T>() where T : Object { return null; }
    }

    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperation {
        public AssetBundleLoadManifestOperation(string bundleName, string assetName) : base(bundleName, assetName) { }
    }

    public class Utility {
        /// <summary>The folder name bundles are built into for the running platform.</summary>
        public static string GetPlatformName() {
            switch (Application.platform) {
                case RuntimePlatform.Android: return "Android";
                case RuntimePlatform.IPhonePlayer: return "iOS";
                case RuntimePlatform.WindowsPlayer: return "Windows";
                case RuntimePlatform.OSXPlayer: return "OSX";
                case RuntimePlatform.LinuxPlayer: return "Linux";
                default: return null;
            }
        }
    }
}
