/*
 * Holds a switch-driven link to a falling object: Start looks up the InteractiveFallingObject
 * component on the assigned platform object and keeps it.
 */
using UnityEngine;

public class InteractiveFallingObject_Control : ActiveObject {
    public GameObject currentPlatform;//platform prefab
    protected InteractiveFallingObject fallObject;//drop platform script
    public float respawnTime = 5.0f;
	
    void Start() {
        fallObject = currentPlatform.GetComponent<InteractiveFallingObject>();
    }
}
