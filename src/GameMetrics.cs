/*
 * Serializable per-game counters; Clone returns a shallow memberwise copy of them.
 */
using System;

[Serializable]
public class GameMetrics {

	public int retryCount;
	public int enemyCount;
	public int resourceCount;
	public int buildCount;
	public int fusionCount;

	public GameMetrics Clone() {
		return (GameMetrics)MemberwiseClone();
	}

}
