/// <summary>
/// The menus MenuManager opens by type; each has one MenuInfo entry.
/// </summary>
public enum MenuType
{
    NotInitialized,
    Settings,
    SaveLoadMenu,
    DifficultyPopup,
    CoOpPopup,
    Shop,
    RelicViewer,
    Leaderboard,
    WinScreen,
    DemoWinScreen,
    LossScreen,
    SkipCaravanPopup,
    PauseCutscene,
    ControllerDisconnected,
    WorldMap,
    Equipment
}
