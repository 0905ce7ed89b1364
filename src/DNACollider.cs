/*
 * Lets one hero type pass through a door collider, or with reverseIgnore lets only that type
 * collide with it, and tracks whether that hero is inside the restricted area. A coroutine waits
 * until HeroManager has heroes, then disables collisions between the door and the solid colliders
 * of each affected hero. An optional CollisionRelay reports the matching hero entering and
 * leaving; entering marks it inside and plays a sound, and leaving decides inside or outside from
 * the exit side and enterDirection.
 */
using UnityEngine;
using System.Collections;

public class DNACollider : MonoBehaviour {
    public HeroTypes ignoreHero;

    [Tooltip("All other characters except ignoreHero will ignore collider ie. hero-only platform")]
    public bool reverseIgnore;

    public Collider2D doorCollider;

    [Tooltip("Detects when ignoreHero passes through. If not set, then Hero.SetIsInsideDnaDoor() will not be called (ie. hero-only platform).")]
    public CollisionRelay heroTrigger;

    [Tooltip("Used to determine if ignoreHero is inside or outside the DNA-only area.")]
    public Directions enterDirection = Directions.RIGHT;

    [FMODUnity.EventRef]
    public string enterSFX = "event:/prop/door_dna_enter";

    void Start() {
        StartCoroutine(SetIgnoreCollider());

        if (heroTrigger != null) {
            heroTrigger.triggerEnterEvent += OnHeroTriggerEnter;
            heroTrigger.triggerExitEvent += OnHeroTriggerExit;
        }
    }

    private IEnumerator SetIgnoreCollider() {
        // Polls each frame because heroes may register after this Start runs.
        while (HeroManager.S == null || HeroManager.S.heroes.Count == 0) {
            yield return null;
        }

        if (doorCollider == null) {
            doorCollider = GetComponent<Collider2D>();
        }

        var heroes = HeroManager.S.heroes;
        foreach (Hero hero in heroes) {
            bool isTargetHero = hero.GetHeroType() == ignoreHero;
            // Equivalent to isTargetHero != reverseIgnore.
            if ((isTargetHero && !reverseIgnore) || (!isTargetHero && reverseIgnore)) {
                Collider2D[] heroColliders = hero.GetComponentsInChildren<Collider2D>();
                foreach (Collider2D heroCollider in heroColliders) {

                    // ignore trigger colliders
                    if (!heroCollider.isTrigger) {
                        Physics2D.IgnoreCollision(heroCollider, doorCollider);
                    }
                }
            }
        }        
    }
       
    private void OnHeroTriggerEnter(Collider2D collider) {
        Hero hero = collider.GetComponent<Hero>();
        if (hero != null && hero.GetHeroType() == ignoreHero) {
            GUIDebugMenuManager.LogColor("white", (hero.name + " is inside DNA door: " + name));
            hero.SetIsInsideDnaDoor(true);  

            // play door open sound for dna                      
            MusicManager.S.PlayShot(enterSFX, transform.position);            
        }
    }

    private void OnHeroTriggerExit(Collider2D collider) {
        Hero hero = collider.GetComponent<Hero>();
        if (hero != null && hero.GetHeroType() == ignoreHero) {
            float distance = collider.transform.position.x - heroTrigger.transform.position.x;
            // The integer value of enterDirection acts as a sign: the hero is inside when its
            // offset from the trigger's x has that sign, or is exactly zero.
            bool isInDNAArea = (distance * (int) enterDirection) >= 0;
            hero.SetIsInsideDnaDoor(isInDNAArea);
            GUIDebugMenuManager.LogColor("cyan", (hero.name + (isInDNAArea ? " entered" : " exited") + " DNA door: " + name));
        }
    }
}
