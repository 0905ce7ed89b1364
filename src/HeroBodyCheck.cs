/*
 * Counts Platform-layer colliders overlapping a box trigger whose parent holds the hero. When the
 * last one leaves and the hero is off the Player layer, it disables the trigger and sets the
 * hero's layer back: IgnoreCollider while in dialog, Player otherwise.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


[System.Obsolete]
public class HeroBodyCheck : MonoBehaviour {
    private Hero currentHero;
    public List <Collider2D> groundList = new List<Collider2D>();
    private BoxCollider2D trigger2D;
    void Start(){
        currentHero = transform.parent.GetComponent<Hero>();
        trigger2D = gameObject.GetComponent<BoxCollider2D>();
    }

    void OnTriggerEnter2D(Collider2D other){
        if (other.gameObject.layer == LayerMask.NameToLayer ("Platform")) {
            groundList.Add (other);
        }

    }

    void OnTriggerExit2D(Collider2D other){
        if (other.gameObject.layer == LayerMask.NameToLayer ("Platform")) {
            groundList.Remove (other);
            if (groundList.Count == 0 && currentHero.gameObject.layer != LayerMask.NameToLayer ("Player")) {
                SetTrigger (false);
                if (currentHero.heroStatus == PlayerStatus.IN_DIALOG) {
                    currentHero.gameObject.layer = LayerMask.NameToLayer ("IgnoreCollider");
                } else {
                    currentHero.gameObject.layer = LayerMask.NameToLayer ("Player");
                }
            }
        }
    }

    /// <summary>
    /// True when no platform overlaps.
    /// </summary>
    public bool CheckBody() {
				if (groundList.Count == 0) {
						return true;
				} else {
						return false;
				}
    }

    /// <summary>
    /// Must run as a coroutine: it disables the trigger and empties the list, then re-enables it on
    /// a later frame so that current overlaps register again through OnTriggerEnter2D.
    /// </summary>
    public IEnumerator LandCheck(){

        SetTrigger(false);
        groundList.Clear ();
        yield return new WaitForSeconds (0);

        SetTrigger(true);

    }

    public void SetTrigger(bool target){

       trigger2D.enabled = target;
    }
}
