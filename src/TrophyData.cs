/*
 * Serializable pairing of an achievement with its stat progress.
 */
using System;

[Serializable]
public class TrophyData {
	public AchievementName achievementName;
	public int statProgress;
}
