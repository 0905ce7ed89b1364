/*
 * Same as DestructibleHero, but takes the Hero from the parent transform.
 */
using UnityEngine;

[System.Obsolete]
public class DestructibleHeroChild : DestructibleHero
{
	protected override void Start ()
	{
		base.Start ();
		hero = transform.parent.GetComponent<Hero>();
	}

}
