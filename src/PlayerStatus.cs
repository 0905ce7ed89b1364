/// <summary>
/// What a hero is currently doing; decides which input it handles.
/// </summary>
public enum PlayerStatus
{
    MOVING,
    ACTION,
    GET_HIT,
    FAINT,
    REVIVING,
    IN_DIALOG,
    ITEM_MENU,
    ITEM_CONTROL,
    ITEM_MOVE,
    ITEM_BUILDING
}
