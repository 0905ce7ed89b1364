/*
 * Runs a poison mist that switches its poison trigger off and on every repeatPeriod seconds. When
 * destroyTime is positive, it stops its particles early enough that they have faded out by
 * destroyTime.
 */
using UnityEngine;

public class MistPoison : Mist
{
    public Collider2D poisonTrigger;
    public float repeatPeriod = 4;
    public float destroyTime;

    protected ParticleSystem _particleSystem;

    void Start()
    {
        InvokeRepeating("DisableTrigger", 0f, repeatPeriod);

        if (destroyTime > 0)
        {
            _particleSystem = base.gameObject.GetComponentInChildren<ParticleSystem>();
            float maxLifetime = PoolManager.S.GetMaxLifetime(_particleSystem);
            // The stop is scheduled maxLifetime before destroyTime; e.g. destroyTime 10 and a
            // lifetime of 3 stop emission at 7 s, and the object is destroyed 3 s later.
            this.Invoke("DestroyParticle", destroyTime - maxLifetime);           
        }
    }

    void DisableTrigger()
    {
        // Turning the trigger off and straight back on through a zero-delay Invoke lets colliders
        // still inside register entering it again.
        poisonTrigger.enabled = false;

        this.Invoke("ResetTrigger", 0f);
    }

    void ResetTrigger()
    {
        poisonTrigger.enabled = true;
    }

    void DestroyParticle()
    {
        _particleSystem.Stop();
        // Cancels the repeating trigger toggle so it stops before the object is destroyed.
        CancelInvoke();
        float lifetime = PoolManager.S.GetMaxLifetime(_particleSystem);
        Destroy(base.gameObject, lifetime);
    }
}
