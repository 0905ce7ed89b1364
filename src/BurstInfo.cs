/*
 * Serializable burst entry with the wave that unlocks it; _data is runtime-only and never saved.
 */
using UnityEngine;

[System.Serializable]
public class BurstInfo
{
	[BurstID]
	public short		burstID;
	public int			waveUnlocked;

	[System.NonSerialized]
	public BurstData	_data;
}
