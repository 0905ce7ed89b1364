/*
 * Tracks which DLC packs in dlcInfos can be used, loads their assets and applies item-skin prefab
 * overrides. Start runs Initialize except in backer builds. Initialize waits for player data and,
 * in the editor, loads the asset bundle manifest. It then builds the list of available pack
 * indices and applies item skins for every pack that is both enabled and available. Assets come
 * either from offline references or through the platform from asset bundles, and are cached in
 * DLCAssetInfo.asset. Each applied skin is recorded by asset so that ResetItemSkin can undo it.
 */
using AssetBundles;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DLCManager : Singleton<DLCManager>
{
    public const string AssetBundlesOutputPath = "/AssetBundles/";
    
    public enum DLCType
    {
        BartSkin,
        CluSkin,
        KoboSkin,
        ItemSkin
    }

    [Serializable]
    public class DLCAssetInfo
    {
        public string assetName;
        public DLCType dlcType;
        public UnityEngine.Object offlineAsset;
        /// <summary>
        /// Runtime cache filled by GetDLCAsset or LoadAssetsFromBundle. GetDLCAsset treats a
        /// non-null first entry as meaning the whole pack is loaded.
        /// </summary>
        [NonSerialized] public UnityEngine.Object asset;
    }
    
    [Serializable]
    public class DLCInfo
    {
        public string assetBundleName;
        public bool isAvailableOffline;
        public List<DLCAssetInfo> assetInfos;

        [LocalizedTextID]
        public string nameTextID;

        [LocalizedTextID]
        public string descriptionTextID;

        public Sprite icon;

        public uint steamAppId;
        
        public string ps4ContentLabel;
        
        public int aocIndex;

        public GameDataFlag unlockFlag;
    }
    
    public List<DLCInfo> dlcInfos;

    /// <summary>
    /// Holds indices into dlcInfos. It stays null until Initialize creates it, which is what IsInit
    /// reports.
    /// </summary>
    private List<int> _availableDLCs;
    
    private Dictionary<UnityEngine.Object, PlaceItemSkill> _dlcItemOverrides;

    public List<int> availableDLCs { get { return _availableDLCs; } }
    public bool IsInit { get { return _availableDLCs != null; } }

    #region Init & Loading
    
    void Start()
    {
        // In backer builds Initialize never runs, so _availableDLCs stays null and IsInit stays
        // false.
        if (GameManager.S.isBackerBuild)
        {
            return;
        }
        
        StartCoroutine(Initialize());
    }
    
    public void GetDLCAsset(DLCInfo dlcInfo, Action<DLCInfo> dlcLoadedCallback)
    {
        // Checks only the first asset, so assetInfos must not be empty. When the asset is cached,
        // the callback runs synchronously before this method returns.
        if (dlcInfo.assetInfos[0].asset != null)
        {
            dlcLoadedCallback(dlcInfo);
        }
        else if (dlcInfo.isAvailableOffline)
        {
            int count = dlcInfo.assetInfos.Count;
            for (int i = 0; i < count; i++)
            {
                // Offline packs just copy their serialized references, so the callback also runs
                // synchronously.
                dlcInfo.assetInfos[i].asset = dlcInfo.assetInfos[i].offlineAsset;
            }

            dlcLoadedCallback(dlcInfo);
        }
        else
        {
            // Any other pack loads over several frames, and the callback runs when loading has
            // finished.
            StartCoroutine(LoadDLCAssetAsync(dlcInfo, dlcLoadedCallback));
        }
    }

    public void UnloadDLCAsset(DLCInfo dlcInfo)
    {
        // Leaves every DLCAssetInfo.asset as it was, and GetDLCAsset's cache check looks only at
        // those fields.
        AssetBundleManager.UnloadAssetBundle(dlcInfo.assetBundleName);
    }

    protected IEnumerator Initialize()
    {
        DontDestroyOnLoad(gameObject);

        // wait until we load up the data
        while (DataManager.Instance.playerData == null)
        {
            yield return null;
        }

        if (Application.isEditor)
        {
            // In the editor, bundles are read through a file URL from the AssetBundles/<platform>/
            // folder beside the project's Assets folder.
            AssetBundleManager.BaseDownloadingURL = "file://" + Application.dataPath + "/../AssetBundles/" + Utility.GetPlatformName() + "/";

            AssetBundleLoadManifestOperation request = AssetBundleManager.Initialize();
            if (request != null)
            {
                // The editor branch of RefreshAvailableDLCs reads AssetBundleManifestObject, so
                // the manifest has to finish loading first.
                yield return StartCoroutine(request);
            }
        }
        
        _availableDLCs = new List<int>();
        
        // Order matters here: the list must exist before RefreshAvailableDLCs clears it, and
        // InitializeItemSkins filters enabled packs against the refreshed list.
        RefreshAvailableDLCs();
        
        InitializeItemSkins();
    }
    
    public void RefreshAvailableDLCs()
    {
        // Throws if called before Initialize has created the list, for example in a backer build.
        _availableDLCs.Clear();
        int count = dlcInfos.Count;

        System.Text.StringBuilder sb = GUIDebugMenuManager.GetStringBuilder();
        sb.Append("RefreshAvailableDLCs:");

        var platform = Singleton<PlatformManager>.Instance.platform;

        if (!Application.isEditor)
        {
            // Outside the editor the platform refreshes its ownership data, and then each entry is
            // checked. Offline packs count as available without asking the platform.
            platform.RefreshAvailableDLCs();

            for (int i = 0; i < count; i++)
            {
                var dlcInfo = dlcInfos[i];
                bool isAvailable = dlcInfo.isAvailableOffline || platform.IsAvailableDLC(dlcInfo);
                if (isAvailable)
                {
                    _availableDLCs.Add(i);
                    sb.AppendFormat("\n{0}", "<color=green>" + dlcInfo.assetBundleName + " is owned and downloaded</color>");
                }
                else
                {
                    sb.AppendFormat("\n{0}", "<color=yellow>" + dlcInfo.assetBundleName + " is not available</color>");
                }
            }

            Debug.Log(sb.ToString());
        }
        else
        {
            // Without a manifest the method returns with the list left empty, so no pack that
            // needs a bundle, and no offline pack either, is listed in the editor.
            AssetBundleManifest manifest = AssetBundleManager.AssetBundleManifestObject;
            if (manifest == null)
            {
                Debug.LogWarning("AssetBundleManifest was not loaded; DLC is unavailable");
                return;
            }

            string[] bundles = manifest.GetAllAssetBundles();
            for (int i = 0; i < count; i++)
            {
                var dlcInfo = dlcInfos[i];
                
                // A pack counts as available when its assetBundleName exactly matches one of the
                // bundle names in the manifest.
                bool isAvailable = dlcInfo.isAvailableOffline || Array.FindIndex(bundles, (string bundle) => {
                    return bundle == dlcInfo.assetBundleName;
                }) > -1;

                if (isAvailable)
                {
                    _availableDLCs.Add(i);
                    sb.AppendFormat("\n{0}", "<color=green>" + dlcInfo.assetBundleName + " is owned and downloaded</color>");
                }
                else
                {
                    sb.AppendFormat("\n{0}", "<color=yellow>" + dlcInfo.assetBundleName + " is not available</color>");
                }
            }

            Debug.Log(sb.ToString());
        }
    }

    /// <summary>
    /// The three character-skin types load as AnimatorOverrideController, and everything else, such
    /// as ItemSkin, loads as a GameObject. This must stay in step with GetAsset.
    /// </summary>
    private Type GetAssetType(DLCType dlcType)
    {
        switch (dlcType)
        {
            case DLCType.BartSkin:
            case DLCType.CluSkin:
            case DLCType.KoboSkin:
                return typeof(AnimatorOverrideController);
            default:
                return typeof(GameObject);
        }
    }

    private UnityEngine.Object GetAsset(DLCType dlcType, AssetBundleLoadAssetOperation request)
    {
        switch (dlcType)
        {
            case DLCType.BartSkin:
            case DLCType.CluSkin:
            case DLCType.KoboSkin:
                return request.GetAsset<AnimatorOverrideController>();
            default:
                return request.GetAsset<GameObject>();
        }
    }

    /// <summary>
    /// Loads each of the entry's assets from its asset bundle; an asset not found stays null.
    /// </summary>
    public IEnumerator LoadAssetsFromBundle(DLCInfo dlcInfo)
    {
        int count = dlcInfo.assetInfos.Count;
        for (int i = 0; i < count; i++)
        {
            DLCAssetInfo assetInfo = dlcInfo.assetInfos[i];
            // Assets load one after another, one request each, with the requested type taken from
            // the entry's DLCType.
            AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(dlcInfo.assetBundleName, assetInfo.assetName, GetAssetType(assetInfo.dlcType));
            yield return request;
            assetInfo.asset = GetAsset(assetInfo.dlcType, request);
        }
    }

    // Load a DLC Asset from disk and load its assets
    protected IEnumerator LoadDLCAssetAsync(DLCInfo dlcInfo, Action<DLCInfo> dlcLoadedCallback)
    {
        // measure loading time
        float startTime = Time.realtimeSinceStartup;

        var platform = Singleton<PlatformManager>.Instance.platform;
        // How the pack is loaded is left to the current platform. The callback below runs once
        // that enumerator finishes, whatever it produced.
        yield return platform.LoadDLCInfoAssets(dlcInfo);

        // Uses real time, so the measured duration ignores Time.timeScale.
        float elapsedTime = Time.realtimeSinceStartup - startTime;
        Debug.Log(dlcInfo.assetBundleName + ": Loaded in " + elapsedTime + " seconds");

        if (dlcLoadedCallback != null)
        {
            dlcLoadedCallback(dlcInfo);
        }
    }

    #endregion

    #region Enabler
    
    /// <summary>
    /// Reads only the saved enabled list, so a pack can be enabled without currently being
    /// available.
    /// </summary>
    public bool IsDLCEnabled(int dlcIndex)
    {
        var dm = DataManager.Instance;
        return dm.playerData.enabledDLCs.Contains(dlcIndex);
    }

    public bool IsDLCLocked(DLCInfo dlcInfo)
    {
        // A pack with no unlock flag is never locked. When there is no current game data, a pack
        // that has a flag counts as locked.
        if (dlcInfo.unlockFlag == GameDataFlag.None)
        {
            return false;
        }
        
        var gd = DataManager.Instance.currentGameData;
        if (gd == null)
        {
            return true;
        }

        return !gd.GetGameDataFlag(dlcInfo.unlockFlag);
    }
    #endregion

    #region ItemSkins

    private void InitializeItemSkins()
    {
        var enabledDLCs = DataManager.Instance.playerData.enabledDLCs;
        if (enabledDLCs.Count == 0)
        {
            return;
        }

        foreach(int dlcID in enabledDLCs)
        {
            // Enabled packs that are not available are skipped. The stored ID is used directly as
            // an index into dlcInfos.
            if (!_availableDLCs.Contains(dlcID))
            {
                continue;
            }
            
            var dlcInfo = dlcInfos[dlcID];
            // For a pack that is cached or offline, the skin is applied immediately; for others it
            // is applied when loading finishes.
            GetDLCAsset(dlcInfo, OnItemSkinDLCLoaded);
        }
    }

    /// <summary>
    /// Passes every asset of the pack to SetItemSkin, which turns away anything that is not a
    /// prefab with a Buildable, logging a warning.
    /// </summary>
    private void OnItemSkinDLCLoaded(DLCInfo dlcInfo)
    {
        int assetCount = dlcInfo.assetInfos.Count;
        for (int i = 0; i < assetCount; i++)
        {
            UnityEngine.Object asset = dlcInfo.assetInfos[i].asset;
            SetItemSkin(asset);
        }
    }

    public void SetItemSkin(UnityEngine.Object asset)
    {
        var go = asset as GameObject;
        if (go == null)
        {
            Debug.LogWarning("SetItemSkin: asset '" + asset + "' is null or not a prefab");
            return;
        }

        var buildable = go.GetComponent<Buildable>();
        if (buildable == null)
        {
            Debug.LogWarning("SetItemSkin: asset " + asset + " does not have a Buildable component");
            return;
        }

        // The Buildable's skillID selects which placeable item's prefab this skin replaces.
        short skillID = buildable.skillID;
        var dict = InventoryManager.GetSkillIDToDataMap();
        if (!dict.ContainsKey(skillID))
        {
            Debug.LogWarning("SetItemSkin: asset " + asset + ", skill data not found for id " + skillID );
            return;
        }
        
        var skill = dict[skillID] as PlaceItemSkill;
        skill.SetPrefabOverride(go);

        GUIDebugMenuManager.LogColor("green", "SetItemSkin " + skill.itemPrefab.name + ", skin " + go.name);
        
        if (_dlcItemOverrides == null)
        {
            _dlcItemOverrides = new Dictionary<UnityEngine.Object, PlaceItemSkill>();
        }

        // Records which skill each skin asset changed. Calling this twice for the same asset
        // without ResetItemSkin in between makes Add throw.
        _dlcItemOverrides.Add(asset, skill);
    }

    public void ResetItemSkin(UnityEngine.Object asset)
    {
        // Assets that were never applied are ignored.
        if (_dlcItemOverrides != null && _dlcItemOverrides.ContainsKey(asset))
        {
            PlaceItemSkill skill = _dlcItemOverrides[asset];
            if (skill != null)
            {
                // Passing null clears the prefab override on the skill this asset changed.
                skill.SetPrefabOverride(null);
            }

            _dlcItemOverrides.Remove(asset);
        }
    }
    
    #endregion
}
