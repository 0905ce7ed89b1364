/*
 * Spawns the cyclone prefab here every repeatRate seconds and sends it upward at 10 units per
 * second. Each copy is removed after one second, and spawning continues until CancelCyclone stops
 * it.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class Cyclone : MonoBehaviour {
    public GameObject cyclone;
    public float repeatRate = 1f;

    void Start() {
        InvokeRepeating("GenerateCyclone", 0f, repeatRate);
    }

    private void Update() {
        
    }

    public void GenerateCyclone() {
        var go = Instantiate(cyclone, transform.position, Quaternion.identity);
        go.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 10);
        Destroy(go, 1f);
    }
    public void CancelCyclone() {
        CancelInvoke("GenerateCyclone");
    }
}
