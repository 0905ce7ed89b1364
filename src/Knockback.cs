/*
 * On a 2D collision with an object in the target layers that has a Rigidbody2D, plays the hit
 * trigger, turns the movement to face the contact, and sets velocities that push both bodies
 * apart.
 */
using UnityEngine;

public class Knockback : MonoBehaviour
{
    protected const string kAnimTrigger_Hit = "Hit";

    public Movement movement;
    public LayerMask targetLayers;
    public Animator animator;

    public Vector2 knockbackForceSelf = Vector2.zero;
    public Vector2 knockbackForceOther = Vector2.one;

    public void OnCollisionEnter2D(Collision2D collision)
    {
        // Shifts 1 by the hit object's layer and masks it with targetLayers; a zero result means
        // that layer isn't targeted.
        if ((1 << collision.gameObject.layer & targetLayers) == 0)
        {
            return;
        }

        var targetRigidbody = Destructible.TryGetComponent<Rigidbody2D>(collision.gameObject);
        if (targetRigidbody == null)
        {
            Debug.LogWarning(this + " hit " + collision.gameObject + " but no rigidbody");
            return;
        }

        animator.SetTrigger(kAnimTrigger_Hit);

        float dirX = collision.contacts[0].point.x - transform.position.x;
        float dirXSign = Mathf.Sign(dirX);
        if (!movement.IsSameDirection(dirX))
        {
            movement.ReverseDirection();
        }

        if (knockbackForceSelf != Vector2.zero)
        {
            Vector2 myKnockbackForce = knockbackForceSelf;
            // Forces self knockback away from the contact: with the contact to the right, an x of
            // +3 becomes -3.
            if (Mathf.Sign(myKnockbackForce.x) == dirXSign)
            {
                myKnockbackForce.x *= -1f;
            }
            movement.rigidbody.velocity = myKnockbackForce;
        }

        if (knockbackForceOther != Vector2.zero)
        {
            Vector2 otherKnockbackForce = knockbackForceOther;
            // Forces the other body's knockback x toward the contact's side, carrying it away from
            // this object.
            if (Mathf.Sign(otherKnockbackForce.x) != dirXSign)
            {
                otherKnockbackForce.x *= -1f;
            }
            targetRigidbody.velocity = otherKnockbackForce;
        }
    }
}
