/*
 * Loads the burst list asset from the Resources path on first use and keeps it. A failed load is
 * tried again on the next call.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaveSpawnerData: ScriptableObject 
{
	public static string waveSpawnerDataPath = "Data/WaveSpawnerData";
	private static WaveSpawnerData _waveSpawnerData;

	public List<BurstData> bursts = new List<BurstData>();

	public static WaveSpawnerData GetReference()
	{
		if (_waveSpawnerData == null)
		{
			_waveSpawnerData = Resources.Load(waveSpawnerDataPath) as WaveSpawnerData;
		}
		return _waveSpawnerData;
	}
}
