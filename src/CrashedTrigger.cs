/*
 * Turns a separate death collider on while an object on the chosen layers enters this trigger, and
 * off when such an object leaves.
 */
using UnityEngine;

public class CrashedTrigger : MonoBehaviour {
    public LayerMask detectCrashLayer;
    public Collider2D instanceDeathCollider;

    void Start() {
        
    }

    void OnTriggerEnter2D(Collider2D collider) {
        GameObject obj = collider.gameObject;
        // The layer index is shifted into its bit and tested against the mask; for example, layer
        // 8 gives 256.
        if ((1 << obj.layer & (int)detectCrashLayer) != 0) {
            instanceDeathCollider.enabled = true;
        }
    }
    void OnTriggerExit2D(Collider2D collider) {
        GameObject obj = collider.gameObject;
        if ((1 << obj.layer & (int)detectCrashLayer) != 0) {
            instanceDeathCollider.enabled = false;
        }
    }

}
