/*
 * Interacting with it, after the base handling, makes the linked crystal block explode.
 */
using UnityEngine;

public class InteractiveCrystalBlock : Interactive 
{
    public DestructibleExplodeBlock crystalBlock;

    protected override void DoInteractive()
    {
        base.DoInteractive();
        crystalBlock.Explode();
    }
}
