using FMODUnity;
using UnityEngine;

/// <summary>
/// Web blob attached to a stuck hero or enemy; fire or a struggle frees the object.
/// </summary>
public class InteractiveSpiderWebParticle : DestructibleInteractive, ISpiderWeb
{
    /// <summary>The object attached to this particle</summary>
    public GameObject stuckObject;

    public int heroExitFlipTime = 10;

    public string sfx_webStruggle = "event:/prop/haz_web_struggle";
    public string sfx_webBreak = "event:/prop/haz_web_brk";

    protected override void DoInteractive(DestructibleDamage damage)
    {
        WebBurn();
    }

    /// <summary>burned by fire</summary>
    public void WebBurn()
    {
        // Guards against double burns so the release runs only once.
        if (isBeenInteractive)
            return;
        isBeenInteractive = true;
        ReleaseObject();
        Destroy(gameObject, 0.1f);
    }

    /// <summary>released the object stuck on this particle</summary>
    public void ReleaseObject()
    {
        if (stuckObject != null)
        {
            // Only enemy and player layers get freed; any other object is just forgotten.
            if (stuckObject.layer.Equals(Layers.Enemy))
            {
                DestructibleEnemy destructibleEnemy = stuckObject.GetComponent<DestructibleEnemy>();
                if (destructibleEnemy != null)
                    destructibleEnemy.ExitSpiderWeb();
            }
            else if (stuckObject.layer.Equals(Layers.Player))
            {
                DestructibleHero destructibleHero = stuckObject.GetComponent<DestructibleHero>();
                destructibleHero.ExitSpiderWeb();
            }

            stuckObject = null;
        }
    }

    /// <summary>
    /// A blob destroyed any other way still frees its object, so nothing stays stuck.
    /// </summary>
    protected override void OnDestroy()
    {
        if (stuckObject != null)
            ReleaseObject();
        base.OnDestroy();
    }

    /// <summary>The hero needs to struggle and plays sound effect, if hero is stuck for long enough it gets out</summary>
    /// <returns>true if hero exited this particle, false if not</returns>
    public bool ObjectStruggle()
    {
        // Each call uses one escape; the default 10 means the tenth struggle frees the object.
        heroExitFlipTime--;
        if (heroExitFlipTime <= 0)
        {
            MusicManager.S.PlayShot(sfx_webBreak, transform.position);
            return true;
        }

        MusicManager.S.PlayShot(sfx_webStruggle, transform.position);
        return false;
    }
}
