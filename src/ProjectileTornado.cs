/*
 * On destruction, lets the linked tornado field clean up first, plays the fade effect when a
 * collision particle is set, then runs the base teardown.
 */
using UnityEngine;

public class ProjectileTornado : Projectile
{
    public GameObject fadeParticle;
    public TornadoField tornado;

    public override void DestroyProjectile()
    {
        if (tornado != null)
        {
            tornado.PreDestroyHandler();
        }
    
        if(collisionParticle != null){
            PoolManager.S.TryPlayPooledEffect(fadeParticle, transform.position);
        }
    
        base.DestroyProjectile();
    }
}
