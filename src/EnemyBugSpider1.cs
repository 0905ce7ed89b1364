/*
 * A ground enemy that can also crawl upside-down on a ceiling and fall off it. On the ceiling it
 * runs with gravity scale -1 and an upward ground vector, and Drop reverses this: it rotates 180
 * degrees, restores gravity 1 and clears grounded, and Land then resumes movement. Drop is reached
 * from a ledge, a blocking hit, low HP or a target in the drop view field. A ground spider in a
 * wind field that touches an unattackable surface above it calls GrabCeiling, which applies the
 * mirror-image changes.
 */
using UnityEngine;
using System;

public class EnemyBugSpider1 : EnemyGround {

    // Flags
    public bool isOnCeiling = false;
    /// <summary>
    /// When positive, Awake turns willDropAttack off, so falling is triggered by health in GetHit
    /// instead of by sight; GetHit drops once HP is at or below this value.
    /// </summary>
    public int belowHealthDrop = 0;
    [Tooltip("If isOnCeiling and willDropAttack are set, it will drop if a target enters this ViewField")]
    public ViewField dropViewField;
    public bool willDropAttack = true;

    // Overrided methods

    protected override void Awake() {
        if (isOnCeiling) {
            // A ceiling spider authored with negative Y scale is normalised: Y is made positive
            // and the same upside-down look is produced by a 180 degree Z rotation, then Flip
            // keeps the facing consistent.
            Vector3 localScale = transform.localScale;
            _groundVector = new Vector2(0f, 1f);

            if (localScale.y < 0f) {
                localScale.y *= -1;
                transform.localScale = localScale;

                Quaternion localQuaternion = transform.localRotation;
                localQuaternion = Quaternion.Euler(0, 0, 180) * localQuaternion;
                transform.localRotation = localQuaternion;

                Flip();
                // Cancelling the pending ResetVars and calling it directly applies the reset now,
                // before base.Awake, instead of after a delay.
                CancelInvoke("ResetVars");
                ResetVars();
            }
        }

        // Runs after the orientation above is settled, so the base setup sees the final scale and
        // rotation.
        base.Awake();

        if (!isOnCeiling) {
            // Crawl on the ground
            this.rigidBody2D.gravityScale = 1;
            this.willDropAttack = false;
        } else {
            // Crawl on the ceiling
            this.rigidBody2D.gravityScale = -1;
            if (belowHealthDrop > 0) {
                this.willDropAttack = false;
            }
        }
    }

    protected override void Start() {
        base.Start();

        // Must run after Awake has settled willDropAttack; the event is only subscribed when the
        // field is active.
        dropViewField.gameObject.SetActive(willDropAttack);
        if (willDropAttack) {
            dropViewField.SeeTargetInEvent += SeeDropTargetIn;
        }
    }

    public override void SetDirectionAbsolute(Directions newDirection) {
        if (isOnCeiling) {
            // The body is rotated 180 degrees on the ceiling, so a world-space direction maps to
            // the opposite local one.
            newDirection = DirectionUtil.Flip(newDirection);
        }
        SetDirection(newDirection);
    }

    protected override void Update() {
        // The Update method from abstract class EnemyGround
        base.Update();

        // A non-patrolling ceiling spider falls at the edge of the ceiling instead of turning
        // back.
        if (grounded && isOnCeiling && !isPatrol && !IsFrontFootGrounded()) {
            Drop();
        }
    }

    protected override void CheckHitObject(Collision2D collision) {
        // Contacts whose layer is in neither mask are skipped; the first contact that decides an
        // action ends the loop.
        int collisionCount = collision.contacts.Length;
        for (int i = 0; i < collisionCount; i++) {
            ContactPoint2D contact = collision.contacts[i];

            int collisionLayer = contact.collider.gameObject.layer;
            bool isMatchAttackableMask = Layers.IsMatch(collisionLayer, offensiveKnockbackMask);
            bool isMatchUnattackableLayer = Layers.IsMatch(collisionLayer, unattackableLayer);
            if (!isMatchAttackableMask && !isMatchUnattackableLayer) {
                continue;
            }

            Vector2 collisionPointRelative = contact.point;
            Vector2 collisionPoint = contact.point;

            if (IsPointInFront(collisionPoint)) {
                // Check collision on the forward side
                if (isMatchAttackableMask) {
                    HitAttackableObject();
                    break;
                } else if (isMatchUnattackableLayer) {
                    HitUnAttackableObject();
                    break;
                }
            } else if (!this.isOnCeiling && isMatchUnattackableLayer && windFields.Count > 0) {
                // Hit the ceiling when in wind field
                Vector2 colliderPoint = collision.contacts[i].otherCollider.bounds.center;
                // -_groundVector points away from the current ground, so this accepts only
                // contacts lying within 90 degrees of straight up from otherCollider's centre.
                if (IsFacingSameDirection(-_groundVector, collisionPointRelative - colliderPoint, 90f)) {
                    GrabCeiling();
                    break;
                }
            }

        }
    }

    protected override void HitUnAttackableObject() {
        if (isOnCeiling && !isPatrol) {
            Drop();
        } else {
            this.justChangedDirection = false;
            this.rigidBody2D.velocity = Vector2.zero;
            Flip();
        }
    }

    /// <summary>
    /// Replaces the base reaction entirely; the only effect is the health-based drop.
    /// </summary>
    public override void GetHit(DestructibleDamage collisionDestruct) {
        if (isOnCeiling && destructible.GetHP() <= belowHealthDrop) {
            Drop();
        }
    }

    private void Drop() {
        // The view field is disabled so it cannot trigger another drop while falling.
        StopMovement();
        dropViewField.gameObject.SetActive(false);

        Quaternion localQuaternion = transform.localRotation;
        localQuaternion = Quaternion.Euler(0, 0, 180) * localQuaternion;
        transform.localRotation = localQuaternion;

        _groundVector = Vector2.down;
        originGravity = 1;
        this.rigidBody2D.gravityScale = 1;
        isOnCeiling = false;
        // With grounded false, Update's ledge check stays idle until the spider lands again.
        grounded = false;
        Flip();
    }

    public override void Land() {
        // Pairs with Drop's StopMovement: the spider walks again once it touches ground.
        ResumeMovement();
    }

    private void GrabCeiling() {
        // Mirror of Drop: rotate back, gravity -1 and ground vector up, so the spider sticks to
        // the surface it just touched.
        dropViewField.gameObject.SetActive(true);

        Quaternion localQuaternion = transform.localRotation;
        localQuaternion = Quaternion.Euler(0, 0, 180) * localQuaternion;
        transform.localRotation = localQuaternion;

        _groundVector = Vector2.up;
        this.rigidBody2D.gravityScale = -1;
        isOnCeiling = true;
        grounded = false;
        Flip();
    }

    protected void SeeDropTargetIn(GameObject target) {
        if (isOnCeiling) {
            Drop();
        }
    }

}
