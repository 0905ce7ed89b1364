using UnityEngine;

/// <summary>
/// Where a giant (EnemyMechGiantPebble) walking in builds a bridge: the first giant to enter while
/// no bridge stands is told to throw a bridge piece to bridgeAnchor. When that bridge is destroyed
/// the trigger is free again.
/// </summary>
public class GiantBuildBridgeTrigger : MonoBehaviour
{
	public Transform bridgeAnchor;

	protected bool _isBridgeBuilt;

	void OnTriggerEnter2D(Collider2D other)
	{
		if (_isBridgeBuilt)
		{
			return;
		}
		EnemyMechGiantPebble giant = other.GetComponentInParent<EnemyMechGiantPebble>();
		if (giant != null)
		{
			_isBridgeBuilt = true;
			Vector3 anchorPosition = bridgeAnchor != null ? bridgeAnchor.position : transform.position;
			giant.buildBridge(this, anchorPosition);
		}
	}

	public void PlatformDestroy()
	{
		_isBridgeBuilt = false;
	}
}
