using UnityEngine;

/// <summary>
/// Marked obsolete; each TDWave entry carries its own strength, spawn ratios and time scale.
/// </summary>
[System.Obsolete]
public class EnemyLevelAuto : EnemyLevel {
	//current time scale value
	protected float currentTimeScale;

	//special time scale when towerDefense mode being ticked
	public float strengthTimeScale = 2.0f;
	public float strengthTimeScaleDecreaseRate = 0.2f;

	//special tdWave for each wave
	public TDWave[] tdWave;

	public TextMesh timerText;

    [System.Serializable]
    public class EnemyDetail {
		public int minNumber = 0;
		public int maxNumber = 10;
    }

	[System.Serializable]
	//a class to save the info of the wave data
	public class TDWave {
		public int totalStrength = 0;//total enemies amount this wave
		public EnemyDetail[] enemyDetail;//enemy list that this wave can spawn
		public float[] spawnPointRatio;//how many ratio of the enemys total amounts that the spawn point can spawn
		public float playerPhaseTime;//current level play phase time
		/// <summary>
		/// A value of 0 means the default time scale is kept.
		/// </summary>
		public float customTimeScale = 0f;//time scale, 0 = default value
	}

}
