/// <summary>
/// One-time flags kept in a save; level data names them, and they are parsed by name.
/// </summary>
public enum GameDataFlag
{
    None,
    WeaponSwitchTutorial,
    ShovelKnightLevelComplete,
    LunaisLevelComplete
}
