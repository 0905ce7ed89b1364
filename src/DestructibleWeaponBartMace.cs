/*
 * Start only logs an error, and the inherited Start setup never runs.
 */
using UnityEngine;

public class DestructibleWeaponBartMace : DestructibleWeaponBart {

    protected override void Start()
    {
        Debug.LogError("DestructibleWeaponBartMace is deprecated");
    }
}
