using System;
using UnityEngine;

// Q: why do I need this DestructInitializer script?
// A: when having a destructible gameobjects in the scene
//    the OnDestroyEvent cannot be found by the DestructWaitingSystem

[Obsolete]
public class DestructInitializer : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {
        // Registers this object once, at Start.
        DestructWaitingList.S.RegisterObject(this.gameObject);
    }
}
