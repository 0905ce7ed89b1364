/// <summary>
/// The way a moving platform walks its points: the value is the step added to the point index.
/// </summary>
public enum MovingPlatformDirection
{
    Forward = 1,
    Backward = -1
}
