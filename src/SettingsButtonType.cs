/// <summary>
/// The setting a settings button changes when it is confirmed.
/// </summary>
public enum SettingsButtonType
{
    None,
    BGMVolumeDown,
    BGMVolumeUp,
    SFXVolumeDown,
    SFXVolumeUp,
    SplitCamModeAlwaysOn,
    SplitCamModeMultiplayer,
    VibrateOn,
    VibrateOff,
    AutoSaveOn,
    AutoSaveOff,
    ViewTrophies,
    OpenStore,
    FullscreenMode,
    WindowedMode,
    Player1Gamepad,
    Player1Keyboard,
    Player2Gamepad,
    Player2OFF
}
