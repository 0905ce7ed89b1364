/*
 * Passes the first interaction on to the linked bubble as damage. Reset clears both flags, refills
 * health and removes fire so the bubble can be triggered again.
 */
using UnityEngine;

public class InteractiveSnowflyBubble : DestructibleInteractive
{
    public SnowflyBubble bubble;

    protected override void DoInteractive(DestructibleDamage damage)
    {
        if (!isBeenInteractive)
        {
            isBeenInteractive = true;
            bubble.GetDamage(damage);
        }
    }

    public void Reset()
    {
        isBeenInteractive = false;
        isDie = false;
        health.SetHP(health.maxHP);

        RemoveFire();
    }

    protected override void CheckDie()
    {
        if (health.currHP <= 0 && !isDie)
        {
            isDie = true;
            // Death rather than a hit triggers this path, so no damage object is passed.
            DoInteractive(null);
        }
    }
}
