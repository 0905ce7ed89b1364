/*
 * A building whose parent object moves with it: riding a platform reparents the grandparent
 * transform rather than this one, and leaving a platform restores the grandparent saved at Start.
 * It destroys any resource-layer object it touches and takes enemy contact damage directly, with
 * no aura, invincibility or damage-time check. On death it either ends the game or destroys its
 * parent object, as chosen by gameOverIfDies.
 */
using UnityEngine;

public class DestructibleDrill : DestructibleBuilding {
    public bool gameOverIfDies;
    private Transform originalParent;

    protected override void Start() {
        base.Start();
        // Needs at least two ancestors; the parent's own parent is saved so it can be restored
        // after platforms.
        originalParent = transform.parent.parent;
    }

    protected override void OnCollisionEnter2D(Collision2D collision) {
        GameObject collideObject = collision.gameObject;
        if (collideObject.layer == Layers.Resource) {
            // Resources are destroyed, and the layer checks below still run for that object.
            Destroy (collideObject);
        }
        Transform contactTransform = collideObject.transform;

        Destructible newDestructible = Destructible.TryGetDestructible (collideObject);
        if (collideObject.layer == Layers.Enemy) {
            DestructibleDamage contactDestruct = newDestructible as DestructibleDamage;
            if (contactDestruct == null) {
                return;
            }

            PlayHitEffect (4);
            dmgTaken = contactDestruct.GetDamage();
            TakeDamage(dmgTaken);
            CheckDie();
        } else if (collideObject.CompareTag("MovingPlatform")) {
            if (contactTransform.position.y < transform.position.y) {
                stickPlatform = contactTransform;
                transform.parent.parent = stickPlatform;
                Rigidbody2D rigid = Destructible.TryGetComponent<Rigidbody2D>(collideObject);
                if (rigid == null)
                {
                    rigid = collideObject.AddComponent<Rigidbody2D>();
                    rigid.gravityScale = 0;
                    rigid.isKinematic = true;
                }
            }
        }
        else if (collideObject.layer == Layers.Building) {
            // A building below passes on its platform, and the grandparent is moved under it only
            // when that platform exists.
            if (contactTransform.position.y < transform.position.y) {
                DestructibleBuilding castTower = newDestructible as DestructibleBuilding;
                stickPlatform = castTower.GetStickPlatform();
                if (stickPlatform != null) {
                    transform.parent.parent = stickPlatform;
                }
            }
        }
    }

    protected override void CheckDie () {
        base.CheckDie();
        if (isDie && gameOverIfDies) {
            GameManager.S.EndGame ("The drill was destroyed...", true);
        } else if(isDie) {
            Destroy(transform.parent.gameObject);
        }
    }

    protected override void OnCollisionExit2D (Collision2D collision) {
        GameObject collideObject = collision.gameObject;
        if (collideObject.CompareTag ("MovingPlatform")) {
            transform.parent.parent = originalParent;
        }
    }
}
