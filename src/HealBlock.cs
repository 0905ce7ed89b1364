/*
 * Becoming a block also enables the slow trigger and shows its sprite.
 */
using UnityEngine;

public class HealBlock : Block 
{
    public Collider2D slowTrigger;
    public SpriteRenderer slowSprite;

    public override void SetBlock()
    {
        base.SetBlock();
        slowTrigger.enabled = true;
        slowSprite.enabled = true;
    }
}
