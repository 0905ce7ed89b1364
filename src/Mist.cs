/*
 * Runs a mist that a wind weapon can blow away. On a trigger hit from a PlayerWeapon-layer object
 * whose damage matches WIND, every live particle is pushed horizontally away from the weapon. New
 * emission then stops and the mist collider turns off. Resettable mist turns emission and the
 * collider back on after resetMistTime.
 */
using UnityEngine;

public class Mist : MonoBehaviour {

    public ParticleSystem mistParticle;
    public Collider2D mistCollider;
    private ParticleSystem.Particle[] particles;                  //particle sprites of mist

    public bool isResettableMist = true;                        //check if mist can be get return after disappearing
    public float resetMistTime = 3f;                            //reset the mist time of resettable mist

    public bool isAbleBlowAway;                                 //this mist can be blow away by weapon?

    public bool disableBuildAbility = true;

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (isAbleBlowAway)
        {
            GameObject go = other.gameObject;
            // Is the trigger a weapon?
            if (go.layer == Layers.PlayerWeapon)
            {
                // Is it a wind weapon?
                Destructible ds = Destructible.TryGetDestructible(go);
                DestructibleDamage dd = ds as DestructibleDamage;
                if (dd != null && dd.MatchesDamageElement(DamageElements.WIND))
                {
                    // Speed magnitude first; it is negated when the weapon is to the right, so the
                    // particles move left, away from it.
                    float moveDirection = 10.0f;
                    if (go.transform.position.x > this.transform.position.x)
                    {
                        moveDirection *= -1f;
                    }

                    if (particles == null)
                    {
                        // Allocated once and sized to the system's maximum so GetParticles can
                        // fill every live particle.
                        particles = new ParticleSystem.Particle[mistParticle.main.maxParticles];
                    }

                    int count = mistParticle.GetParticles(particles);

                    for (int i = 0; i < count; i++)
                    {
                        ParticleSystem.Particle particle = particles[i];
                        // Speed scales with the share of life left; e.g. 2 s remaining of a 4 s
                        // lifetime gives 0.5 × 10 = 5 units per second, so older particles drift
                        // less.
                        particle.velocity = new Vector3(particle.remainingLifetime / particle.startLifetime * moveDirection, 0, 0);
                        particles[i] = particle;
                    }

                    // Only the first count entries were filled, so only those are written back.
                    mistParticle.SetParticles(particles, count);

                    ParticleSystem.EmissionModule emission = mistParticle.emission;
                    emission.enabled = false;

                    mistCollider.enabled = false;

                    if (isResettableMist)
                    {
                        this.Invoke("ResetMist", resetMistTime);
                    }
                }
            }
        }
    }

    void ResetMist()
    {
        ParticleSystem.EmissionModule emission = mistParticle.emission;
        emission.enabled = true;

        mistCollider.enabled = true;
    }
}
