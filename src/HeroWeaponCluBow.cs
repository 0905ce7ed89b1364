/*
 * Fires one or more arrows per shot from a charged bow and tracks them in three places: all live
 * arrows, arrows stuck in terrain, and arrows stuck in each enemy. The live list is capped, and
 * its oldest arrow is timed out first. Arrows report back through the Register and Unregister
 * methods, which is how the per-enemy counts grow and shrink. The number of arrows already in one
 * enemy decides whether a newly stuck arrow gains crit, slow or stun.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroWeaponCluBow : HeroWeaponProjectile {

    public float fullchargeBulletSpeed;
    public float[] fireAngleOffsets;

    public int stuckArrowLimit = 3;
    public int maxActiveArrows = 6;
    public int critArrowThreshold = 2;
    public int slowArrowThreshold = 2;
    public int stunArrowThreshold = 3;
    public float stunDuration = 5.0f;

    /// <summary>
    /// Holds a list of stuck arrows for each enemy. An enemy's entry is removed once its list
    /// empties.
    /// </summary>
    protected Dictionary<DestructibleEnemy, List<DestructibleWeaponCluBow>> _enemiesStuckWithArrows
    = new Dictionary<DestructibleEnemy, List<DestructibleWeaponCluBow>>();
    protected List<DestructibleWeaponCluBow> stuckArrows = new List<DestructibleWeaponCluBow>();
    protected List<DestructibleWeaponCluBow> _activeArrows = new List<DestructibleWeaponCluBow>();

    public override void Fire(float curCharge, bool sweetSpot) {
        controlHero.ExecuteAction();
        controlHero.anim.SetTrigger("Fire");
        MusicManager.S.PlayShot(sfx_fire, transform.position);

        float chargeRate = curCharge / fullChargeTime;
        // Speed rises linearly with charge: with bulletSpeed 10, fullchargeBulletSpeed 20 and half
        // charge, arrows fly at 15.
        float currSpeed = bulletSpeed + (fullchargeBulletSpeed - bulletSpeed) * chargeRate;

        // With offsets such as {-10, 0, 10}, one shot fans three arrows around the aim angle. An
        // empty array fires a single arrow along the aim.
        if (fireAngleOffsets.Length > 0) {
            foreach (float fireAngleOffset in fireAngleOffsets) {
                FireArrow(controlHero.fireAngle + fireAngleOffset, currSpeed, curCharge, chargeRate, sweetSpot);
            }
        } else {
            FireArrow(controlHero.fireAngle, currSpeed, curCharge, chargeRate, sweetSpot);
        }
        CheckPushForce(curCharge);
    }

    protected void FireArrow(float fireAngle, float speed, float curCharge, float chargeRate, bool sweetSpot) {
        AddProjectileFireParticle(curCharge, fireAngle);

        GameObject bullet = InstantiateAmmoPrefab();
        Projectile curBullet = bullet.GetComponent<Projectile>();

        curBullet.SetBullet(controlHero.direction, fireAngle, speed);
        curBullet.BulletFadeIn(0.1f);
        curBullet.SetExistTime(bulletExistTime);

        DestructibleWeaponCluBow arrow = bullet.GetComponent<DestructibleWeaponCluBow>();
        arrow.SetChargeRate(chargeRate, sweetSpot);
        arrow.sourceBow = this;
        // With either threshold enabled, arrows must survive hits and ground contact so they can
        // stay embedded and count toward the per-enemy thresholds.
        if (critArrowThreshold > 0 || slowArrowThreshold > 0) {
            arrow.hitTimes = 0;
            arrow.destroyWhenHit = false;
            arrow.isDestroyByGround = false;
        }
        _activeArrows.Add(arrow);

        // With maxActiveArrows 6, adding a seventh arrow times out the oldest at index 0 and drops
        // it.
        if (_activeArrows.Count > maxActiveArrows) {
            _activeArrows[0].ArrowTimeOut();
            _activeArrows.RemoveAt(0);
        }
    }

    public void RegisterStuckArrow(DestructibleWeaponCluBow arrow) {
        stuckArrows.Add(arrow);
        int stuckArrowCount = stuckArrows.Count;
        // A limit of 0 or less turns the cap off. Otherwise, past the limit the oldest stuck arrow
        // is told to time out; this method does not remove it from the list.
        if (stuckArrowLimit > 0 && stuckArrowCount > stuckArrowLimit) {
            stuckArrows[0].ArrowTimeOut();
        }
    }

    public void UnregisterStuckArrow(DestructibleWeaponCluBow arrow) {
        stuckArrows.Remove(arrow);
        // Null entries are swept as well, since destroyed Unity objects compare equal to null.
        _activeArrows.RemoveAll(a => a == null || a == arrow);
    }

    public void RegisterArrowStuckInEnemy(DestructibleWeaponCluBow arrow, DestructibleEnemy enemy) {
        // This local is the enemy's own list and hides the field of the same name.
        List<DestructibleWeaponCluBow> stuckArrows;
        if (!_enemiesStuckWithArrows.ContainsKey(enemy)) {
            stuckArrows = new List<DestructibleWeaponCluBow>();
            _enemiesStuckWithArrows.Add(enemy, stuckArrows);
        } else {
            stuckArrows = _enemiesStuckWithArrows[enemy];
        }

        stuckArrows.Add(arrow);
        int stuckArrowCount = stuckArrows.Count;
        // Crit applies to every arrow from the threshold on, while slow and stun fire only on
        // their exact count. With thresholds 2, 2 and 3, the second arrow gets crit and slow, the
        // third crit and stun, and the fourth crit only. Because of the else-if, equal slow and
        // stun thresholds yield only slow.
        if (stuckArrowCount >= critArrowThreshold) {
            arrow.critChance = 100;
        }
        if (slowArrowThreshold > -1 && stuckArrowCount == slowArrowThreshold) {
            arrow.damageElement |= DamageElements.SLOW;
        } else if (stunArrowThreshold > -1 && stuckArrowCount == stunArrowThreshold) {
            arrow.damageType |= DamageTypes.DAMAGE_STUN;
            arrow.stunRate = 1.0f;
            arrow.stunTime = stunDuration;
        }
    }

    public void UnregisterArrowStuckInEnemy(DestructibleWeaponCluBow arrow, DestructibleEnemy enemy) {
        if (_enemiesStuckWithArrows.ContainsKey(enemy)) {
            List<DestructibleWeaponCluBow> stuckArrows = _enemiesStuckWithArrows[enemy];
            stuckArrows.Remove(arrow);
            if (stuckArrows.Count == 0) {
                _enemiesStuckWithArrows.Remove(enemy);
            }
        }
        _activeArrows.RemoveAll(a => a == null || a == arrow);
    }
}
