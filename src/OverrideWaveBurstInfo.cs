/*
 * Serializable per-wave burst override with a minimum and maximum spawn count; the underscore
 * fields are runtime-only counters and cached data that are not serialized.
 */
using UnityEngine;

[System.Serializable]
public class OverrideWaveBurstInfo
{
	[BurstID]
	public short		burstID;
	public int			minSpawn;
	public int			maxSpawn;

	[System.NonSerialized]
	public int			_currUseCount;
	[System.NonSerialized]
	public int			_targetUseCount;
	[System.NonSerialized]
	public BurstData	_data;
}
