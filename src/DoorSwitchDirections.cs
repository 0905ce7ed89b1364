/// <summary>
/// The direction a door moves when its switch opens it.
/// </summary>
public enum DoorSwitchDirections
{
    UP,
    DOWN,
    LEFT,
    RIGHT
}
