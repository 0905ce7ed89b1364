/*
 * Keeps a full-charge flag, set when the charge rate is 1 or more. While the flag is set, a
 * building on the upgrade layers entering the trigger clears it.
 */
using UnityEngine;

public class UpgradeTrigger : MonoBehaviour {

  bool isFullCharge;
  public LayerMask upgradeLayer;

  void Start() {
  }

  public virtual void SetChargeRate(float chargeRate) {
    if (chargeRate >= 1) {
      isFullCharge = true;
    }
    else {
      isFullCharge = false;
    }
  }

  void OnTriggerEnter2D(Collider2D collider) {
    if (isFullCharge) {
      GameObject go = collider.gameObject;
      // Layer test: the bit 1 << layer must be set in the mask, for example layer 9 checks 512.
      if ((1 << go.layer & upgradeLayer) != 0) {
        DestructibleBuilding building = go.GetComponent<DestructibleBuilding>();
        if (building != null) {
          isFullCharge = false;
        }
      }
    }
  }
}
