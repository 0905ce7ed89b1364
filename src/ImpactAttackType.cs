/// <summary>
/// Kinds of attack that pick the impact sound set.
/// </summary>
public enum ImpactAttackType
{
    Bullet
}
