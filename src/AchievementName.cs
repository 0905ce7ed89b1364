/// <summary>
/// The trophies; each member name is the achievement key, and dialogue data unlocks them by name.
/// </summary>
public enum AchievementName
{
    UNLOCK_CHARACTER_BART,
    UNLOCK_CHARACTER_CLU
}
