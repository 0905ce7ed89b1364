/*
 * Fixes a thrown bridge piece at its anchor. After a throw, a coroutine checks every frame and
 * snaps the piece to the anchor once it is within 0.5 units or the given time has passed. It then
 * freezes the piece and enables both colliders. On destruction it notifies its trigger.
 */
using UnityEngine;
using System.Collections;

public class DestructibleGiantBridge : DestructibleInteractive {

	protected GiantBuildBridgeTrigger bindTrigger;
	
	protected bool checkFall;

	protected float checkTime;

	protected Vector3 checkAnchorPosition;

	public Collider2D interactColider;

	public Collider2D platformColider;

	public Rigidbody2D rigidBody2D;
	
	public void SetBridge(GiantBuildBridgeTrigger targetTrigger,Vector3 targetAnchorPosition){

		bindTrigger = targetTrigger;

		checkAnchorPosition = targetAnchorPosition;

	}
	
	public void beenThrow(float hitTargetTime){
		
		checkFall = true;

		checkTime = hitTargetTime;

		StartCoroutine ("StartCheck");
	}

	IEnumerator StartCheck(){

		float timeCounter = 0;

		while (checkFall) {

			timeCounter += Time.deltaTime;

			// Example: with hitTargetTime 1.2 it snaps after about 1.2 seconds even if it is still
			// far from the anchor.
			if (timeCounter > checkTime || Vector3.Distance(checkAnchorPosition,transform.position) < 0.5f){
				
				ReachAnchor();

			}

			yield return null;
		}

	}

	void ReachAnchor(){

		checkFall = false;

		transform.position = checkAnchorPosition;

		// Kinematic stops physics from moving the piece off the anchor after it snaps.
		rigidBody2D.isKinematic = true;

		platformColider.enabled = true;

		interactColider.enabled = true;

	}

	protected override void OnDestroy ()
	{
		if (bindTrigger != null)
			bindTrigger.PlatformDestroy ();

		base.OnDestroy ();
	}

}
