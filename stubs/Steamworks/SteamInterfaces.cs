// Stand-in for Steamworks.NET's SteamApps, SteamUserStats, SteamFriends, SteamUser, SteamUtils and SteamRemoteStorage: one offline user, stats in memory, no DLC, no overlay, cloud off.
using System;
using System.Collections.Generic;

namespace Steamworks {
    public static class SteamApps {
        static readonly HashSet<uint> s_installedDlc = new HashSet<uint>();

        /// <summary>No DLC is installed unless a test installs one with StandInInstallDlc.</summary>
        public static bool BIsDlcInstalled(AppId_t appID) { return s_installedDlc.Contains(appID.m_AppId); }

        /// <summary>The language set in the Steam client; the offline client keeps its default.</summary>
        public static string GetCurrentGameLanguage() { return "english"; }

        /// <summary>Stand-in only, for tests: installs a DLC for the rest of the Steam session (until SteamAPI.Shutdown, the end of the run) and queues DlcInstalled_t.</summary>
        public static void StandInInstallDlc(AppId_t appID) {
            if (s_installedDlc.Add(appID.m_AppId)) {
                DlcInstalled_t result = new DlcInstalled_t();
                result.m_nAppID = appID;
                SteamAPI.Queue(result);
            }
        }

        internal static void UninstallAll() { s_installedDlc.Clear(); }
    }

    public static class SteamUserStats {
        static readonly Dictionary<string, int> s_intStats = new Dictionary<string, int>();
        /// <summary>True once a UserStatsReceived_t has been delivered this session; Steam refuses stat calls before that.</summary>
        internal static bool s_received;

        public static bool RequestCurrentStats() {
            UserStatsReceived_t result = new UserStatsReceived_t();
            result.m_eResult = EResult.k_EResultOK;
            SteamAPI.Queue(result);
            return true;
        }

        public static bool SetStat(string pchName, int nData) {
            if (!s_received) return false;
            s_intStats[pchName] = nData;
            return true;
        }

        /// <summary>A stat never set reads as 0 once stats are received.</summary>
        public static bool GetStat(string pchName, out int pData) {
            pData = 0;
            if (!s_received) return false;
            s_intStats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool StoreStats() {
            if (!s_received) return false;
            UserStatsStored_t result = new UserStatsStored_t();
            result.m_eResult = EResult.k_EResultOK;
            SteamAPI.Queue(result);
            return true;
        }

        /// <summary>The user has no achievements here, so bAchievementsToo only matters for what it would also clear.</summary>
        public static bool ResetAllStats(bool bAchievementsToo) {
            if (!s_received) return false;
            s_intStats.Clear();
            return true;
        }
    }

    public static class SteamFriends {
        /// <summary>The offline user's name is the name of the account running the game.</summary>
        public static string GetPersonaName() { return Environment.UserName; }

        /// <summary>The overlay is unavailable: does nothing.</summary>
        public static void ActivateGameOverlay(string pchDialog) { }

        /// <summary>The overlay is unavailable: does nothing.</summary>
        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag) { }
    }

    public static class SteamUser {
        /// <summary>An individual account in the public universe with account number 1: the one offline user.</summary>
        public static CSteamID GetSteamID() { return new CSteamID((1UL << 56) | (1UL << 52) | (1UL << 32) | 1UL); }
    }

    public static class SteamUtils {
        public static bool IsOverlayEnabled() { return false; }
    }

    /// <summary>Cloud storage is off for the account: no quota, no files, every file call fails.</summary>
    public static class SteamRemoteStorage {
        public static bool IsCloudEnabledForAccount() { return false; }

        public static bool GetQuota(out int pnTotalBytes, out int puAvailableBytes) {
            pnTotalBytes = 0;
            puAvailableBytes = 0;
            return false;
        }

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData) { return false; }
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead) { return 0; }
        public static bool FileDelete(string pchFile) { return false; }
        public static int GetFileCount() { return 0; }

        public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes) {
            pnFileSizeInBytes = 0;
            return "";
        }
    }
}
