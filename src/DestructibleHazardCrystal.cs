/*
 * Plays the hit particle at every crystal position instead of at one spot. The pooled-effect
 * duration is looked up once for all of them, and the hit sound plays at this object's position.
 * The float argument is ignored.
 */
using UnityEngine;

public class DestructibleHazardCrystal : DestructibleHazard
{
	public Transform[] crystalPosition;

	public override void PlayHitEffect(float ignore = -1f)
	{
		if(hitParticle != null)
		{
			PoolManager poolMgr = PoolManager.S;
			float duration = poolMgr.TryGetEffectDuration(hitParticle);

			for(int i=0;i<crystalPosition.Length;i++)
			{
				Transform tr = crystalPosition[i];
				poolMgr.TryPlayPooledEffect(hitParticle, tr.position, duration);
			}
		}
		
		if(!string.IsNullOrEmpty(sfx_hit))
			MusicManager.S.PlayShot(sfx_hit, transform.position);
	}
}
