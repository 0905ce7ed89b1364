/// <summary>
/// The state of a placed item. Unknown (0) is the value of an item that was never given a state,
/// which is how an item placed in the level beforehand is told apart.
/// </summary>
public enum BuildableState
{
    Unknown = 0,
    GHOST,
    NotBuilt,
    Built,
    Broken,
    Fusion
}
