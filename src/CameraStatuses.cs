/// <summary>
/// Whether the camera follows the heroes (NORMAL) or is moving to a focus point (LERPING).
/// </summary>
public enum CameraStatuses
{
    NORMAL,
    LERPING
}
