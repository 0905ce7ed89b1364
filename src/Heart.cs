/*
 * Heart pickup: collecting it with a non-null hero plays its sound, passes heartsToGive times
 * kHealthPerHeart to SetHeroHp, counts hearts in metrics, then spends itself.
 */
using UnityEngine;

public class Heart : Resource {

	public int heartsToGive = 1;

	public override void CollectResource (Hero targetHero)
	{
		if(targetHero != null)
		{
			MusicManager.S.PlayShot(sfx_resourceCollect, transform.position, null);
			targetHero.SetHeroHp(heartsToGive * HeroGUI.kHealthPerHeart);
            Singleton<MetricsManager>.Instance.metricSet.heartsCollected += heartsToGive;
			SetResourceUsed(targetHero);
		}
	}

}
