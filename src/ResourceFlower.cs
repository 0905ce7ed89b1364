/*
 * Resource flower that advances one stage per growTime, restarting through StartSpawn after each
 * stage. At the second-to-last stage it becomes collectible for 1, at the last for 2; in drop mode
 * it instead spawns dropResource at full growth and starts over. Touching it with a Player-tagged
 * collider collects the amount and resets it.
 */
using UnityEngine;
using System.Collections;

public class ResourceFlower : FlowerBase {
	public Collider2D resourceTrigger;
	
	public GameObject dropResource;
	public bool canDropResource;
	private int resourceAmount;

	protected override void Start()
	{
		base.Start();
		ResetVars ();
		if (canDropResource) {
			resourceTrigger.enabled = false;
		}
	}

	
	//植物生长
	protected override IEnumerator FlowerGrow()
	{
		if(plantLevel == stateSprites.Length - 1)
		{
			Debug.Log(plantLevel + " : " + stateSprites.Length);
			yield break;
		}

		yield return new WaitForSeconds(growTime);
		plantLevel++;
		flowerSpriteRender.sprite = stateSprites[plantLevel];
		
		// With 4 sprites, reaching stage 2 makes it collectible for 1 and stage 3 raises it to 2.
		if(plantLevel == stateSprites.Length - 2)
		{
			// Drop-mode flowers keep the trigger off and only yield through dropResource.
			if(!canDropResource)
			{
				resourceTrigger.enabled = true;
				SetFxEnabled (true);
			}
			resourceAmount = 1;
		}
		if(plantLevel == stateSprites.Length - 1)
		{
			//資源數量改變
			resourceAmount = 2;
			if (canDropResource)
			{
				//創造一個掉落道具
				Instantiate(dropResource, transform.position, Quaternion.identity);
				// Starts over from stage 0 right after dropping.
				ResetVars();
				StartSpawn();
			}

			else if (willFadeOut == true)
            {
				StartCoroutine(StartFadeOut());
			}
		}
		else
		{
			// Each intermediate stage schedules the next through StartSpawn, which also plays the
			// spawn effect.
			StartSpawn();
		}
	}
	
	protected void ResetVars()
	{
		resourceAmount = 0;
		plantLevel = 0;	
		flowerSpriteRender.sprite = stateSprites[0];
		resourceTrigger.enabled = false;
		SetFxEnabled (false);
	}

	protected virtual void OnTriggerEnter2D(Collider2D collider)
    {
		if (collider.gameObject.CompareTag ("Player"))
        {
            // Stops growth or flashing before crediting, so nothing overwrites the reset state.
            StopAllCoroutines();
            // The trigger is only on from the second-to-last stage, so this credits 1 or 2.
            GameManager.S.AddResourceAmount(resourceType, resourceAmount);
            MusicManager.S.PlayShot(sfx_resourceCollect, transform.position, null);
            ResetVars();
			ResourceManager resourceMgr = Singleton<ResourceManager>.Instance;
			if (resourceMgr != null)
			{
				resourceMgr.ResourceGone(this);
			}
			else
			{
				// Without a manager the flower regrows immediately.
				StartSpawn();
			}
		}
	}
	
	private IEnumerator StartFadeOut()
    {
        yield return new WaitForSeconds(existTime);

        float flashFrequency = 0.5f;
		float startTime = Time.time;
		while (flashFrequency > 0)
		{
			float lerpTime = (Time.time - startTime)/ flashFrequency;
			if(isDecrease)
                flowerSpriteRender.color = Color.Lerp(Color.white, new Color(1,1,1,0.3f), lerpTime);
			else
                flowerSpriteRender.color = Color.Lerp(new Color(1, 1, 1, 0.3f), Color.white, lerpTime);
			
			yield return null;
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
		else
		{
			StartSpawn();
		}
	}
}
