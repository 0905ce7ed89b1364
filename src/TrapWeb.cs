/// <summary>
/// Web trap; its web blocks (DestructibleWebBlock) point back to it through belongedTrap.
/// </summary>
public class TrapWeb : Trap
{
}
