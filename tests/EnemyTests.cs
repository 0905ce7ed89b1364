using UnityEngine;
using Xunit;

public class EnemyTests : GameTest {
    static Hero HeroAt(Vector2 position) {
        GameObject go = CombatWorld.Inactive("Clu", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(SpriteRenderer), typeof(Animator));
        go.layer = Layers.Player;
        go.tag = "Player";
        go.transform.position = position;
        CombatWorld.Child("RightSprite", go.transform, typeof(SpriteRenderer));
        Hero hero = go.AddComponent<HeroClu>();
        go.SetActive(true);
        return hero;
    }

    [Fact]
    public void AnEnemySeeingAHeroBehindItTurnsToItAndAttacks() {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 10);
        HeroAt(new Vector2(-3f, 0f));

        Engine.RunFrames(6);

        Assert.Equal(Directions.LEFT, enemy.direction);
        Assert.True(enemy.transform.localScale.x < 0);
        Assert.True(enemy.IsAttacking());
        Assert.True(enemy.anim.GetBool("Attack"));
        Assert.True(enemy.isStopMovement);
    }
}
