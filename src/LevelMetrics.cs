/*
 * Serializable per-level counters; Clone makes a shallow memberwise copy.
 */
using System;

[Serializable]
public class LevelMetrics {
	
	public int retryCount;
	public int fusionCount;
	public bool collectedAllRelics;

	public LevelMetrics Clone() {
		return (LevelMetrics)MemberwiseClone();
	}
	
}
