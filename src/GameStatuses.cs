/// <summary>
/// The state of the game that decides where input goes.
/// </summary>
public enum GameStatuses
{
    IN_GAME,
    CUT_SCENE,
    MENU
}
