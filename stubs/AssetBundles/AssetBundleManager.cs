// Stand-in for Unity's AssetBundleManager sample (namespace AssetBundles): no bundle is found, except one that a test's own call installs with its assets; loads finish at once, with the asset or with no asset and an error.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles {
    public class AssetBundleManager {
        public static string BaseDownloadingURL = "";

        static readonly Dictionary<string, Object[]> s_installed = new Dictionary<string, Object[]>();

        /// <summary>Stays null: the manifest bundle is never found.</summary>
        public static AssetBundleManifest AssetBundleManifestObject { get { return null; } }

        /// <summary>Starts loading the manifest bundle named after the platform from BaseDownloadingURL; it is not found.</summary>
        public static AssetBundleLoadManifestOperation Initialize() {
            return new AssetBundleLoadManifestOperation(Utility.GetPlatformName(), "AssetBundleManifest");
        }

        /// <summary>Loads the named asset of the type from the bundle: done at once.</summary>
        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, System.Type type) {
            return new AssetBundleLoadAssetOperation(assetBundleName, assetName, type);
        }

        /// <summary>Installed bundles stay on disk, so there is nothing to unload.</summary>
        public static void UnloadAssetBundle(string assetBundleName) { }

        /// <summary>Stand-in only, for tests: puts a bundle with these assets (found by their names) where the game looks, for the rest of the process.</summary>
        public static void StandInInstallBundle(string assetBundleName, params Object[] assets) {
            s_installed[assetBundleName] = assets;
        }

        internal static Object FindAsset(string assetBundleName, string assetName, System.Type type) {
            Object[] assets;
            if (assetBundleName == null || !s_installed.TryGetValue(assetBundleName, out assets)) return null;
            return System.Array.Find(assets, a => a.name == assetName && type.IsInstanceOfType(a));
        }
    }

    public abstract class AssetBundleLoadOperation : IEnumerator {
        public object Current { get { return null; } }
        public bool MoveNext() { return !IsDone(); }
        public void Reset() { }
        public abstract bool IsDone();
    }

    /// <summary>Loading an asset from a bundle: done at once; the asset is null when the bundle or the asset is not found.</summary>
    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation {
        protected string m_DownloadingError;
        Object m_Asset;

        public AssetBundleLoadAssetOperation(string bundleName, string assetName, System.Type type) {
            m_Asset = AssetBundleManager.FindAsset(bundleName, assetName, type);
            if (m_Asset == null) {
                m_DownloadingError = "AssetBundle " + bundleName + " not found at " + AssetBundleManager.BaseDownloadingURL + bundleName + ", cannot load " + assetName;
                Debug.LogWarning(m_DownloadingError);
            }
        }

        public override bool IsDone() { return true; }

        public T GetAsset<T>() where T : Object { return m_Asset as T; }
    }

    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperation {
        public AssetBundleLoadManifestOperation(string bundleName, string assetName) : base(bundleName, assetName, typeof(AssetBundleManifest)) { }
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
