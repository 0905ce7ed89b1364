/*
 * Generic base that stores the first awakened T in a static field, destroys later duplicate
 * components, and clears the field when that instance is destroyed.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

    protected static T _instance;

    public static T Instance {
        get {
            return _instance;
        }
    }

    protected virtual void Awake() {
        if (_instance != null) {
            Debug.LogWarning("Instance " + _instance + " already exists");
            Destroy(this);
            return;
        }
        _instance = this as T;
    }

    protected virtual void OnDestroy() {
        if (_instance == this) {
            _instance = null;
        }
    }
}
