/// <summary>
/// What happens to an item a hero moves.
/// </summary>
public enum ItemMoveType
{
    DESTRUCT
}
