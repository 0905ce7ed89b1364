/*
 * A stamina pickup that only the configured hero type can collect, with HeroTypes.NONE letting any
 * hero take it; collecting raises that hero's stamina by resourceAmount.
 */
using UnityEngine;

public class ResourceStaminaBow : Resource
{

#region Inspector assignments

    public HeroTypes targetHeroType = HeroTypes.CLU;
    public bool destroyOnNonGroundCollision = true;

#endregion


#region Unity lifecycle

    protected override void OnTriggerEnter2D(Collider2D collider)
    {
        // Skip collision if the player spawns inside the pickup
        if (Time.frameCount == startFrame) {
            return;
        }

        base.OnTriggerEnter2D(collider);

        // This check runs after base handling, so any trigger contact while the pickup is not
        // grounded removes its root object shortly after.
        if (!isGrounded && destroyOnNonGroundCollision)
        {
            Destroy(rootGO, 0.01f);
            return;
        }
    }

#endregion

#region Public Methods

    public override void CollectResource(Hero targetHero)
    {
        if (targetHero != null)
        {
            if (targetHeroType == HeroTypes.NONE || targetHeroType == targetHero.GetHeroType()) {
                targetHero.stamina.IncreaseStamina(resourceAmount);
                MusicManager.S.PlayShot(sfx_resourceCollect, transform.position);
                SetResourceUsed(targetHero);
            }
        }
    }
#endregion

}
