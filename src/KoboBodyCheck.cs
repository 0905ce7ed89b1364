/*
 * Forwards every collision on this body to the kobo trap's hit check.
 */
using UnityEngine;

public class KoboBodyCheck : MonoBehaviour
{
    public TrapKoboExplode kobo;

    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        kobo.CheckHitObject(collision);
    }
}
