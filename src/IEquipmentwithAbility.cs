/// <summary>
/// Equipment whose ability a trigger or weapon fires.
/// </summary>
public interface IEquipmentwithAbility
{
    void Attack();
}
