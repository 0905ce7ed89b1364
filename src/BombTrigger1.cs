/*
 * A destructible bomb whose explosion detaches the separate explode collider, enables it and
 * destroys it after 0.1 s. Explode runs that step and then destroys the bomb.
 */
using UnityEngine;

public class BombTrigger1 : DestructibleWeapon
{
    public Collider2D explodeCollider;

    protected override void PlayHitEffect(float time, ImpactAttackMaterial hitMaterial)
    {
        // Once the explode collider has been destroyed, later hits only log a warning and play no
        // effect or sound.
        if (explodeCollider == null)
        {
            Debug.LogWarning(gameObject.name + " explodeCollider is null or has already been destroyed");
            return;
        }

        Vector2 offsetPos = hitLocOffset;
        offsetPos.x *= transform.lossyScale.x;

        Vector3 hitPos = transform.position + (Vector3)offsetPos;
        PoolManager.S.TryPlayPooledEffect(hitParticle, hitPos);
        TryPlayHitSoundEffect(hitMaterial, hitPos);
        
        explodeCollider.transform.parent = null;
        explodeCollider.enabled = true;
        Destroy(explodeCollider.gameObject, 0.1f);
    }

    public void Explode()
    {
        PlayHitEffect(0.5f, ImpactAttackMaterial.GeneralSoft);
        DestroyObject();
    }
}
