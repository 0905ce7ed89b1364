/*
 * A wind-affected bomb that sticks to the first object in stickyLayer it touches, by collision or
 * trigger. It explodes timeToDestroy seconds after Start whether or not it has stuck.
 */
using UnityEngine;

public class BombTriggerSticky : BombNormalTrigger
{
    public LayerMask stickyLayer;
    public float timeToDestroy = 2f;
    protected bool isStuck;

    protected override void Start()
    {
        base.Start();

        WaitAndDestroy(timeToDestroy);
    }

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        OnTriggerEnter2D(collision.collider);
    }

    protected override void OnTriggerEnter2D(Collider2D collider)
    {
        if (!isStuck)
        {
            GameObject contactObject = collider.gameObject;
            if (Layers.IsMatch(contactObject.layer, stickyLayer))
            {
                if (rigidBody2D != null)
                {
                    // Making the body kinematic and zeroing its motion keeps physics from moving
                    // it. SetParent with worldPositionStays true keeps its world position, so from
                    // then on it moves with the object.
                    rigidBody2D.isKinematic = true;
                    rigidBody2D.velocity = Vector2.zero;
                    rigidBody2D.angularVelocity = 0.0f;
                }
                isStuck = true;
                this.transform.localRotation = Quaternion.identity;
                this.transform.SetParent(contactObject.transform, true) ;

            }
        }
    }
}
