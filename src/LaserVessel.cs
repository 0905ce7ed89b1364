/*
 * Runs a charge meter fed by laser hits. Colliders on checkLayer whose Destructible has the laser
 * weapon type are tracked, and while any of them stays enabled the StartCharge coroutine fills the
 * charge over fullChargeTime and sets the charge bar's height. Reaching full charge activates
 * every listed ActiveObject once. When no laser colliders remain, StartDecreasing drains the
 * charge at decreaseRate and deactivates the objects at zero. isPlatformActive keeps activations
 * and deactivations paired, and both coroutines are started and stopped by name so that a new hit
 * can cancel a drain in progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//玻璃管
public class LaserVessel : MonoBehaviour {
    public LayerMask checkLayer;//can hit
    public ActiveObject[] platforms;
    public Transform chargeBar;

    private bool isCharging;
    private bool isFullCharge;
    private bool isPlatformActive;
    private float curCharge;

    public float fullChargeTime = 3.0f;//charge full time
    [Range(0.0f, 1.0f)]
    public float decreaseRate = 0.8f;//decreaseTime

    private List<Collider2D> currentLaserCollider = new List<Collider2D>();

    private void OnTriggerEnter2D(Collider2D coll) {
        GameObject other = coll.gameObject;
        // Tests the collider's layer bit against the mask.
        if ((1 << other.layer & checkLayer.value) != 0) {
            DestructibleDamage destructible = Destructible.TryGetDestructible(other) as DestructibleDamage;
            if (destructible.weaponType != WeaponTypes.LASER) {
                return;
            }
            // A collider that is already tracked is not added twice.
            if (currentLaserCollider.Contains(coll)) {
                return;
            }
            currentLaserCollider.Add(coll);
            if (!isCharging) {
                // A new hit stops any drain and resumes charging from the current value.
                StopCoroutine("StartDecreasing");
                StartCoroutine("StartCharge");
            }
        }
    }

    private void ActivePlatform() {
        if (isPlatformActive) {
            return;
        }
        isPlatformActive = true;
        foreach (ActiveObject script in platforms) {
            script.ActiveTrigger();
        }
    }

    private void DeactivePlatform() {
        if (!isPlatformActive) {
            return;
        }
        isPlatformActive = false;
        foreach (ActiveObject script in platforms) {
            script.DeactiveTrigger();
        }
    }

    private IEnumerator StartCharge() {
        isCharging = true;
        while (currentLaserCollider.Count != 0) {
            if (!isFullCharge) {
                curCharge += Time.deltaTime;
                if (curCharge >= fullChargeTime) {
                    curCharge = fullChargeTime;
                    isFullCharge = true;
                    ActivePlatform();
                }
                // The bar height scales from 0 to 0.75 as the charge goes from empty to full; 1.5
                // of 3 seconds gives 0.375.
                chargeBar.localScale = new Vector3(0.16f, (curCharge / fullChargeTime) * 0.75f, 1.0f);
            }
            int colliderNumber = currentLaserCollider.Count;
            // Disabled colliders count as gone; stepping i back after RemoveAt keeps the next
            // entry from being skipped.
            for (int i = 0; i < colliderNumber; i ++) {
                if (!currentLaserCollider[i].enabled) {
                    currentLaserCollider.RemoveAt(i);
                    --i;
                    --colliderNumber;
                }
            }
            yield return null;
        }
        // Reached once the tracked list is empty.
        StartCoroutine("StartDecreasing");
    }

    private IEnumerator StartDecreasing() {
        isFullCharge = false;
        isCharging = false;
        while (curCharge > 0) {
            // With decreaseRate 0.8, a full 3-second charge takes 3.75 seconds to drain.
            curCharge -= Time.deltaTime * decreaseRate;
            if (curCharge <= 0) {
                curCharge = 0;
            }
            chargeBar.localScale = new Vector3(0.16f, (curCharge / fullChargeTime) * 0.75f, 1.0f);
            yield return null;
        }
        // Platforms are deactivated only after the charge reaches zero, and only if they were
        // activated.
        DeactivePlatform();
    }
}
