/*
 * Detaches the laser trail from the bullet on both destroy paths, so the trail outlives it.
 */
using UnityEngine;

public class DestructibleLaserBullet : DestructibleWeapon {
    public Transform laserTrail;

    public override void DestroyObject() {
        base.DestroyObject();
        laserTrail.transform.SetParent(null);
    }

    protected override void OnDestroy() {
        laserTrail.transform.SetParent(null);
        base.OnDestroy();
    }

}
