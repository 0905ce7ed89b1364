/*
 * While up is held, the hero fires at this ability's fireAngle and stands still. On release the
 * hero's angle and animator value go back to the angle saved at Activate. IsActivated reports
 * whether up is currently held.
 */
using UnityEngine;

public class DiagonalFireAbility : BaseHeroAbility {
    private const string kFireAngle = "FireAngle";

    public float fireAngle = 45;

    bool isDiagonalFire = false;
    float originalAngle;

    public override bool IsActivated {
        get { return isDiagonalFire; }
    }

    public override void Activate(Hero hero) {
        base.Activate(hero);
        // Captured once, so any change to the hero's fireAngle made after Activate is overwritten
        // on release.
        originalAngle = _hero.fireAngle;
        _hero.UpInputPressedEvent += OnUpInputPressed;
        _hero.UpInputReleasedEvent += OnUpInputReleased;
    }

    public override void Deactivate() {
        _hero.UpInputPressedEvent -= OnUpInputPressed;
        _hero.UpInputReleasedEvent -= OnUpInputReleased;
        base.Deactivate();
    }

    public void OnUpInputPressed() {
        isDiagonalFire = true;
        _hero.fireAngle = this.fireAngle;
        _hero.anim.SetFloat(kFireAngle, fireAngle);
        _hero.StopMovement(true, false, true);
    }

    public void OnUpInputReleased() {
        _hero.CheckResumeMovement();
        _hero.fireAngle = originalAngle;
        _hero.anim.SetFloat(kFireAngle, originalAngle);
        isDiagonalFire = false;
    }
}
