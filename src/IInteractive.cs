/// <summary>
/// Something a weapon or hazard hit acts on instead of damaging it.
/// </summary>
public interface IInteractive
{
    void GotTriggerin(DestructibleDamage collisionDestruct);
}
