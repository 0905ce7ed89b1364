using System.Collections;
using UnityEngine;

/// <summary>
/// Swaps the drop body, support and ramp between layers so a hinged platform falls onto a ramp,
/// then stops simulating the body once it settles.
/// </summary>
public class DropPlatformSupport : MonoBehaviour {
    const float kTimeout = 1f;

    public Rigidbody2D drop;
    public Collider2D support;
    public GameObject ramp;

    private void Start () {
        drop.gameObject.layer = Layers.IgnoreCollider;
        support.gameObject.layer = Layers.Platform;
        ramp.layer = Layers.Building;
    }

    public IEnumerator Deactivate() {
        ramp.layer = Layers.Platform;
        support.enabled = false;

        float timeElapsed = 0f;
        bool isTimeout = false;

        //wait for the platform to stop moving
        while (drop.IsSleeping()) {
            yield return null;

            timeElapsed += Time.deltaTime;
            if (timeElapsed > kTimeout) {
                isTimeout = true;
                break;
            }
        }

        //we will turn off the platform as soon
        //as it starts swaying back and forth,
        //so wait a while for this to happen
        if (!isTimeout) {
            // After waking, waits for the body to sleep again before turning simulation off.
            while (!drop.IsSleeping()) {
                yield return null;
            }
        }
        
        drop.simulated = false;
        enabled = false;
    }
}
