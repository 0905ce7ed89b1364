/*
 * Obsolete trigger component holding manager references, a dialog number, a delay, a focus hero
 * and triggered and start flags.
 */
using UnityEngine;

[System.Obsolete("Use the new Dialogue System instead", false)]
public class DialogTrigger : MonoBehaviour {
	protected GameManager gameManager;
	protected DialogManager dialogManager;
	public int dialogNum;
	public float delayTime;		// delay before trigger
	public HeroTypes focusHero;
	protected bool isBeenTriggered;

	public bool startDialog = true;
}
