/// <summary>
/// The point of the camera view that an anchored object sticks to.
/// </summary>
public enum CameraAnchorTypes
{
    UPPER_LEFT,
    UPPER_CENTER,
    UPPER_RIGHT,
    MIDDLE_LEFT,
    MIDDLE_CENTER,
    MIDDLE_RIGHT,
    LOWER_LEFT,
    LOWER_CENTER,
    LOWER_RIGHT
}
