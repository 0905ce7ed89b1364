/*
 * A ground enemy that answers a hit by playing its lure animation and sound and storing a launch
 * velocity toward the side the hit came from. LureAttack then applies that velocity under movement
 * override. It also schedules FinishLure after responseTime, which undoes any flip made for the
 * lure and calls ResetVars.
 */
using UnityEngine;
using FMODUnity;

public class EnemyBugLureCrab : EnemyGround {
	public Vector2 lureForce;

	public float attackTime = 1F;

	private Vector2 tempForce;
	private bool isFlipAttack;

	[EventRef] public string sfxAttack = "event:/enemy/lure_crab/attack";

	public override void GetHit( DestructibleDamage collisionDestruct ){
		// A hit source with smaller X means the hit came from the left.
		if( collisionDestruct.transform.position.x < transform.position.x ){
			GotLure( Directions.LEFT );
		} else {
			GotLure( Directions.RIGHT );
		}
	}

	protected void GotLure( Directions toward ){
		anim.Play ("Lure");
		musicManager.PlayShot(sfxAttack, transform.position);

		// If lure it's player's facing, then it should flip away
		if( toward != direction ){
			Flip ();
			CancelInvoke ( "ResetVars" );
			justChangedDirection = false;
			isFlipAttack = true;
		}
		tempForce = lureForce;
		// The X force takes the sign of the direction's integer value; Y is unchanged.
		tempForce.x *= (int)toward;
	}

	public void LureAttack(){
		isMovementOverride = true;
		if (rigidBody2D != null) {
			rigidBody2D.velocity = tempForce;
			Invoke ("FinishLure", responseTime);
		}
	}

	protected void FinishLure(){
		if( isFlipAttack ){
			Flip ();
			isFlipAttack = false;
		}
		ResetVars ();
	}
}
