/*
 * Connects the game's platform layer to Steam. It registers callbacks for stats, achievements and
 * DLC installs, pushes stats, checks DLC installs and opens overlays. It sends save files to Steam
 * Cloud and falls back to the base class's local storage when the cloud is off or a cloud call
 * fails. Initialize must run first: it creates the callbacks and sets _cloudSavesEnabled and
 * _cloudBytesTotal, which the save, load and delete overrides read. Stats are requested only when
 * GetPlayerID first fills _playerID, and the reply arrives later in OnUserStatsReceived. The file
 * "inputPrefs.data" never goes through the cloud.
 */
using UnityEngine;
using Steamworks;

public class PlatformSteam : PlatformBase {

    /// <summary>
    /// App ID passed to the store overlay in OpenStore.
    /// </summary>
    public static AppId_t kAppID = new AppId_t(371140);

    /// <summary>
    /// Kept in fields so the Callback objects stay referenced for the life of this object;
    /// Steamworks.NET stops dispatching to a callback once it is collected.
    /// </summary>
    protected Callback<UserStatsReceived_t> _userStatsReceivedCallback;
    protected Callback<UserStatsStored_t> _userStatsStoredCallback;
    protected Callback<UserAchievementStored_t> _userAchievementStoredCallback;
    protected Callback<DlcInstalled_t> _dlcInstalledCallback;

    protected bool _cloudSavesEnabled;
    /// <summary>
    /// -1 until Initialize reads the quota; while cloud saves are off this value is never
    /// consulted.
    /// </summary>
    protected int _cloudBytesTotal = -1;
    
    public override void Initialize() {
        // When Steam is not initialized, no callbacks are registered and _cloudSavesEnabled stays
        // false, so every save, load and delete uses the base class.
        if (SteamManager.Initialized) {
            _userStatsReceivedCallback = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            _userStatsStoredCallback = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
            _userAchievementStoredCallback = Callback<UserAchievementStored_t>.Create(OnUserAchievementStored);
            _dlcInstalledCallback = Callback<DlcInstalled_t>.Create(OnDLCInstalled);

            _cloudSavesEnabled = SteamRemoteStorage.IsCloudEnabledForAccount();
            if (_cloudSavesEnabled) {
                int availableBytes;
                bool result = SteamRemoteStorage.GetQuota(out _cloudBytesTotal, out availableBytes);
                // The cloud counts as usable only with a positive total quota; GetQuota's bool
                // result is only logged. A reported total of 0 bytes turns cloud saves off.
                _cloudSavesEnabled = _cloudBytesTotal > 0;
                Debug.Log("SteamRemoteStorage.GetQuota: " + _cloudBytesTotal + " total bytes, " + availableBytes + " available bytes, result " + result);
            } else {
                Debug.Log("Steam cloud saves not enabled for this account");
            }

            // Region setup runs one frame later through GameManager rather than inside Initialize.
            GameManager.S.DelayOneFrame(InitRegion);
        } else {
            Debug.LogError("SteamManager failed to initialize");
        }
    }

    private void InitRegion() {
        // SteamApps.GetCurrentGameLanguage reports what language the user has chosen for target app
        bool isFirstRun = InputManager.S.IsFirstRun();
        string steamLanguage = SteamApps.GetCurrentGameLanguage();
        Debug.Log("Steam InitRegion: isFirstRun " + isFirstRun + ", systemLanguage " + Application.systemLanguage + ", Steam language " + steamLanguage);
        // The decision uses only the first-run flag and the OS language; the Steam language is
        // logged but not used.
        if (isFirstRun && Application.systemLanguage == SystemLanguage.Japanese) {
            DialogController.S.TrySetLanguageForRegion("jp");
        }
    }

    public override string GetPlayerID() {
        // Lazy: the first call with an empty _playerID fetches the Steam ID and requests stats,
        // and later calls return the cached string. Without Steam it returns whatever _playerID
        // already holds.
        if (SteamManager.Initialized && string.IsNullOrEmpty(_playerID)) {
            string name = SteamFriends.GetPersonaName();
            CSteamID id = SteamUser.GetSteamID();
            _playerID = id.ToString();

            Debug.Log("Steam Persona Name: " + name + ", steamID " + id);
            // Asynchronous; the result is delivered to OnUserStatsReceived.
            SteamUserStats.RequestCurrentStats();
        }
        return _playerID;
    }

    public override void UpdateStat(StatName statName, int newValue) {
        if (SteamManager.Initialized) {
            // SetStat changes only the local stats cache; UploadUserStats must be called to send
            // it to the server.
            SteamUserStats.SetStat(statName.ToString(), newValue);
        }
    }

    public override void UploadUserStats() {
        if (SteamManager.Initialized) {
            // Completion is reported asynchronously to OnUserStatsStored.
            SteamUserStats.StoreStats();
        }
    }

    void OnUserStatsReceived(UserStatsReceived_t pCallback) {
        if ((EResult)pCallback.m_eResult == EResult.k_EResultOK) {
            GUIDebugMenuManager.LogColor("green", "Steam UserStats received");
            int killCount = -1;
            // The kill count is read only to log it as a check that stats arrived.
            SteamUserStats.GetStat(StatName.stat_kill_count.ToString(), out killCount);
            Debug.Log("Steam UserStat: " + StatName.stat_kill_count + ": " + killCount);
        } else {
            GUIDebugMenuManager.LogColor("red", "Failed to receive Steam UserStats, result: " + pCallback.m_eResult);
        }
    }

    void OnUserStatsStored(UserStatsStored_t pCallback) {
        if ((EResult)pCallback.m_eResult == EResult.k_EResultOK) {
            GUIDebugMenuManager.LogColor("green", "Steam UserStats stored");
        } else {
            GUIDebugMenuManager.LogColor("red", "Failed to store Steam UserStats, result: " + pCallback.m_eResult);
        }
    }

    void OnUserAchievementStored(UserAchievementStored_t pCallback) {
        GUIDebugMenuManager.LogColor(
            "green", "Steam achievement stored: " + pCallback.m_rgchAchievementName + ", progress "
            + pCallback.m_nCurProgress + ", max " + pCallback.m_nMaxProgress);
    }

    void OnDLCInstalled(DlcInstalled_t pCallback) {
        GUIDebugMenuManager.LogColor("green", "Steam DLC installed " + pCallback.m_nAppID);
        DLCManager dlcManager = DLCManager.Instance;
        // Refreshes only after DLCManager has initialized.
        if (dlcManager.IsInit) {
            // refresh available DLCs, in case a DLC was just installed
            dlcManager.RefreshAvailableDLCs();
        }
    }

    public override bool IsAvailableDLC(DLCManager.DLCInfo dlcInfo) {
        if (SteamManager.Initialized) {
            AppId_t appId = new AppId_t(dlcInfo.steamAppId);
            // Available means installed according to Steam; without Steam every DLC reports
            // unavailable.
            return SteamApps.BIsDlcInstalled(appId);
        }
        return false;
    }

    public override void DebugResetStatsAndAchievements() {
        base.DebugResetStatsAndAchievements();
        if (SteamManager.Initialized) {
            // Local stats are reset first by the base class; passing true also resets achievements
            // on Steam.
            SteamUserStats.ResetAllStats(true);
            Debug.Log("Reset Steam stats and achievements for " + _playerID);
        } else {
            Debug.Log("Can't reset remote stats and achievements for " + _playerID + ": not connected to Steam");
        }
    }

    public override void ViewTrophies() {
        SteamFriends.ActivateGameOverlay("Achievements");
    }

    public override bool IsStoreAvailable() {
        // OpenStore and ViewTrophies go through the overlay, so the store counts as available only
        // when the overlay is enabled.
        return SteamUtils.IsOverlayEnabled();
    }

    public override void OpenStore() {
        SteamFriends.ActivateGameOverlayToStore(kAppID, EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
    }

    public override void SaveObjectToFile(string fileName, object data) {
        if (_cloudSavesEnabled && fileName != "inputPrefs.data") {
            byte[] bytes = ObjectToByteArray(data);
            int byteCount = bytes.Length;
            // The limit is the total quota, not the available bytes. Example: with a
            // 1,000,000-byte quota, a 1,200,000-byte save fails this check.
            if (byteCount <= _cloudBytesTotal) {
                bool result = SteamRemoteStorage.FileWrite(fileName, bytes, byteCount);
                Debug.Log("SaveObjectToFile: result " + result + ", " + fileName + ", " + byteCount + " bytes");
                // Only a successful cloud write skips the local save; a failed FileWrite falls
                // through to base.SaveObjectToFile.
                if (result) {
                    return;
                }
            } else {
                Debug.LogWarning("SaveObjectToFile: exceeded byte limit for Steam cloud write: " + _cloudBytesTotal + " total bytes, atempted " + byteCount + " bytes\n" + fileName);
                // Deleting the old cloud copy keeps LoadFileToObject, which reads the cloud first,
                // from returning stale data in place of the local save written below.
                SteamRemoteStorage.FileDelete(fileName);
            }
            Debug.LogWarning("SaveObjectToFile: SteamRemoteStorage failed, falling back to local file");
        }
        base.SaveObjectToFile(fileName, data);
    }

    public override object LoadFileToObject(string fileName) {
        if (_cloudSavesEnabled && fileName != "inputPrefs.data") {
            // GetFileSize no longer seems to return cloud file size, so retrieving it this way instead:
            int fileCount = SteamRemoteStorage.GetFileCount();
            // Stays -1 if the scan finds no cloud file with this exact name.
            int fileSize = -1;
            for (int i = 0; i < fileCount; ++i) {
                int size;
                string name = SteamRemoteStorage.GetFileNameAndSize(i, out size);
                Debug.Log("GetFileNameAndSize(i, out FileSize) : " + i + " " + name + " -- " + size);
                if (name == fileName) {
                    fileSize = size;
                    break;
                }
            }

            // A missing file (-1) and an empty cloud file (0) both fall back to the local copy.
            if (fileSize > 0) {
                byte[] data = new byte[fileSize];
                int readCount = SteamRemoteStorage.FileRead(fileName, data, fileSize);
                Debug.Log("LoadFileToObject: SteamRemoteStorage.FileRead: " + fileName + ", fileSize " + fileSize + ", " + readCount + " bytes read");
                // A zero-byte read falls back to the local file instead of deserializing an empty
                // buffer.
                if (readCount > 0) {
                    return ByteArrayToObject(data);
                }
            } else {
                Debug.LogWarning("LoadFileToObject: Steam cloud file not found " + fileName);
            }
            Debug.LogWarning("LoadFileToObject: SteamRemoteStorage failed, falling back to local file");
        }
        return base.LoadFileToObject(fileName);
    }

    public override void DeleteFile(string fileName) {
        // With cloud saves on, the cloud copy is deleted along with any local file written by an
        // earlier fallback.
        if (_cloudSavesEnabled && fileName != "inputPrefs.data") {
            bool result = SteamRemoteStorage.FileDelete(fileName);
            Debug.Log("SteamRemoteStorage.FileDelete(" + fileName + ") result: " + result);
            base.DeleteFile(fileName);
        } else {
            base.DeleteFile(fileName);
        }
    }
}
