/*
 * On death, a web block building is moved 200 units down in its local space instead of being
 * destroyed.
 */
using UnityEngine;

public class DestructibleWebBlock : DestructibleBuilding {
    public TrapWeb belongedTrap;

    protected override void CheckDie () {
        base.CheckDie ();
        if (isDie) {
            gameObject.transform.Translate (Vector3.down * 200);
        }
    }
}
