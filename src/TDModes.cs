/// <summary>
/// How a tower-defence level starts its waves: on a timer after each player phase, or only when
/// something triggers them (no player phase).
/// </summary>
public enum TDModes
{
    TRIGGER,
    TIMED
}
