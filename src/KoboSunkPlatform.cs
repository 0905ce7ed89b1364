/*
 * Destroys the platform once any HeroKobo standing on it reports a CheckPickItem value of at least
 * 25. Collisions entering and leaving with objects tagged Player keep a list of the HeroKobo
 * scripts in contact. Update polls each listed script every frame while the list is non-empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class KoboSunkPlatform : MonoBehaviour {
    private bool isKoboOnPlatform;

    /// <summary>
    /// One entry is added per collision enter and one removed per exit, so repeated contacts are
    /// counted separately.
    /// </summary>
    private List<HeroKobo> koboScripts = new List<HeroKobo>();

    private void Start () {
	
	}
		
	private void Update () {
        if (isKoboOnPlatform) {
            foreach (HeroKobo script in koboScripts) {
                if (script.CheckPickItem() >= 25.0f) {
                    Destroy(gameObject);
                }
            }
        }
	}

    void OnCollisionEnter2D(Collision2D coll) {
        GameObject temp = coll.gameObject;
        if (temp.tag == "Player") {
            HeroKobo script = temp.GetComponent<HeroKobo>();
            if (script == null) {
                return;
            }
            if (!isKoboOnPlatform) {
                isKoboOnPlatform = true;
            }
            koboScripts.Add(script);
        }
    }

    void OnCollisionExit2D(Collision2D coll) {
        GameObject temp = coll.gameObject;
        if (temp.tag == "Player") {
            HeroKobo script = temp.GetComponent<HeroKobo>();
            if (script == null) {
                return;
            }
            koboScripts.Remove(script);
            // The flag clears only when the last tracked script has left.
            if (koboScripts.Count == 0) {
                isKoboOnPlatform = false;
            }
        }
    }
}
