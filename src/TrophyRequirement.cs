using System;

[Serializable]
public class TrophyRequirement {
	public AchievementName achievementName;
	public StatName statName;
	/// <summary>
	/// The stat must reach this value before the achievement is granted.
	/// </summary>
	public int requiredStat;
	/// <summary>
	/// This id is the spreadsheet number minus one.
	/// </summary>
	public int ps4TrophyId; // this number starts at one less than in the Sony spreadsheet
}
