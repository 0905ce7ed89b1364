/*
 * Runs a mist that, when destroyTime is non-zero, stops its particles after destroyTime seconds
 * and destroys itself once they have faded. ResetMistTime restarts that countdown.
 */
using UnityEngine;
using System.Collections;

public class MistwithLifeTime : Mist
{
    public float destroyTime;

    protected ParticleSystem particleSystem;

    void Start()
    {
        if (destroyTime != 0)
        {
            particleSystem = base.gameObject.GetComponentInChildren<ParticleSystem>();
            StartCoroutine("DestroyParticle");
        }
    }

    IEnumerator DestroyParticle()
    {
        yield return new WaitForSeconds(destroyTime);

        particleSystem.Stop();

        float lifetime = PoolManager.S.GetMaxLifetime(particleSystem);
        Destroy(this.gameObject, lifetime);

        //hack for almost instant removal of collider disconect
        mistCollider.transform.position -= Vector3.down * 200;
    }

    public void ResetMistTime()
    {
        // Started by name so it can be stopped by name and restarted with the full wait.
        StopCoroutine("DestroyParticle");
        StartCoroutine("DestroyParticle");
    }
}
