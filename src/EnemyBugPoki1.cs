/*
 * A ground enemy that fires spikes in a fixed cycle. Start collects the active children of
 * spikePointAnchor as spike points and then runs GrowSpike forever. Every attackRate seconds it
 * stops and idles, spawns one spike on each point, and triggers their Fire animation after
 * chargeTime − 0.5 s. Half a second later it detaches each spike, turns on its collider and
 * physics, launches it along its point's angle and then walks on.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using FMODUnity;

public class EnemyBugPoki1 : EnemyGround {

	public Transform spikePointAnchor;

	public float attackRate;
	public float chargeTime;
	public float spikeSpeed;
	public GameObject spike;

	public List<Transform> spikePoints = new List<Transform>();
	public float spikeExistTime = 5;

	[EventRef] public string sfxAttack = "event:/enemy/poki/attack";

	protected override void Start(){
		base.Start ();
		// initialize spike sprites
		var anchors = spikePointAnchor.GetComponentsInChildren<Transform>();
		foreach(var anchor in anchors) {
			// The anchor itself is in the child list, so it is excluded here.
			if (anchor.gameObject.activeSelf && anchor != spikePointAnchor) {
				spikePoints.Add(anchor);
			}
		}
		StartCoroutine( GrowSpike() );
	}

	IEnumerator GrowSpike(){

		var spikes = new List<Transform>();
		// spikes is filled from spikePoints in order, so index ii refers to the same point in both
		// loops.
		var numSpikes = spikePoints.Count;

		while( true ){
			yield return new WaitForSeconds(attackRate);
			anim.SetBool(kAnimParam_Idle, true);
			StopMovement();

			spikes.Clear();
			foreach( var point in spikePoints ){
				var spike_ = Instantiate( this.spike ) as GameObject;
				var spikeTr = spike_.transform;
                spikeTr.SetParent( point , false );
                spikeTr.localRotation = Quaternion.identity;
                spikeTr.position = point.position;
				spikes.Add( spikeTr );
			}

			// The 0.5 s wait below is taken from chargeTime, so spawn to launch lasts chargeTime;
			// for example, a 2 s charge is 1.5 s plus 0.5 s.
			yield return new WaitForSeconds(chargeTime - 0.5F);
			for( var ii = 0 ; ii < numSpikes ; ++ii ){
				var spike = spikes[ii];
				// Sometimes an enemy will despawn before starting attack
				if ( spike == null ){
					continue;
				}

				var spikeAnim = spike.GetComponent<Animator>();
				if( spikeAnim != null ){
					spikeAnim.SetTrigger("Fire");
				}
			}
			musicManager.PlayShot(sfxAttack, transform.position);
			yield return new WaitForSeconds(0.5F);

			for( var ii = 0 ; ii < numSpikes ; ++ii ){
				var spike = spikes[ii];
				if ( spike == null ){
					continue;
				}

				spike.SetParent(null);
                spike.GetComponent<Collider2D>().enabled = true;
                var point = spikePoints[ii];

				var bullet = spike.GetComponent<Projectile>();
				// The launch angle is the point's Z rotation plus 90 degrees.
				bullet.SetBullet( Directions.RIGHT , point.localEulerAngles.z + 90F , spikeSpeed , false);
				bullet.SetExistTime( spikeExistTime );
                spike.GetComponent<Rigidbody2D>().isKinematic = false;
			}

			ResumeMovement();
			anim.SetBool(kAnimParam_Idle, false);
		}
	}
}
