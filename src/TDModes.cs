/// <summary>
/// How a tower-defence level starts its waves.
/// </summary>
public enum TDModes
{
    TRIGGER
}
