/*
 * Catches things that enter its trigger in a web. A non-immune enemy, or a Player-tagged object
 * with a DestructibleHero, gets a web particle spawned at it and parented to it; the particle is
 * told what it holds, and the caught object then enters the web for stuckTime. A hero also
 * receives this trigger as its ISpiderWeb. Grenades are frozen in place by making their body
 * kinematic with zero velocity and spin. ObjectStruggle counts heroExitFlipTime down and returns
 * true once it reaches zero.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class SpiderWebWeaponTrigger : MonoBehaviour, ISpiderWeb {
    public GameObject stuckObject = null;
    public float stuckTime;
    public int heroExitFlipTime = 10;
    public GameObject webParticle;

    protected GameObject newWebParticle = null;

    public string sfx_webCatch = "event:/prop/haz_web_catch";
    public string sfx_webStruggle = "event:/prop/haz_web_struggle";
    public string sfx_webBreak = "event:/prop/haz_web_brk";

    protected MusicManager musicManager;

    void Start() {
        musicManager = MusicManager.S;
    }

    void OnTriggerEnter2D(Collider2D other) {
        Destructible destructible = Destructible.TryGetDestructible(other.gameObject);

        DestructibleEnemy enemy = destructible as DestructibleEnemy;
        if (enemy != null && !enemy.isSpiderWebImune) {        
            musicManager.PlayShot (sfx_webCatch, transform.position);
            newWebParticle = Instantiate(webParticle, other.transform.position, Quaternion.identity);
            newWebParticle.transform.parent = other.transform;
            stuckObject = other.gameObject;
            newWebParticle.GetComponent<InteractiveSpiderWebParticle>().stuckObject = other.gameObject;
            enemy.EnterSpiderWeb(newWebParticle, stuckTime);
        } else if (other.gameObject.CompareTag("Player")) {
            // The catch sound plays for any Player-tagged object, even one without a
            // DestructibleHero.
            musicManager.PlayShot (sfx_webCatch, transform.position);

            DestructibleHero hero = destructible as DestructibleHero;
            if (hero == null) {
                return;
            }
            newWebParticle = Instantiate(webParticle, other.transform.position, Quaternion.identity);
            newWebParticle.transform.parent = other.transform;
            hero.EnterSpiderWeb(newWebParticle, stuckTime, this);
            stuckObject = other.gameObject;
            newWebParticle.GetComponent<InteractiveSpiderWebParticle>().stuckObject = other.gameObject;

        } else if (other.gameObject.CompareTag("Grenade")) {
            Rigidbody2D grenadeBody = other.gameObject.GetComponent<Rigidbody2D>();
            grenadeBody.isKinematic = true;
            grenadeBody.velocity = Vector2.zero;
            grenadeBody.angularVelocity = 0f;
        }
    }


    public bool ObjectStruggle() {
        // Each struggle uses one flip; with the default of 10, the tenth call plays the break
        // sound and returns true, and earlier calls play the struggle sound and return false.
        heroExitFlipTime--;
        if (heroExitFlipTime <= 0) {
            musicManager.PlayShot (sfx_webBreak, transform.position);
            return true;
        }
        musicManager.PlayShot (sfx_webStruggle, transform.position);
        return false;
    }

    public void ReleaseObject() {
        // Clears only the stuck reference held by this trigger.
        stuckObject = null;
    }


}
