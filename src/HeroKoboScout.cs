/*
 * Obsolete HeroKobo subclass holding second-jump values and a static S.
 */
using UnityEngine;

[System.Obsolete]
public class HeroKoboScout : HeroKobo {

	public static HeroKobo S;
	
	public float secondSpeedJump = 10f;
	public float secondJumpAccel = 40f;

}
