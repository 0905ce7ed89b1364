/// <summary>
/// A facing or travel direction. LEFT and RIGHT are the signs -1 and 1, so the code casts a
/// direction to int to get its x sign and casts the sign back; NONE (0) is the unset value.
/// </summary>
public enum Directions
{
    LEFT = -1,
    NONE = 0,
    RIGHT = 1,
    UP = 2,
    DOWN = 3
}
