/// <summary>
/// Sizes of item that pick the landing sound set.
/// </summary>
public enum ImpactAttackSize
{
    Small,
    Medium
}
