/*
 * Plays landing sounds for items. A collision counts as a landing when the other object is below
 * the item, the item is falling faster than 0.1 units per second, and the other object is on a
 * ground layer. The sound is chosen from the item size and the other object's tag. Particle
 * collisions play a separate sound, at most maxCollisionSFX times per enable.
 */
using UnityEngine;

public class PlayItemLandSFX : MonoBehaviour
{
    public Rigidbody2D _rigidbody;

    public ImpactAttackSize itemSize = ImpactAttackSize.Medium;

    [FMODUnity.EventRef]
    public string sfxParticleCollision;
    public int maxCollisionSFX = 2;
    private int _particleCollisionCount;

    protected void OnEnable()
    {
        // Resets the cap each time the object is enabled, so a re-enabled object can play the
        // particle sound again.
        _particleCollisionCount = 0;
    }

    protected void OnCollisionEnter2D(Collision2D collision)
    {
        PlayItemLandSFX.HandleCollision(itemSize, transform, _rigidbody.velocity, collision);
    }

    /// <summary>
    /// Static so other items can pass their own size, transform and velocity; it compares pivot
    /// positions, not contact points, to decide what is below.
    /// </summary>
    public static void HandleCollision(ImpactAttackSize itemSize, Transform itemTransform, Vector3 itemVelocity, Collision2D collision)
    {
        GameObject other = collision.gameObject;
        Transform otherTransform = other.transform;

        Vector3 myPosition = itemTransform.position;
        if (otherTransform.position.y < myPosition.y && itemVelocity.y < -0.1f)
        {
            if (Layers.IsMatch(other.layer, Layers.GroundMask))
            {
                MusicManager.S.PlayItemLandingShot(itemSize, other.tag, myPosition);
            }
        }
    }

    protected void OnParticleCollision(GameObject other)
    {
        if (_particleCollisionCount < maxCollisionSFX)
        {
            _particleCollisionCount++;
            MusicManager.S.PlayShot(sfxParticleCollision, other.transform.position);
        }
    }
}
