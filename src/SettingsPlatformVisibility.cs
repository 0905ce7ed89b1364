/// <summary>
/// The platforms on which a settings button is shown.
/// </summary>
public enum SettingsPlatformVisibility
{
    Any,
    ConsoleOnly,
    NonConsoleOnly
}
