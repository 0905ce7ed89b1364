/*
 * Runs a switch that is pressed by landing on it. Objects in interactiveLayer that have a
 * Rigidbody2D and touch it only from above are tracked. The first one activates the switch if it
 * has not yet been triggered, and the switch reactivates once the last tracked object leaves.
 */
using UnityEngine;

public class MushroomTrigger : SinkSwitch {

    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        GameObject colliderObject = collision.gameObject;

        // Any contact point below the top of buttonCollider rejects the whole collision, so side
        // or underside touches never press the switch.
        foreach (ContactPoint2D point in collision.contacts)
        {
            if (point.point.y < buttonCollider.bounds.max.y)
            {
                return;
            }
        }

        if ((1 << colliderObject.layer & interactiveLayer) != 0 && colliderObject.GetComponent<Rigidbody2D>() != null)
        {
            if (!interactiveObjects.Contains(colliderObject))
            {
                interactiveObjects.Add(colliderObject);

                if (!isBeenTriggered)
                {
                    ActivateSwitch();
                }
            }
        }
    }

    protected virtual void OnCollisionExit2D(Collision2D collision)
    {
        GameObject colliderObject = collision.gameObject;

        if (interactiveObjects.Contains(colliderObject))
        {
            interactiveObjects.Remove(colliderObject);

            if (interactiveObjects.Count == 0)
            {
                Reactivate();
            }
        }
    }
}
