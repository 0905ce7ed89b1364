using UnityEngine;
using Xunit;

/// <summary>The attack input fires the equipped weapons: Clu's rifle (bullets from the pool), Bart's
/// hammer (its swing trigger) and grenade hammer (a bomb with a fuse).</summary>
public class WeaponTests : GameTest {
    static EnemySoldierSpear1 s_enemy;

    /// <summary>Clu holds the attack button for some frames and lets go; returns the bullet.</summary>
    static Projectile ChargeAndFire(int frames) {
        HeroWorld.Play(false);
        s_enemy = CombatWorld.Enemy<EnemySoldierSpear1>(new Vector2(4f, 1f), 20);
        Engine.RunFrames(2);
        Pad.P1.SetButton((int)InputActionID.Attack, true);
        Engine.RunFrames(frames);
        Pad.P1.SetButton((int)InputActionID.Attack, false);
        Engine.RunFrames(1);
        return Object.FindObjectOfType<Projectile>();
    }

    [Theory]
    [InlineData(100, 6)]       // full charge, and past its sweet spot
    [InlineData(65, 12)]       // released in the sweet spot right after full charge: double damage
    public void AChargedShotFliesFasterHitsAnEnemyForFullChargeDamageAndReturnsToThePool(int chargeFrames, int damage) {
        Projectile bullet = ChargeAndFire(chargeFrames);
        Health health = s_enemy.GetComponent<Health>();
        int hp = health.currHP;
        Assert.Equal(45f, bullet.GetComponent<Rigidbody2D>().velocity.x);   // the full-charge speed
        Assert.Equal(HeroWorld.Clu, bullet.source);

        bullet.SendMessage("OnTriggerEnter2D", s_enemy.bodyCollider);
        Assert.Equal(hp - damage, health.currHP);
        Engine.RunFrames(30);                                   // fades out, back to the pool
        Assert.False(bullet.gameObject.activeSelf);
    }

    [Fact]
    public void WithTheBowEquippedInTheSaveClusShotIsAnArrowThatSticksInTheEnemyItHits() {
        LevelScene.Play(null, game => {
            game.unlockedWeapons.Add(3);
            game.TryGetHeroSaveData(HeroTypes.CLU).equippedWeapon = 3;
        });
        Hero clu = HeroManager.S.heroes[0];
        s_enemy = CombatWorld.Enemy<EnemySoldierSpear1>(new Vector2(4f, 1f), 20);
        Engine.RunFrames(2);
        Pad.Tap(InputActionID.Attack);
        DestructibleWeaponCluBow arrow = Object.FindObjectOfType<DestructibleWeaponCluBow>();
        Assert.Equal(clu, arrow.GetComponent<Projectile>().source);
        Assert.Equal(15f, arrow.GetComponent<Rigidbody2D>().velocity.x);   // the Bow's uncharged speed
        Health health = s_enemy.GetComponent<Health>();
        int hp = health.currHP;
        arrow.SendMessage("OnTriggerEnter2D", s_enemy.bodyCollider);
        Assert.Equal(hp - 3, health.currHP);
        Assert.Equal(s_enemy.transform, arrow.transform.parent);           // stuck in it
    }

    [Fact]
    public void WithDiagonalFireHoldingUpAimsTheShotUpAt45Degrees() {
        HeroWorld.Play(false);
        Hero clu = HeroWorld.Clu;
        clu.defaultAbilities.Add(ScriptableObject.CreateInstance<DiagonalFireAbility>());
        clu.InitializeSkills();
        Pad.P1.SetAxis((int)InputActionID.MoveVertical, 1f);
        Pad.Tap(InputActionID.Attack);
        Vector2 velocity = Object.FindObjectOfType<Projectile>().GetComponent<Rigidbody2D>().velocity;
        Assert.True(velocity.y > 0f);
        Assert.Equal(velocity.x, velocity.y, 3);
    }

    [Fact]
    public void BartsHammerHitsWhatItsSwingTriggerOverlapsOnceTheSwingAnimationTurnsItOn() {
        HeroWorld.Play(false);
        HeroBart bart = (HeroBart)HeroWorld.Bart;
        HeroWorld.Clu.SwitchCharacter(Directions.RIGHT);
        s_enemy = CombatWorld.Enemy<EnemySoldierSpear1>(bart.transform.position + new Vector3(1f, 0f, 0f), 20);
        Engine.RunFrames(2);
        Health health = s_enemy.GetComponent<Health>();
        int hp = health.currHP;
        Pad.Tap(InputActionID.Attack);                  // aim, then swing on release
        Assert.True(bart.isAttack);
        Assert.Equal(hp, health.currHP);
        bart.weaponTrigger.gameObject.SetActive(true);          // the swing clip's hit frame
        Engine.RunFrames(1);
        Assert.Equal(hp - 4, health.currHP);
    }

    [Fact]
    public void AChargedSwingThrowsAGrenadeWhoseBlastGoesOffWhenTheFuseRunsOut() {
        HeroWorld.Play(false);
        HeroWorld.Clu.SwitchCharacter(Directions.RIGHT);
        Pad.P1.SetButton((int)InputActionID.Attack, true);
        Engine.RunFrames(30);                                   // half a charge
        Pad.P1.SetButton((int)InputActionID.Attack, false);
        Engine.RunFrames(20);                                   // the throw waits for the swing
        BombNormalTrigger bomb = Object.FindObjectOfType<BombNormalTrigger>();
        Vector2 velocity = bomb.GetComponent<Rigidbody2D>().velocity;
        Assert.True(velocity.x > 10f && velocity.x < 20f);
        Assert.Equal(velocity.x, velocity.y, 3);                 // thrown up at 45 degrees
        Collider2D blast = bomb.explodeCollider;
        Assert.False(blast.enabled);

        s_enemy = CombatWorld.Enemy<EnemySoldierSpear1>(new Vector2(8f, 1f), 20);
        Engine.RunFrames(30);                                   // the fuse
        Assert.True(bomb == null);
        Assert.True(blast.enabled);
        Health health = s_enemy.GetComponent<Health>();
        int hp = health.currHP;
        blast.SendMessage("OnTriggerEnter2D", s_enemy.bodyCollider);
        Assert.Equal(hp - 5, health.currHP);
    }
}
