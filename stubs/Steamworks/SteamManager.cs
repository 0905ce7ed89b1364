// Stand-in for the Steamworks.NET sample's SteamManager: created on first use, starts the Steam API and runs its callbacks each frame.
using UnityEngine;
using Steamworks;

public class SteamManager : MonoBehaviour {
    static SteamManager s_instance;
    bool m_bInitialized;

    static SteamManager Instance {
        get {
            if (s_instance == null) {
                new GameObject("SteamManager").AddComponent<SteamManager>();
            }
            return s_instance;
        }
    }

    public static bool Initialized { get { return Instance.m_bInitialized; } }

    void Awake() {
        if (s_instance != null) {
            Destroy(gameObject);
            return;
        }
        s_instance = this;
        DontDestroyOnLoad(gameObject);
        m_bInitialized = SteamAPI.Init();
    }

    void OnDestroy() {
        if (s_instance != this) return;
        s_instance = null;
        if (m_bInitialized) SteamAPI.Shutdown();
    }

    void Update() {
        if (m_bInitialized) SteamAPI.RunCallbacks();
    }
}
