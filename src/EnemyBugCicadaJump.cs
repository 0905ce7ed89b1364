/*
 * Runs a walking cicada that hops over obstacles. On a collision it looks at contact points in
 * front of it. If the contact is a building or an unattackable layer and nothing solid sits at
 * jumpCheckPoint, it jumps instead of giving the normal hit response. Jump sets isJump, which Land
 * or a CheckLand one second later clears.
 */
using UnityEngine;

public class EnemyBugCicadaJump : EnemyGround
{
    protected const string kAnimBool_Walk = "Walk";
    public Transform jumpCheckPoint;
    public bool canJump = true;
    public string sfx_jump = "event:/enemy/onisci_marsh/cicada_jump";

    protected override void Update()
    {
        base.Update();
        anim.SetBool("Ground", grounded);
    }

    protected override void CheckHitObject(Collision2D collision)
    {
        // Uses the shared buffer only for the overlap count.
        Collider2D[] results = DamageManager.Instance.overlapResults;

        int numContactPoints = collision.contacts.Length;
        for (int i = 0; i < numContactPoints; ++i)
        {
            ContactPoint2D contPoint = collision.contacts[i];
            if (IsPointInFront(contPoint.point))
            {
                int colliderLayer = contPoint.collider.gameObject.layer;
                if (Layers.IsMatch(colliderLayer, offensiveKnockbackMask))
                {
                    // A building is jumped over only when the point above it is clear; otherwise
                    // it is attacked.
                    if (colliderLayer.Equals(Layers.Building) &&
                        !isJump && canJump &&
                        Physics2D.OverlapPointNonAlloc(jumpCheckPoint.position, results, (int)whatIsGround) == 0)
                    {
                        Jump();
                        // Only the first matching front contact is handled.
                        break;
                    }
                    HitAttackableObject();
                    break;
                }
                if (Layers.IsMatch(colliderLayer, unattackableLayer))
                {
                    if (!isJump && canJump &&
                        Physics2D.OverlapPointNonAlloc(jumpCheckPoint.position, results, (int)whatIsGround) == 0)
                    {
                        Jump();
                    }
                    else
                    {
                        HitUnAttackableObject();
                    }
                    break;
                }
            }
        }
    }

    public override void Land()
    {
        base.Land();
        isJump = false;
        anim.SetBool(kAnimBool_Walk, true);
    }

    private void Jump()
    {
        // Upward speed is a quarter of gravity's strength: with gravity -9.81 that is about 2.45,
        // and the horizontal speed is the direction value.
        Vector2 jumpVelocity = new Vector2((int)direction, -Physics2D.gravity.y * 0.25f);
        rigidBody2D.velocity = jumpVelocity;
        isJump = true;
        // A fallback that clears isJump if the cicada is grounded one second later.
        Invoke("CheckLand", 1);

        anim.SetBool(kAnimBool_Walk, false);

        musicManager.PlayShot(sfx_jump, transform.position);
    }

    private void CheckLand()
    {
        if (isJump && grounded)
        {
            isJump = false;
        }
    }
}
