/*
 * An enemy that switches between two control animations at randomized intervals and kills its
 * linked hovercraft when it dies.
 */
using UnityEngine;

public class EnemySoldierControl : Enemy
{
    private bool isControlLeft;
    public EnemyHoverCraft controlHoverCraft;
    public float switchAnimationTime = 10.0f;
    public float offset = 2.0f;

    protected override void Start()
    {
        base.Start();
        // Each interval is switchAnimationTime plus a random value in ±offset; with the defaults,
        // that is 8 to 12 seconds.
        Invoke("ChangeControl", switchAnimationTime + Random.Range(-offset,offset));
    }

    private void ChangeControl()
    {
        // Both branches schedule the next call, so the animations keep alternating.
        if (isControlLeft == false)
        {
            PlayAnimation("ControlLeft");
            isControlLeft = true;
            Invoke("ChangeControl", switchAnimationTime + Random.Range(-offset, offset));
        }
        else
        {
            PlayAnimation("ControlRight");
            isControlLeft = false;
            Invoke("ChangeControl", switchAnimationTime + Random.Range(-offset, offset));
        }
    }

    public override void Die()
    {
        base.Die();
        controlHoverCraft.Die();
    }
}
