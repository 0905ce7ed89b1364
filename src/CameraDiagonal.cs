/// <summary>
/// The second camera, for the second player in split screen; everything it does is CameraMain's.
/// </summary>
public class CameraDiagonal : CameraMain {
}
