/*
 * A wind-affected bomb that explodes and is destroyed on its first collision with an object in
 * specificLayer, even during a delayed-destroy wait.
 */
using UnityEngine;

public class BombTriggerSpecific : BombNormalTrigger
{
    public LayerMask specificLayer;
    protected bool isStick;

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        if (!isStick)
        {
            GameObject contactObject = collision.gameObject;
            if ((1 << contactObject.layer & specificLayer) != 0)
            {
                isAbleToExplode = true;
                PlayHitEffect(0.5f, ImpactAttackMaterial.GeneralHard);
                DestroyObject();
            }
        }
    }
}
