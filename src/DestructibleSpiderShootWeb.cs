/*
 * Handles what a web projectile hits. When it hits the player's hero, it attaches a web particle
 * to the hero, holds the hero in place for stuckTime and zeroes its own damage before the base
 * weapon handling runs. An object tagged Player that has no hero component is skipped entirely.
 * When it hits a building whose HP is at or below turnSpidereggBar, it spawns a spider egg there
 * and deals that much damage.
 */
using UnityEngine;

public class DestructibleSpiderShootWeb : DestructibleWeapon
{
    public GameObject spiderEgg;
    public GameObject webParticle;

    public float stuckTime;
    public int turnSpidereggBar = 10;
    public string sfx_webCatch = "event:/prop/haz_web_catch";

    protected override void OnTriggerEnter2D(Collider2D collider)
    {
        var colliderObj = collider.gameObject;
        var destructible = Destructible.TryGetDestructible(colliderObj);
        if (colliderObj.CompareTag("Player"))
        {
            DestructibleHero d = destructible as DestructibleHero;
            if (d != null)
            {
                MusicManager.S.PlayShot(sfx_webCatch, transform.position);
                var spider = Instantiate(webParticle, colliderObj.transform.position, Quaternion.identity);
                spider.transform.parent = colliderObj.transform;
                InteractiveSpiderWebParticle iswp = spider.GetComponent<InteractiveSpiderWebParticle>();
                d.EnterSpiderWeb(spider, stuckTime, iswp);
                iswp.stuckObject = colliderObj;
                // Zeroed before base.OnTriggerEnter2D runs, so whatever damage the base weapon
                // code applies for this hit uses 0.
                attackDamage = 0;
            }
            else
            {
                // Returning here also skips the base handling, so a Player-tagged object without a
                // hero component is not touched at all.
                return;
            }

        }
        base.OnTriggerEnter2D(collider);
        if (colliderObj.layer == Layers.Building)
        {
            DestructibleBuilding b = destructible as DestructibleBuilding;
            // Example with the default bar of 10: a building at 7 HP spawns an egg and takes 10
            // damage, while one at 12 HP is left to the normal hit.
            if (b != null && b.GetHp() <= turnSpidereggBar)
            {
                Instantiate(spiderEgg, colliderObj.transform.position, Quaternion.identity);
                b.TakeDamage(turnSpidereggBar);
                attackDamage = 0;
            }
        }
    }
}
