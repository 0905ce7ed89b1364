using System;
using UnityEngine;

/// <summary>
/// Used for attacks that we had "remote" damage area with different duratiion.
/// Such as Purple buble attack. It follow Entity base script that contious damage
/// untile the timeLag deplete. 
/// </summary>
public class DestructibleWeaponRemote : DestructibleWeapon {
    public Collider2D damageCollider;
    /// <summary> if this weapon spawns an enemy. </summary>
    public bool spawnEnemyWhenDie;
    /// <summary> if the explosion should not be destroyed after the set time. </summary>
    public bool dontDestroyExplosion;
    /// <summary> 
    /// I make this callback to call when the object was played, not sooner.
    /// For example, I need to play the particle effect before it was enabled,
    /// so we play the particle effect first and let the object call this for spawning
    /// </summary>
    public Action<GameObject> hitObjectSpawnedCallback;

    /// <summary>
    /// Turns the damage area on or off without changing the object.
    /// </summary>
    public void EnableWeapon(bool setting) {
        damageCollider.enabled = setting;
    }

    protected override void PlayHitEffect(float time, ImpactAttackMaterial hitMaterial) {
        Vector2 locOffset = hitLocOffset;
        locOffset.x *= transform.lossyScale.x;
        Vector3 effectPos = transform.position + (Vector3)locOffset;

        var pool = PoolManager.S;
        if (!isFullCharge) {
            if (hitParticle != null) {
                GameObject particle = pool.GetObject(hitParticle, effectPos);
                // Explosions that stay are never returned to the pool on a timer.
                if (!dontDestroyExplosion) {
                    float timeForHitEffect = pool.TryGetEffectDuration(particle, time);
                    pool.ReturnToPoolAfterDelay(hitParticle, particle, timeForHitEffect);
                }
                // The callback gets the spawned particle only after it exists, so the caller can
                // set it up.
                if (hitObjectSpawnedCallback != null) {
                    hitObjectSpawnedCallback(particle);
                }
            }
        } else {
            pool.TryPlayPooledEffect(fullChargeHitParticle, effectPos);

            if (!string.IsNullOrEmpty(sfx_charge)) {
                    MusicManager.S.PlayShot(sfx_charge, effectPos);
            }
        }

        TryPlayHitSoundEffect(hitMaterial, effectPos);
    }

    /// <summary>
    /// If the weapon spawns an enemy on death, the die particle stays out of the pool.
    /// </summary>
    public override void PlayDieEffect(float time) {
        if (dieParticle != null) {
            PoolManager pool = PoolManager.S;
            GameObject particle = pool.GetObject(dieParticle, transform.position);
            if (!spawnEnemyWhenDie) {
                float timeForHitEffect = pool.TryGetEffectDuration(particle, time);
                pool.ReturnToPoolAfterDelay(dieParticle, particle, timeForHitEffect);
            }
        }

        if (!string.IsNullOrEmpty(sfx_die)) {
                MusicManager.S.PlayShot(sfx_die, transform.position);
        }
    }

}
