/// <summary>
/// What the build input may do.
/// </summary>
public enum BuildType
{
    BUILD_ANY
}
