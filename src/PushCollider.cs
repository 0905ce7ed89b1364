/*
 * Builds push chains: when an object on pushLayer touches this collider from the push side, it
 * gets its own PushCollider, copies direction and layer, and is parented to the pusher so it
 * travels along. A pushed object leaves the chain when it moves against pushDirection or when its
 * pusher separates from it, and two chains pushing in opposite directions destroy a trap or
 * destructible where they meet.
 */
using UnityEngine;
using System.Collections;
public class PushCollider : MonoBehaviour
{
    public LayerMask pushLayer;

    protected PushCollider connectedObject;
    protected bool isPushedObject = false;

    public int pushDirection = 1; // 水平推力方向

    public void Initial(PushCollider targetScript)
    {
        connectedObject = targetScript;
        isPushedObject = true;
        pushDirection = connectedObject.pushDirection;
        pushLayer = connectedObject.pushLayer;
        transform.parent = connectedObject.transform;
        StartCoroutine(CheckDirection());
    }

    IEnumerator CheckDirection()
    {
        float lastX = transform.position.x;
        while (connectedObject != null)
        {
            yield return null;
            // A negative product means this frame's x motion opposes pushDirection, so the object
            // detaches and removes only this component.
            if((transform.position.x - lastX) * pushDirection < 0)
            {
                transform.parent = null;
                Destroy(this);

            }
            else
            {
                lastX = transform.position.x;
            }
        }

    }

    protected void OnCollisionEnter2D(Collision2D collision)
    {

        if(((1 << collision.gameObject.layer) & pushLayer) != 0)
        {
            
            // Only pushed members of a chain destroy what they meet, and only if the other
            // collider pushes the opposite way.
            if (connectedObject != null)
            {
                PushCollider another = collision.gameObject.GetComponent<PushCollider>();
                if (another != null && another.pushDirection * pushDirection < 0)
                {

                    if(collision.gameObject.layer == LayerMask.NameToLayer("Trap"))
                    {
                        Trap trap = collision.gameObject.GetComponent<Trap>();
                        if(trap != null)
                        {
                            trap.GotDestroy();
                        }
                    }
                    else
                    {
                        DestructibleHealth destructibleHealth = collision.gameObject.GetComponent<DestructibleHealth>();
                        if (destructibleHealth != null)
                        {
                            destructibleHealth.GotDestroy();
                        }
                    }
                    
                }
            }

            // 只传递朝向正确的信息
            foreach(ContactPoint2D point in collision.contacts)
            {
                // With pushDirection 1 and the other object at x 5, a contact at x 4.5 passes
                // while one at 5.2 aborts, so only objects ahead of the pusher join.
                if((collision.gameObject.transform.position.x - point.point.x) * pushDirection <= 0)
                {
                    return;
                }
            }
            // An object that already has a PushCollider is not initialized again.
            if(collision.gameObject.GetComponent<PushCollider>() == null)
            {
                collision.gameObject.AddComponent<PushCollider>().Initial(this);
            }
        }
    }

    protected void OnCollisionExit2D(Collision2D collision)
    {
        if(((1 << collision.gameObject.layer) & pushLayer) != 0)
        {
            // Separating from the object this one is connected to ends its membership in the
            // chain.
            if(collision.gameObject.GetComponent<PushCollider>() != null
                && connectedObject == collision.gameObject.GetComponent<PushCollider>())
            {
                transform.parent = null;
                Destroy(this);
            }
        }
    }
}
