/*
 * Extends the rifle with a laser. A charge effect shows while fire is held, partial charges fall
 * back to a rifle shot, and a full charge switches laserControl on for laserDuration seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeroWeaponCluLaser : HeroWeaponCluRifle {

    public ActiveObject laserControl;
    public float laserDuration = 0.5f;
    public GameObject laserChargeEffect;

    protected bool _isLaserFiring = false;

    public bool isLaserFiring {
        get { return _isLaserFiring; }
    }

    public override void HoldFire() {
        laserChargeEffect.SetActive(true);
    }

    public override void FinishFire() {
        laserChargeEffect.SetActive(false);
    }

    public override void CancelAttack() {
        base.CancelAttack();
        laserChargeEffect.SetActive(false);
    }

    public override void Fire(float curCharge, bool sweetSpot) {
        laserChargeEffect.SetActive(false);
        // A charge of exactly fullChargeTime already counts as full.
        if (curCharge < fullChargeTime) {
            base.Fire(curCharge, sweetSpot);
        } else {
            AddProjectileFireParticle(curCharge, controlHero.fireAngle);
            controlHero.ExecuteAction();
            MusicManager.S.PlayShot(sfx_fire, transform.position);
            StartCoroutine(DoLaserFire());
        }
    }

    protected IEnumerator DoLaserFire() {
        // isLaserFiring reads true for the whole laserDuration window.
        _isLaserFiring = true;
        laserControl.ActiveTrigger();
        yield return new WaitForSeconds(laserDuration);
        laserControl.DeactiveTrigger();
        _isLaserFiring = false;
    }
}
