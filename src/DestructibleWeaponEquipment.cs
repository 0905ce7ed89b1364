/*
 * A weapon that only hits DestructibleEnemy targets. It drops ground and environment contacts and
 * skips the base trigger handling. Each enemy hit plays the hit effect, which also fires Attack on
 * the equipment found on bindEquipmentObject, then damages the enemy and counts the hit through
 * OnGetHit.
 */
using UnityEngine;

public class DestructibleWeaponEquipment : DestructibleWeapon {
    public GameObject bindEquipmentObject;

    public IEquipmentwithAbility bindEquipment;

    protected override void Start() {
        base.Start();
        if (bindEquipmentObject != null)
            bindEquipment = bindEquipmentObject.GetComponent<IEquipmentwithAbility>();
    }

    protected override void OnTriggerEnter2D(Collider2D collider) {
        var colObj = collider.gameObject;

        if (colObj.layer == Layers.Ground || colObj.layer == Layers.Environment) {
            return;
        }

        DestructibleEnemy destructibleEnemy = Destructible.TryGetDestructible(colObj) as DestructibleEnemy;
        if (destructibleEnemy != null) {
            PlayHitEffect(-1);

            if (destructibleEnemy != null) {
                destructibleEnemy.GotTriggerin(this);
            }
            OnGetHit();
        }
    }

    /// <summary>
    /// The time argument is unused.
    /// </summary>
    public override void PlayHitEffect(float ignore = -1f) {
        base.PlayHitEffect();
        if (bindEquipment != null) {
            bindEquipment.Attack();
        }
    }

}
