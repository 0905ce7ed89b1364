/*
 * Resource spawner that fades a boulder sprite in over fadeInTime, then enables its trigger and
 * particle effect; it can flash out after existTime and is removed by MineBreak. When it goes,
 * ResetVars hides it and the ResourceManager is told, or without a manager StartSpawn is invoked
 * directly. IsSpawnNeeded reports true while heart count or stock is below stopSpawnNumber.
 */
using UnityEngine;
using System.Collections;

public class ResourceBoulderFadeinType : FlowerBase {

    public float fadeInTime = 1f;

    [HideInInspector]
    public int stopSpawnNumber = 2;
    public Collider2D boulderTrigger;

    protected override void Start()
    {
        // Start resets the threshold to 1 before ResetVars and registration.
        stopSpawnNumber = 1;
        ResetVars();
        base.Start();
    }

    //播放出现动画
    protected override IEnumerator FlowerGrow()
	{
        flowerSpriteRender.enabled = true;


        Color startColor = new Color(1f, 1f, 1f, 0f);
        Color endColor = new Color(1f, 1f, 1f, 1f);
        float startTime = Time.time;
        float t = 0.0f;
        while (t < 1f)
        {
            // t reaches 1 after fadeInTime seconds, e.g. 0.5 halfway through a 1-second fade; the
            // loop can overshoot, so the final color is set exactly afterwards.
            t = (Time.time - startTime) / fadeInTime;
            flowerSpriteRender.color = Color.Lerp(startColor, endColor, t);
            yield return null;
        }
        flowerSpriteRender.color = endColor;

        boulderTrigger.enabled = true;
        SetFxEnabled(true);
        if (willFadeOut == true)
        {
            StartCoroutine(StartFadeOut());
        }
    }

	/// <summary>
	/// Hides the boulder, disables its trigger and effect and stops the fade coroutines, giving the
	/// starting state.
	/// </summary>
	protected void ResetVars()
	{
		StopAllCoroutines ();
        flowerSpriteRender.enabled = false;
		boulderTrigger.enabled = false;
		SetFxEnabled (false);
	}
	
	private IEnumerator StartFadeOut()
	{
		yield return new WaitForSeconds(existTime);
        Color endColor = new Color(1f, 1f, 1f, 0.3f);
        float flashFrequency = 0.5f;
		float startTime = Time.time;
		// flashFrequency falls by 0.02 per half-cycle, then by 0.005 once at or below 0.1, so
		// blinks quicken until it reaches zero.
		while (flashFrequency > 0)
		{
			float lerpTime = (Time.time - startTime) / flashFrequency;
			if(isDecrease)
               flowerSpriteRender.color = Color.Lerp(Color.white, endColor, lerpTime);
			else
               flowerSpriteRender.color = Color.Lerp(endColor, Color.white, lerpTime);
			
			yield return null;
			// isDecrease is the base-class field, so its phase carries over between flashes.
			if (lerpTime > 1)
			{
				startTime = Time.time;
				isDecrease = !isDecrease;

				//随着flashFrequency值的减小，闪烁频率会越接近
				if(flashFrequency <= 0.1f)
				{
					flashFrequency -= 0.005f;
				}
				else
				{
					flashFrequency -= 0.02f;
				}
			}
		}

		ResetVars();
		ResourceManager resourceMgr = Singleton<ResourceManager>.Instance;
		if (resourceMgr != null)
		{
			resourceMgr.ResourceGone(this);
		}
		else if (spawnTime > 0f)
		{
			Invoke("StartSpawn", spawnTime);
		}
	}
	
	//Mineable will call this upon completion.
	public void MineBreak()
	{
        ResetVars();
        ResourceManager resourceMgr = Singleton<ResourceManager>.Instance;
        if (resourceMgr != null)
		{
			resourceMgr.ResourceGone(this);
		}
		else if (stopSpawnNumber > 0)
		{
			// Without a manager, a positive spawnTime delays the respawn, otherwise it starts at
			// once.
			if (spawnTime > 0f)
			{
				Invoke ("StartSpawn", spawnTime);
			}
			else
			{
				StartSpawn();
			}
		}

	}

	public override bool IsSpawnNeeded(int numActiveSpawners)
	{
		if (stopSpawnNumber <= 0) { return false; }

		bool spawnNeeded = false;
		if (resourceType == ResourceTypes.Heart)
		{
			Health playerHealth = null;
			if (HeroManager.S.isHeroHealthShared)
			{
				playerHealth = HeroManager.S.sharedHealth;
			}
			else
			{
				playerHealth = GameManager.S.GetPlayerInfo(0).currHero.destructibleHero.health; //care must be taken here because this gets the *servant* hero--but it seems to work since it's not used after hero death.
			}
			// Heart spawners compare hearts of health; others compare stock plus active spawners,
			// e.g. 0 stock and 1 active spawner against 1 gives no spawn.
			spawnNeeded = playerHealth != null && playerHealth.currHP / HeroGUI.kHealthPerHeart < stopSpawnNumber;
		}
		else
		{
            spawnNeeded = (DataManager.Instance.GetResourceAmount(resourceType) + numActiveSpawners) < stopSpawnNumber;
		}
		return spawnNeeded;
	}
}
