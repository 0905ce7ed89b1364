using System;
using System.Collections.Generic;

/// <summary>
/// What a save keeps for one level: which of its objects were collected, the rewards earned and
/// the best metrics. The lists and metrics stay null until the level sets them.
/// </summary>
[Serializable]
public class LevelSaveData
{
	[AreaLevelID]
	public AreaLevelID levelID;
	public bool[] areaObjectLog;
	public List<RewardMetric> rewardsEarned;
	public LevelMetrics levelMetrics;

	public LevelSaveData()
	{
	}

	/// <summary>
	/// A deep copy: nothing is shared with the source.
	/// </summary>
	public LevelSaveData(LevelSaveData source)
	{
		levelID = source.levelID;
		if (source.areaObjectLog != null) {
			areaObjectLog = (bool[])source.areaObjectLog.Clone();
		}
		if (source.rewardsEarned != null) {
			rewardsEarned = new List<RewardMetric>(source.rewardsEarned);
		}
		if (source.levelMetrics != null) {
			levelMetrics = source.levelMetrics.Clone();
		}
	}
}
