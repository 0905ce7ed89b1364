// Stand-in for Steamworks.NET's value types (AppId_t, CSteamID, EResult, EOverlayToStoreFlag) and the callback structs the game listens to.
namespace Steamworks {
    public struct AppId_t {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public override string ToString() { return m_AppId.ToString(); }
    }

    public struct CSteamID {
        public ulong m_SteamID;
        public CSteamID(ulong value) { m_SteamID = value; }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    /// <summary>
    /// Only OK and Fail are defined here, while Steamworks.NET's EResult has many more result
    /// codes.
    /// </summary>
    public enum EResult {
        k_EResultOK = 1,
        k_EResultFail = 2,
    }

    public enum EOverlayToStoreFlag {
        k_EOverlayToStoreFlag_None = 0,
    }

    public struct UserStatsReceived_t {
        public EResult m_eResult;
    }

    public struct UserStatsStored_t {
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t {
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct DlcInstalled_t {
        public AppId_t m_nAppID;
    }
}
