/*
 * Arms a one-shot trigger: the first time a collider named "Body" on the Enemy layer enters and
 * its parent has an EnemyDroneCarrier1, that carrier is sent to jump toward platformAnchor, and
 * the trigger shuts off until PlatformDestroy re-arms it.
 */
using UnityEngine;

public class DroneCarrierDropTrigger : MonoBehaviour {

	public Transform platformAnchor = null;
	public Collider2D dropTrigger = null;

	bool isTriggered = false;

	void Start () {
        
    }

	public void PlatformDestroy()
	{
		isTriggered = false;
		dropTrigger.enabled = true;
	}


	void OnTriggerEnter2D(Collider2D other)
	{
		// Only the first carrier is handled; the flag and the disabled collider both hold until
		// PlatformDestroy.
		if(isTriggered) return;
		GameObject go = other.gameObject;
		if (go.layer == LayerMask.NameToLayer("Enemy")
			&& (go.name == "Body")
		)
		{
			EnemyDroneCarrier1 comp = go.transform.parent.GetComponent<EnemyDroneCarrier1>();
			if(comp != null){
				comp.JumpToward(this, platformAnchor);
				dropTrigger.enabled = false;
				isTriggered = true;
			}
		}
	}
}
