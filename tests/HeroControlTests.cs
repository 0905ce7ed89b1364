/*
 * Drives the two-hero level through player 1's pad and checks what the heroes do with the input:
 * running, jumping, aiming and firing, dashing, reviving a partner, double jumping, stamina and
 * reloading, a shared-health knockout, Bart's guard and carrying a log. Each test first calls
 * HeroWorld.Play, then reads the heroes through HeroWorld's properties. Input goes in through Pad
 * and the Rewired player's axes and buttons, and Engine.RunFrames advances the game. No physics
 * steps here, so tests set velocities and positions by hand wherever a landing or a fall matters.
 * Events that animation clips would send (FinishReload, ThrowObject) are sent with SendMessage.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The level scene of LevelScene played with two heroes of the title scene's HeroManager, Clu
/// (rifle, and dash: the save has his Dash skill) and Bart (grenade hammer, guard, pick-up), standing
/// on a ground strip. Booted from the title scene and loaded the way a chosen level is.
/// </summary>
public static class HeroWorld {
    /// <summary>
    /// Asks HeroManager.S for the hero on every read, so these properties only work once Play has
    /// built the level.
    /// </summary>
    public static Hero Clu { get { return HeroManager.S.GetHero(HeroTypes.CLU); } }
    public static Hero Bart { get { return HeroManager.S.GetHero(HeroTypes.BART); } }

    /// <summary>sharedHealth: one health for the party (HeroManager's default) or each hero its own.</summary>
    public static void Play(bool sharedHealth) {
        // The first delegate sets up the level scene: health mode, the two selected heroes and a
        // 60-by-1 ground collider on the Ground layer. The second edits the save's game data
        // before the level loads.
        LevelScene.Play(() => {
            HeroManager.S.isHeroHealthShared = sharedHealth;
            LevelManager.S.selectedHero = new[] { HeroTypes.CLU, HeroTypes.BART };
            GameObject ground = new GameObject("Ground");
            ground.layer = Layers.Ground;
            ground.AddComponent<BoxCollider2D>().size = new Vector2(60f, 1f);
        }, game => game.unlockedSkills.Add(6));   // Dash
    }

}

/// <summary>Hero control from Rewired through InputManager and GameManager.TranslateMessage.</summary>
public class HeroControlTests : GameTest {
    [Fact]
    public void InputMovesJumpsFiresAndDashesAndAFaintedHeroIsRevivedByItsPartner() {
        // Separate health, so Bart can faint on his own later while Clu stays up to revive him.
        HeroWorld.Play(false);
        Hero clu = HeroWorld.Clu, bart = HeroWorld.Bart;
        Rewired.Player p1 = Pad.P1;
        Assert.Equal(clu, GameManager.S.GetPlayerInfo(0).currHero);
        Assert.True(clu.grounded);

        p1.SetAxis((int)InputActionID.Move, -1f);
        Engine.RunFrames(2);
        // Two frames of full left stick already give exactly minus runSpeed, with no ramp up.
        Assert.Equal(-clu.runSpeed, clu.rigidBody2D.velocity.x);
        Assert.Equal(Directions.LEFT, clu.direction);
        Assert.Equal(0f, bart.rigidBody2D.velocity.x);     // only the current hero takes the stick
        p1.SetAxis((int)InputActionID.Move, 0f);
        Engine.RunFrames(2);
        Assert.Equal(0f, clu.rigidBody2D.velocity.x);

        Pad.Tap(InputActionID.Jump);
        Assert.True(clu.rigidBody2D.velocity.y >= clu.jumpSpeed);
        Assert.False(clu.grounded);
        clu.rigidBody2D.velocity = Vector2.zero;          // no physics: land it by hand
        Engine.RunFrames(2);
        Assert.True(clu.grounded);

        p1.SetButton((int)InputActionID.Attack, true);
        // Holding Attack only aims; the shot leaves on release, one frame later.
        Engine.RunFrames(10);                            // aim and charge
        Assert.True(clu.isAim);
        p1.SetButton((int)InputActionID.Attack, false);
        Engine.RunFrames(1);
        // Takes the first Projectile in the scene, which is Clu's shot because nothing else has
        // fired.
        Projectile bullet = UnityEngine.Object.FindObjectOfType<Projectile>();
        Assert.NotNull(bullet);
        Assert.True(bullet.GetComponent<Rigidbody2D>().velocity.x < 0f);   // fired the way Clu faces
        Assert.True(clu.stamina.curStamina < clu.stamina.maxStamina);      // the shot cost stamina
        Engine.RunFrames(30);
        Assert.False(clu.isAttack);

        Pad.Tap(InputActionID.SubAbility);        // Clu's dash
        Assert.True(clu.isHeroMovementOverride);
        // The dash sets the vertical velocity to exactly 7 as soon as the tap is in, and its
        // movement override has ended within 60 frames.
        Assert.Equal(7f, clu.rigidBody2D.velocity.y);
        Engine.RunFrames(60);
        Assert.False(clu.isHeroMovementOverride);

        ImpactSet hit = new ImpactSet();
        hit.damage = 100;
        bart.ApplyDamage(hit);
        Assert.Equal(PlayerStatus.FAINT, bart.heroStatus);
        // Entering Bart's body into Clu's trigger makes him the partner within reach. Holding
        // Attack for 40 frames then revives him with one heart's worth of HP, and both heroes
        // return to MOVING.
        clu.heroTrigger.SendMessage("OnTriggerEnter2D", bart.bodyCollider);   // Bart lies next to Clu
        p1.SetButton((int)InputActionID.Attack, true);
        Engine.RunFrames(40);
        p1.SetButton((int)InputActionID.Attack, false);
        Engine.RunFrames(2);
        Assert.Equal(PlayerStatus.MOVING, bart.heroStatus);
        Assert.Equal(HeroGUI.kHealthPerHeart, bart.GetComponent<Health>().currHP);
        Assert.Equal(PlayerStatus.MOVING, clu.heroStatus);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BartJumpsASecondTimeInTheAirOnlyWithDoubleJumpUnlocked(bool doubleJump) {
        HeroWorld.Play(false);
        Hero bart = HeroWorld.Bart;
        if (doubleJump) {                                       // the level's Double Jump pickup, walked into
            // Skill 5 is unlocked through the level's own pickup trigger, entered with Bart's body
            // collider, rather than through the save.
            UnlockHeroSkillTrigger pickup = TitleScene.Root("DoubleJumpPickup", typeof(BoxCollider2D)).AddComponent<UnlockHeroSkillTrigger>();
            pickup.skillsToUnlock = new short[] { 5 };
            pickup.gameObject.SetActive(true);
            pickup.SendMessage("OnTriggerEnter2D", bart.bodyCollider);
        }
        // The switch input opens a selection. After 60 frames UISubmit confirms it, and Bart then
        // takes player 1's Jump.
        Pad.Tap(InputActionID.SwitchCharacterRight);            // Bart takes the pad
        Engine.RunFrames(60);
        Pad.Tap(InputActionID.UISubmit);
        Engine.RunFrames(2);
        Pad.Tap(InputActionID.Jump);
        // Lifting him 5 units and zeroing his velocity leaves him in the air at rest. Any upward
        // velocity after the second tap must come from a second jump; without the skill it stays
        // at zero.
        bart.transform.position += new Vector3(0f, 5f, 0f);     // at the top of the jump
        bart.rigidBody2D.velocity = Vector2.zero;
        Engine.RunFrames(1);
        Pad.Tap(InputActionID.Jump);
        Assert.False(bart.grounded);
        Assert.Equal(doubleJump, bart.rigidBody2D.velocity.y > 0f);
    }

    /// <summary>
    /// A one-frame press fires a single shot, and the 20 frames after it let the attack end before
    /// the next press.
    /// </summary>
    static void Shoot() {
        Pad.P1.SetButton((int)InputActionID.Attack, true);
        Engine.RunFrames(1);
        Pad.P1.SetButton((int)InputActionID.Attack, false);
        Engine.RunFrames(20);
    }

    [Fact]
    public void StaminaComesBackOverTimeAndAnEmptiedRifleReloadsBeforeItFiresAgain() {
        HeroWorld.Play(false);
        HeroClu clu = (HeroClu)HeroWorld.Clu;
        HeroStamina stamina = clu.stamina;
        Shoot();
        Assert.True(stamina.curStamina < stamina.maxStamina);
        Engine.RunFrames(60);
        Assert.Equal(stamina.maxStamina, stamina.curStamina);

        // Shoots until the rifle refuses. The bound of ten stops the loop if CanAttack never turns
        // false.
        for (int i = 0; i < 10 && clu.CanAttack(); i++) Shoot();
        Assert.False(clu.CanAttack());                          // reloading
        // Emptying the rifle also drains stamina to under 0.5.
        Assert.True(stamina.curStamina < 0.5f);
        Engine.RunFrames(60);
        Assert.True(stamina.curStamina < 0.5f);                 // no recharge while reloading
        // The reload ends only on this event, which refills stamina to its maximum and allows
        // attacks again.
        clu.SendMessage("FinishReload");                        // the reload clip's event
        Assert.Equal(stamina.maxStamina, stamina.curStamina);
        Assert.True(clu.CanAttack());
    }

    [Fact]
    public void WithSharedHealthAKnockoutFaintsBothHeroesAndEndsTheGame() {
        HeroWorld.Play(true);
        ImpactSet hit = new ImpactSet();
        // Damage equal to the whole shared pool, so one hit on Clu empties the health both heroes
        // draw on.
        hit.damage = HeroManager.S.sharedHealth.currHP;
        HeroWorld.Clu.ApplyDamage(hit);
        Assert.Equal(PlayerStatus.FAINT, HeroWorld.Clu.heroStatus);
        Assert.Equal(PlayerStatus.FAINT, HeroWorld.Bart.heroStatus);
        Engine.RunFrames(1);                                    // HeroManager hears of it once they are down
        Assert.NotEqual(EndGameType.None, GameManager.S.endGameType);
    }

    [Theory]
    [InlineData(-5f, false)]
    [InlineData(5f, true)]
    public void BartsGuardStopsABlockableHitFromTheFrontOnly(float forceX, bool hurt) {
        HeroWorld.Play(false);
        Hero bart = HeroWorld.Bart;
        // Calling SwitchCharacter directly hands player 1 to Bart without the selection step that
        // the pad input waits through.
        HeroWorld.Clu.SwitchCharacter(Directions.RIGHT);
        // SubAbility is held through the hit, so Bart's guard is up when the damage arrives.
        Pad.P1.SetButton((int)InputActionID.SubAbility, true);
        Engine.RunFrames(2);
        Health health = bart.GetComponent<Health>();
        int hp = health.currHP;
        ImpactSet hit = new ImpactSet();
        hit.damage = 2;
        hit.canbeBlocked = true;
        hit.force = new Vector2(forceX, 0f);                    // Bart faces right
        bart.ApplyDamage(hit);
        // With force -5 the hit counts as frontal and is blocked: HP is unchanged and his status
        // is not GET_HIT. With force 5 it lands from behind: HP drops by 2 and he is GET_HIT.
        Assert.Equal(hurt ? hp - 2 : hp, health.currHP);
        Assert.Equal(hurt, bart.heroStatus == PlayerStatus.GET_HIT);
    }

    [Fact]
    public void BartLiftsALogWithTheTriggerInputCarriesItSlowlyAndThrowsItWithAttack() {
        HeroWorld.Play(false);
        Hero bart = HeroWorld.Bart;
        HeroWorld.Clu.SwitchCharacter(Directions.RIGHT);
        GameObject log = new GameObject("Log", typeof(Rigidbody2D), typeof(BoxCollider2D));
        log.transform.position = bart.transform.position;
        GameObject handle = TitleScene.Child("Handle", log.transform, typeof(BoxCollider2D));
        handle.tag = "HeroTrigger";
        handle.GetComponent<BoxCollider2D>().isTrigger = true;
        // objectRoot is the log, so the whole log is what gets lifted and reparented, while the
        // handle only serves as the interaction trigger.
        TriggeredPickableItem pickable = handle.AddComponent<TriggeredPickableItem>();
        pickable.objectRoot = log.transform;
        pickable.InteractCollider = handle.GetComponent<BoxCollider2D>();
        Engine.RunFrames(1);
        // Putting the handle into Bart's trigger makes the log the object that the Build tap picks
        // up.
        bart.heroTrigger.SendMessage("OnTriggerEnter2D", handle.GetComponent<Collider2D>());
        // Read before the pickup, to compare it with his carrying speed.
        float runSpeed = bart.runSpeed;

        Pad.Tap(InputActionID.Build);                   // InputManager.triggerAction
        Assert.True(bart.IsCarryingObject());
        Assert.Equal(bart.pickupAnchor.transform, log.transform.parent);
        Pad.P1.SetAxis((int)InputActionID.Move, 1f);
        Engine.RunFrames(2);
        // Carrying moves him at 30% of his run speed; a runSpeed of 10 would give 3.
        Assert.Equal(runSpeed * 0.3f, bart.rigidBody2D.velocity.x, 3);
        Pad.P1.SetAxis((int)InputActionID.Move, 0f);

        Pad.Tap(InputActionID.Attack);                  // sets the throw clip going
        Assert.True(bart.IsCarryingObject());
        // The Attack tap only starts the throw. The log stays held until this event unparents it
        // and launches it at (20, 10).
        bart.SendMessage("ThrowObject");                        // the clip's release event
        Assert.False(bart.IsCarryingObject());
        Assert.Null(log.transform.parent);
        Assert.Equal(new Vector2(20f, 10f), log.GetComponent<Rigidbody2D>().velocity);
    }
}
