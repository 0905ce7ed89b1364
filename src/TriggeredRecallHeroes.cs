/*
 * Recalls all characters through the triggering hero, and calls ResetTrigger after cooldownTime
 * seconds.
 */
using UnityEngine;

public class TriggeredRecallHeroes : TriggeredObject
{
	public float cooldownTime = 1f;

	public override void DoTrigger()
	{
		currentHero.RecallAllCharacters();
		Invoke("ResetTrigger", cooldownTime);
	}
}
