/// <summary>
/// What confirming a settings button does. None runs the button's sub-action.
/// </summary>
public enum SettingsButtonAction
{
    None,
    OpenSubMenu,
    ChooseDifficulty
}
