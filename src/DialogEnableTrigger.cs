/*
 * Enables the ConversationTrigger on this object when a player enters its 2D trigger, optionally
 * only for one hero type and after a delay. The object then destroys itself a second later. Start
 * caches the ConversationTrigger, and PlayDialog sets a flag so that later entries are ignored.
 */
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;

public class DialogEnableTrigger : MonoBehaviour {
	protected ConversationTrigger dialogTrigger;

	public float delayTime;		// delay before trigger
	protected bool isBeenTriggered;

	public bool startDialog = true;
	public HeroTypes focusHero = HeroTypes.NONE;

	protected virtual void Start() {
		dialogTrigger = GetComponent<ConversationTrigger> ();
	}
	
	public void PlayDialog() {
		isBeenTriggered = true;
		if (delayTime != 0) {
			StartCoroutine(DelayDialog(delayTime));
		} else {		
			dialogTrigger.enabled = true;
			Destroy(gameObject, 1f);
		}
	}

	protected virtual void OnTriggerEnter2D(Collider2D other) {
		if(isBeenTriggered) {
			return;
		}
        
        if(other.gameObject.layer == LayerMask.NameToLayer("Player")) {
			// NONE accepts any hero; when a focus hero is set, the entering player object must
			// carry a Hero component.
			if (focusHero != HeroTypes.NONE && other.gameObject.GetComponent<Hero>().thisHeroType != focusHero) {
				return;
			}
			
			PlayDialog();
        }
    }
    
    protected virtual IEnumerator DelayDialog(float waitTime) {
		yield return new WaitForSeconds(waitTime);

		dialogTrigger.enabled = true;

		Destroy(gameObject, 1f);
	}
}
