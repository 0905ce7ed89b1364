using UnityEngine;

/// <summary>
/// A placed trap. Besides the Buildable lifecycle it rides what it lands on: a moving platform it
/// falls onto becomes its parent, and a building or trap placed on top of it is carried along.
/// </summary>
public class Trap : Buildable
{
    protected Transform stickPlatform;
    protected GameObject onTopBuilding;

    public void SetOntopBuilding(GameObject targetBuilding)
    {
        onTopBuilding = targetBuilding;
    }

    public Transform GetStickPlatform()
    {
        return stickPlatform;
    }

    public void DropOnMovingPlatform(Transform targetPlatform)
    {
        // Already on this platform: also ends the recursion up a stack of items.
        if (stickPlatform == targetPlatform) {
            return;
        }
        stickPlatform = targetPlatform;
        SetParent(stickPlatform);
        if (onTopBuilding != null) {
            DestructibleBuilding castTower = onTopBuilding.GetComponent<DestructibleBuilding>();
            if (castTower != null) {
                castTower.DropOnMovingPlatform(stickPlatform);
            } else {
                Trap castTrap = onTopBuilding.GetComponent<Trap>();
                if (castTrap != null) {
                    castTrap.DropOnMovingPlatform(stickPlatform);
                }
            }
        }
    }

    public void ExitMovingPlatform()
    {
        // No parent means nothing to detach, which also stops the recursion once free.
        if (transform.parent == null) {
            return;
        }
        stickPlatform = null;
        SetParent(null);
        if (onTopBuilding != null) {
            DestructibleBuilding castTower = onTopBuilding.GetComponent<DestructibleBuilding>();
            if (castTower != null) {
                castTower.ExitMovingPlatform();
            } else {
                Trap castTrap = onTopBuilding.GetComponent<Trap>();
                if (castTrap != null) {
                    castTrap.ExitMovingPlatform();
                }
            }
        }
    }

    /// <summary>
    /// Smashed outright (crushed, plowed, bitten): a trap with health takes its full health as
    /// damage and so dies as usual (or breaks); one without is destroyed.
    /// </summary>
    public virtual void GotDestroy()
    {
        if (destructibleBuilding != null) {
            destructibleBuilding.GotDestroy();
        } else {
            Destroy(gameObject);
        }
    }

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        base.OnCollisionEnter2D(collision);

        GameObject collideObject = collision.gameObject;
        Transform contactTransform = collideObject.transform;
        if (collideObject.layer == Layers.Building || collideObject.layer == Layers.Trap) {
            // Only an item below this one carries it.
            if (contactTransform.position.y >= transform.position.y) {
                return;
            }
            DestructibleBuilding building = collideObject.GetComponent<DestructibleBuilding>();
            Trap trap = collideObject.GetComponent<Trap>();
            if (building != null) {
                building.SetOntopBuilding(gameObject);
                stickPlatform = building.GetStickPlatform();
            } else if (trap != null) {
                trap.SetOntopBuilding(gameObject);
                stickPlatform = trap.GetStickPlatform();
            }
            if (stickPlatform != null) {
                SetParent(stickPlatform);
            }
        } else if (collideObject.CompareTag("MovingPlatform")) {
            // A contact below this trap's origin means it stands on the platform.
            if (collision.contacts.Length > 0 && collision.contacts[0].point.y < transform.position.y) {
                stickPlatform = null;
                DropOnMovingPlatform(contactTransform);
            }
        }
    }

    protected virtual void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("MovingPlatform")) {
            ExitMovingPlatform();
        }
    }
}
