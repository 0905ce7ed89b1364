/*
 * On becoming a block, also turns on its damage trigger.
 */
using UnityEngine;

public class CrystalBlock : Block 
{
    public Collider2D damageTrigger;

    public override void SetBlock()
    {
        base.SetBlock();
        damageTrigger.enabled = true;
    }
}
