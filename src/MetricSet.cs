/// <summary>
/// Plain int tallies for resources, structures, enemies and waves. Clone's memberwise copy is fully
/// independent, since every field is a value type.
/// </summary>
public class MetricSet {
	public int manaCollect;
	public int manaSpend;
	public int bloomCollect;
	public int bloomSpend;
	public int chipCollected;
	public int baseDamage;
	public int heroHealth;
	public int heartsCollected;
	public int resourcesCollected;
	public int structuresBuilt;
	public int structuresFused;
	public int structuresRecycled;
	public int structuresDestroyed;
	public int tdEnemiesSpawned;
	public int tdEnemiesDefeated;
	public int explEnemiesDefeated;
	public int wavesCompleted;

	public MetricSet Clone() {
		return (MetricSet)MemberwiseClone();
	}

}
