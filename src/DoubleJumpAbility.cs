/*
 * Counts jump checks since the last landing and adds a weaker jump in mid-air on the second one.
 * Landing resets the count.
 */
using UnityEngine;

public class DoubleJumpAbility : BaseHeroAbility {
    public float jumpFactor = 0.75f;

    int jumpCount;

    public override void Activate(Hero hero) {
        base.Activate(hero);
        jumpCount = 0;
        hero.checkJumpEvent += CheckJump;
        hero.landEvent += Land;
    }

    public override void Deactivate() {
        _hero.checkJumpEvent -= CheckJump;
        _hero.landEvent -= Land;
        base.Deactivate();
    }

    void CheckJump() {
        // Example: a ground jump makes the count 1, and the next press in the air makes it 2 and
        // jumps at 0.75 × jumpSpeed. Later presses do nothing until Land.
        ++jumpCount;
        if (!_hero.grounded && jumpCount == 2) {
            _hero.LandDust();
            _hero.RemoveAllFollowers(true);
            _hero.Jump(_hero.jumpSpeed * jumpFactor);
        }
    }

    void Land() {
        jumpCount = 0;
    }
}
