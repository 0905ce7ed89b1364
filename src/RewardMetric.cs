/// <summary>
/// What a level reward is earned for.
/// </summary>
public enum RewardMetric
{
    WavesCleared,
    BaseHealth,
    CollectEveryRelic,
    BonusLevelComplete
}
