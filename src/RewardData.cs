/*
 * Serializable reward records: RewardData pairs a metric and type with an ID and amount, and the
 * other two attach a sprite and localized text IDs to a metric or type.
 */
using System;
using UnityEngine;

[Serializable]
public class RewardData {
	public RewardMetric metric;
	public RewardType type;
	public short rewardID;
	public int amount;
}


[Serializable]
public class RewardMetricData {
	public RewardMetric metric;
	public Sprite sprite;

	[LocalizedTextID]
	public string nameTextID;

	[LocalizedTextID]
	public string descriptionTextID;
}


[Serializable]
public class RewardTypeData {
	public RewardType type;
	public Sprite sprite;

	[LocalizedTextID]
	public string nameTextID;

	[LocalizedTextID]
	public string descriptionTextID;
}
