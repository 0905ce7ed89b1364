/*
 * Drops when a target enters its view field by toggling FreezePositionY with XOR, then disables
 * the trigger so the toggle, which a second call would undo, happens once.
 */
using UnityEngine;

public class EnemyFlyDropPoly : EnemyGround, IViewField
{
    public Collider2D viewFieldTrigger;

    public void Drop()
    {
        rigidBody2D.constraints ^= RigidbodyConstraints2D.FreezePositionY;
    }

    public void SeeTargetIn(int viewField, GameObject target)
    {
        Drop();
        viewFieldTrigger.enabled = false;
    }

    public void SeeTargetOut(int viewField, GameObject target)
    {
    }
}
