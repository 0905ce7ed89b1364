using UnityEngine;

/// <summary>
/// Kobo bomb: once built, the first enemy its body (KoboBodyCheck) bumps into sets it off; it
/// leaves its explosion behind and is gone.
/// </summary>
public class TrapKoboExplode : Trap
{
    public GameObject explosionPrefab;

    protected bool _exploded;

    public void CheckHitObject(Collision2D collision)
    {
        if (_exploded || _state != BuildableState.Built) {
            return;
        }
        if (collision.gameObject.layer == Layers.Enemy) {
            Explode();
        }
    }

    protected void Explode()
    {
        _exploded = true;
        if (explosionPrefab != null) {
            Instantiate(explosionPrefab, transform.position, Quaternion.identity);
        }
        Destroy(gameObject);
    }
}
