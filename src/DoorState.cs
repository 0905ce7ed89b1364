/// <summary>
/// Whether a door is still or moving.
/// </summary>
public enum DoorState
{
    NotMoving,
    Opening,
    Closing
}
