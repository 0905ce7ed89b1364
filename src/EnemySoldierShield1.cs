/*
 * Shield soldier that attacks whenever a target enters its front view field. After each attack it
 * waits attackCooldown seconds and attacks again if a target is still there and it is alive.
 * AttackForceEvent pushes it by attackForce in its facing direction. Contacts on the shield
 * collider that land below the front foot's center are logged and kept from the base hit handling;
 * DisArm drops the shield reference, which turns that check off.
 */
using UnityEngine;
using System.Collections;

public class EnemySoldierShield1 : EnemyGround, IEquipment {

    [FMODUnity.EventRef]
    public string sfxAttack = "event:/enemy/shield_soldier/attack";

    public float attackCooldown = 0.1f;
    public Vector2 attackForce;
    public Collider2D shieldCollider;

    protected override void Attack() {
        base.Attack();
        StopMovement();

        MusicManager.S.PlayShot(sfxAttack, transform.position);
    }

    public void AttackForceEvent() {
        ApplyForce(attackForce, (int)direction);
    }

    protected override void FinishAttack() {
        base.FinishAttack();
        ResumeMovement();
        StartCoroutine(CheckAfterAttack());
    }

    protected IEnumerator CheckAfterAttack() {
        yield return new WaitForSeconds(attackCooldown);
        // State is checked again because the soldier may have died or started attacking during the
        // wait.
        if(!isAttacking && !_isDead && frontViewField.targets.Count > 0) {
            Attack();
        }
    }

    protected override void SeeFrontTargetIn(GameObject target) {
        if(!isAttacking) {
            Attack();
        }
    }

    public void DisArm(int equipment) {
        // The equipment argument is not used; any call removes the shield.
        shieldCollider = null;
    }

    protected override void CheckHitObject(Collision2D collision) {
        // Only the first contact point is examined.
        var contact = collision.contacts[0];
        if(contact.otherCollider == shieldCollider) {
            var frontFootHitPoint = groundCheck.GetFrontFootInfo().collider.bounds.center.y;
            // A contact lower than the centre of the front-foot collider's bounds counts as the
            // shield touching ground, so it is skipped.
            if(contact.point.y < frontFootHitPoint) {
                Debug.LogWarning(name + ": shield is hitting ground below foot, please adjust collider size" + 
                                " (contactY " + contact.point.y + ", footY " + frontFootHitPoint + ")");
                return;
            }
        }
        base.CheckHitObject(collision);
    }
}
