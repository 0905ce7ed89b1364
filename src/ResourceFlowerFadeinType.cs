/*
 * A resource flower that fades in from transparent, becomes collectable by the player, and can
 * flash and vanish after a while. Start puts it in a hidden, uncollectable state before base
 * start-up, and FlowerGrow fades it in and enables the trigger. Touching it with a Player-tagged
 * collider stops any running fade, credits the resource and hides it again. Both collection and
 * fade-out end by handing the flower back to ResourceManager when one exists, or else by invoking
 * StartSpawn again after spawnTime.
 */
using UnityEngine;
using System.Collections;

public class ResourceFlowerFadeinType : FlowerBase
{

    public Collider2D resourceTrigger;

    int resourceAmount;

    protected Color flashColor = new Color(1f, 1f, 1f, 0.3f);
    protected Color clearColor = new Color(1f, 1f, 1f, 0f);
    public float fadeInTime = 1f;

    #region Protected Methods

    protected override void Start()
    {
        ResetVars();
        base.Start();
    }

    protected override IEnumerator FlowerGrow()
    {
        float startTime = Time.time;
        float t = 0f;
        while (t < 1f)
        {
            t = (Time.time - startTime) / fadeInTime;
            flowerSpriteRender.color = Color.Lerp(clearColor, Color.white, t);
            yield return null;
        }

        flowerSpriteRender.color = Color.white;
        resourceAmount = 1;
        resourceTrigger.enabled = true;
        SetFxEnabled(true);
        if (willFadeOut)
        {
            StartCoroutine(StartFadeOut());
        }
    }

    protected void ResetVars()
    {
        resourceAmount = 0;
        flowerSpriteRender.color = clearColor;
        resourceTrigger.enabled = false;
        SetFxEnabled(false);
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.CompareTag("Player"))
        {
            // Stops FlowerGrow or StartFadeOut, so neither can show the flower or reset it again
            // after it has been collected.
            this.StopAllCoroutines();

            GameManager.S.AddResourceAmount(resourceType, resourceAmount);

            MusicManager.S.PlayShot(sfx_resourceCollect, this.transform.position);

            ResetVars();

            ResourceManager resourceManager = Singleton<ResourceManager>.Instance;
            if (resourceManager != null) {
                resourceManager.ResourceGone(this);
            }
            else if (spawnTime > 0f)
            {
                Invoke("StartSpawn", spawnTime);
            }
        }
    }

    #endregion


    #region Private Methods

    IEnumerator StartFadeOut()
    {
        yield return new WaitForSeconds(existTime);

        float flashFrequency = 0.5f;
        float startTime = Time.time;

        // Each half-flash shortens the period by 0.02 s until it reaches 0.1 s, then by 0.005 s.
        // Starting from 0.5 s, that is about 20 plus 20 half-flashes, getting faster toward the
        // end, before the loop ends at zero.
        while (flashFrequency > 0f)
        {
            float t = (Time.time - startTime) / flashFrequency;
            if (isDecrease)
            {
                flowerSpriteRender.color = Color.Lerp(Color.white, flashColor, t);
            }
            else
            {
                flowerSpriteRender.color = Color.Lerp(flashColor, Color.white, t);
            }

            yield return null;

            if (t > 1f)
            {
                startTime = Time.time;
                isDecrease = !isDecrease;

                ///Speed up the decrease time
                if (flashFrequency <= 0.1f)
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

        ResourceManager rm = Singleton<ResourceManager>.Instance;
        if (rm != null) {
            rm.ResourceGone( this );
        }
        else if (spawnTime > 0f) {
            Invoke("StartSpawn", spawnTime);
        }
    }

    public override bool IsSpawnNeeded(int numActiveSpawners)
    {
        // Ignores the active count and asks for a spawn whenever the trigger is off, which is from
        // ResetVars until FlowerGrow finishes.
        return !resourceTrigger.enabled;
    }

    #endregion
}
