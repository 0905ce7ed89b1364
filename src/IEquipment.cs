/// <summary>
/// An enemy that carries equipment it can lose.
/// </summary>
public interface IEquipment
{
    void DisArm(int equipment);
}
