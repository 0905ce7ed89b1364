/*
 * Base for projectile weapons. It spawns ammo at the hero's fire angle and tags the hero as its
 * source, plays a shell effect shortly after each shot, and supplies random spread that grows with
 * rapid fire and decays over time through a coroutine.
 */
using System.Collections;
using UnityEngine;

public class HeroWeaponProjectile : HeroWeapon
{
    /// <summary>
    /// Maps accumulated accuracy time to spread in degrees; the default goes from 0 at time 0 to 5
    /// at time 1.
    /// </summary>
    public AnimationCurve weaponAccuracy = AnimationCurve.Linear(0f, 0f, 1f, 5f);
    public float bulletSpeed;
    public float bulletExistTime;

    public float accuracyTimeOffset = 0.2f;
    public float accuracyResetSpeed = 0.1f;

    protected float _accuracyTime;
    protected Coroutine _accuracyCoroutine;

    /// <summary>
    /// Drains _accuracyTime by accuracyResetSpeed per second and then clears the handle so the next
    /// shot can start it again; at 0.1 per second, 0.6 takes 6 s.
    /// </summary>
    protected IEnumerator ResetAccuracy()
    {
        while (_accuracyTime > 0)
        {
            yield return null;
            _accuracyTime -= accuracyResetSpeed * Time.deltaTime;
        }

        _accuracyTime = 0f;
        _accuracyCoroutine = null;
    }

    protected override GameObject InstantiateAmmoPrefab(float ignore = 0f, bool bIgnore = true)
    {
        // The arguments are ignored; the base always receives the hero's current fire angle and
        // false.
        GameObject projectile = base.InstantiateAmmoPrefab(controlHero.fireAngle, false);
        Projectile p = projectile.GetComponent<Projectile>();
        if (p != null)
        {
            p.SetSource(controlHero);
        }
        return projectile;
    }

    protected void AddBulletShell()
    {
        if (bulletShell != null)
        {
            Vector3 offset = fireAmmoPosition;
            // fireAmmoPosition is authored for facing right, so its x is mirrored when the hero
            // faces left.
            if (controlHero.direction == Directions.LEFT)
            {
                offset.x *= -1;
            }
            PoolManager.S.TryPlayPooledEffect(bulletShell, transform.position + offset);
        }
    }

    protected override void AddProjectileFireParticle(float curCharge, float fireAngle = 0f)
    {
        // Shell ejection is delayed to 80% of normalFireRate after the shot.
        Invoke("AddBulletShell", normalFireRate * 0.8f);
        base.AddProjectileFireParticle(curCharge, fireAngle);
    }

    protected float GetFireAngleDeviation()
    {
        // An accuracyTimeOffset of zero or less turns spread off completely.
        if (accuracyTimeOffset > 0f)
        {
            // With the defaults, the first shot reads the curve at 0 and gets 0°, and the time
            // rises to 0.2; a quick second shot reads 1° and randomly flips it to -1°.
            float fireAngle = weaponAccuracy.Evaluate(_accuracyTime);
            if (Random.value > 0.5f)
            {
                fireAngle *= -1;
            }

            _accuracyTime += accuracyTimeOffset;
            
            if (_accuracyCoroutine == null)
            {
                _accuracyCoroutine = StartCoroutine(ResetAccuracy());
            }

            return fireAngle;
        }
        return 0f;
    }

    /// <summary>
    /// Empty hook that subclasses override to launch their projectiles.
    /// </summary>
    public virtual void FireProjectile()
    {
    }
}
