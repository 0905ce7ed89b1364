/*
 * Charged weapon that fires a bullet and turns the place where it explodes into portal endpoints.
 * TriggerWeapon spawns the bullet and schedules AutoFire after bulletExistTime as a fallback. On
 * release, Fire either reschedules AutoFire when the charge is too short, or explodes the bullet
 * and calls CreatePortal. CreatePortal cycles through three states: the first shot places endpoint
 * A (halfActive), the second builds the linked PortalSet plus endpoint B (portalActive), and the
 * third clears the pair and starts a new A. Every spawned portal object goes into the portals
 * list, and ResetPortal destroys the whole list.
 */
using UnityEngine;

public class HeroWeaponPortal : HeroWeaponProjectile
{
    public float minChargeTime;
    public float portalDuration = 5f;
    public GameObject PortalSet;
    public GameObject pointA;
    public GameObject pointB;
    /// <summary>
    /// Holds every portal object placed so far; portals[0] is always endpoint A while a pair is
    /// being built.
    /// </summary>
    private System.Collections.Generic.List<GameObject> portals = new System.Collections.Generic.List<GameObject>();
    private bool portalActive;
    private bool halfActive;
    protected LayerMask blockLayer;
    protected GameObject bullet;

    #region Unity Methods
    protected override void Awake()
    {
        base.Awake();
        // Bit mask of the Ground and Environment layers that CheckAvailable tests against.
        blockLayer = 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Environment");
    }
    #endregion

    #region Heroweapon Methods
    public override void TriggerWeapon()
    {
        MusicManager.S.PlayShot(sfx_fire, transform.position);
        bullet = InstantiateAmmoPrefab();
        // Detonates on its own if the player never releases; Fire cancels this before acting.
        Invoke("AutoFire", bulletExistTime);

        // Shoot projectile
        Projectile projectile = bullet.GetComponent<Projectile>();
        projectile.SetBullet(controlHero.direction, controlHero.fireAngle, bulletSpeed);
        projectile.BulletFadeIn(0.1f);
        controlHero.anim.SetTrigger("Fire");
    }
    public override void Fire(float curCharge, bool sweetSpot)
    {
        CancelInvoke("AutoFire");
        // On an early release nothing explodes; AutoFire is rescheduled minChargeTime seconds from
        // now. For example, with minChargeTime 0.5, releasing at 0.2 s detonates 0.5 s after the
        // release.
        if(curCharge < minChargeTime)
        {
            curCharge = minChargeTime;
            Invoke("AutoFire", minChargeTime);
            return;
        }
        AddProjectileFireParticle(curCharge);

        // The bullet may already be gone, for example after AutoFire ran.
        if (bullet == null) return;
        controlHero.ExecuteAction();
        bullet.GetComponentInChildren<BombTrigger1>().Explode();
        CreatePortal();
    }
    #endregion
    #region Custom Methods
    public void CreatePortal()
    {
        // If the bullet overlaps solid level geometry, no portal is placed and the state stays
        // unchanged.
        if(bullet != null && !CheckAvailable(bullet.transform))
        {
            return;
        }
        if(!portalActive && !halfActive)
        {
            if(bullet != null)
            {
                GameObject portalA = Instantiate(pointA, bullet.transform.position, Quaternion.identity);
                portals.Add(portalA);
                halfActive = true;
                Invoke("ResetPortal", portalDuration);
            }
        }
        else if(halfActive && !portalActive)
        {
            if(bullet != null)
            {
                portalActive = true;
                // The set is spawned at endpoint A, and its child "PortalB" is then moved to the
                // bullet's position, so the pair links both shots.
                GameObject portalSet = Instantiate(PortalSet, portals[0].transform.position, Quaternion.identity);
                GameObject portalB = portalSet.transform.Find("PortalB").gameObject;
                portalB.transform.position = bullet.transform.position;
                portals.Add(portalSet);
                GameObject portalEndB = Instantiate(pointB, bullet.transform.position, Quaternion.identity);
                portals.Add(portalEndB);
                // Restarting the timer makes the finished pair last a full portalDuration from the
                // second shot.
                CancelInvoke("ResetPortal");
                Invoke("ResetPortal", portalDuration);
            }
        }
        else if(portalActive)
        {
            // A third shot replaces the existing pair with a new first endpoint at the bullet.
            ResetPortal();
            if(bullet != null)
            {
                GameObject portalA = Instantiate(pointA, bullet.transform.position, Quaternion.identity);
                portals.Add(portalA);
                halfActive = true;
            }
        }
    }

    public void ResetPortal()
    {
        // Cancelling here stops a pending timer from later destroying portals placed after this
        // reset.
        CancelInvoke("ResetPortal");
        if(portals.Count != 0)
        {
            foreach (GameObject portal in portals)
            {
                Destroy(portal);
            }
            portals.Clear();
        }
        portalActive = false;
        halfActive = false;
    }

    /// <summary>
    /// Timer path: the same portal step as a release, run when the bullet's time runs out or after
    /// an early release.
    /// </summary>
    private void AutoFire()
    {
        controlHero.ExecuteAction();
        CreatePortal();
        if (bullet != null)
        {
            bullet.GetComponentInChildren<BombTrigger1>().Explode();
        }
    }

    protected bool CheckAvailable(Transform loc)
    {
        // A cast with zero distance and zero direction works as an overlap test of radius 0.5
        // around loc.
        RaycastHit2D hit = Physics2D.CircleCast(loc.position, 0.5f, Vector2.zero, 0f, blockLayer);
        if (hit.collider != null)
        {
            // Need to double check for trigger because of ledge collider
            if (!hit.collider.isTrigger) return false;
        }
        return true;
    }
    #endregion
}
