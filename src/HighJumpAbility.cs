/*
 * Replaces the hero's jump speed and acceleration while active and restores the saved values on
 * Deactivate.
 */
using UnityEngine;

public class HighJumpAbility : BaseHeroAbility {
    public float jumpSpeed = 20;
    public float jumpAccel = 50;

    float _originalSpeed;
    float _originalAccel;

    public override void Activate(Hero hero) { 
        // Re-activating on the same hero returns early, so the saved originals are not overwritten
        // with the boosted values.
        if (_hero == hero)  return;
        
        base.Activate(hero);
        _originalSpeed = hero.jumpSpeed;
        _originalAccel = hero.jumpAccel;
        hero.jumpSpeed = jumpSpeed;
        hero.jumpAccel = jumpAccel;
    }

    public override void Deactivate() {
        if (_hero == null) return;

        _hero.jumpSpeed = _originalSpeed;
        _hero.jumpAccel = _originalAccel;
        base.Deactivate();
    }
}
