/// <summary>
/// 1. Down attack deals light damage only
/// 2. Bouncebacks Hero on Ground/Enemy collision
/// </summary>

using UnityEngine;

/// <summary>
/// Hammer variant that makes down attacks deal only light damage and bounces the hero when its
/// weapon trigger touches something.
/// </summary>
public class HeroWeaponShovelBlade : HeroWeaponBartHammer
{
    public float jumpSpeedMultiplier = 1f;

    #region Heroweapon Overrides
        public override void SetControlHero(Hero targetHero)
        {
            base.SetControlHero(targetHero);

            // The cast result is used without a null check, so the controlling hero must be a
            // HeroBart.
            HeroBart heroBart = controlHero as HeroBart;
            CollisionRelay relay = heroBart.weaponTrigger;
            if(relay != null)
            {
                // Every trigger entry of the weapon collider may bounce the hero.
                relay.triggerEnterEvent += TryDownAttackBounce;
            }
        }

        protected override void OnDestroy()
        {
            // During shutdown or with no hero, both base.OnDestroy and the unsubscribe are
            // skipped.
            if (GameManager.isShuttingDown || controlHero == null)
            {
                return;
            }

            base.OnDestroy();

            HeroBart heroBart = controlHero as HeroBart;
            CollisionRelay relay = heroBart.weaponTrigger;
            if (relay != null)
            {
                // Undoes the subscription made in SetControlHero.
                relay.triggerEnterEvent -= TryDownAttackBounce;
            }
        }
    #endregion
    #region Custom Methods
        protected void TryDownAttackBounce(Collider2D collider)
        {
            // Passes the touched object and this weapon's jump multiplier to the hero, which
            // decides whether to bounce.
            controlHero.TryDownAttackBounce(collider.gameObject, jumpSpeedMultiplier);
        }

        public override void Fire(float curCharge, bool sweetSpot)
        {
            if (controlHero.isDownAttack)
                curCharge = 0f; // Down attack should deal lightDamage only
            base.Fire(curCharge, sweetSpot);
        }
    #endregion
}
