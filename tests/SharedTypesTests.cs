using UnityEngine;
using Xunit;

/// <summary>The shared rules (DirectionUtil; DifficultyMode's order in LevelFlowTests) through the code that uses them.</summary>
public class SharedTypesTests : GameTest {
    // DirectionUtil.GetDirection and GetUnitVector as a wind machine reads its turn: z + 90 is the
    // angle it blows along, any whole turn of 90 counts (270 + 90 = 360 is right), others blow nothing.
    [Theory]
    [InlineData(0f, Directions.UP, 0f, 10f)]
    [InlineData(90f, Directions.LEFT, -10f, 0f)]
    [InlineData(180f, Directions.DOWN, 0f, -10f)]
    [InlineData(-90f, Directions.RIGHT, 10f, 0f)]
    [InlineData(45f, Directions.NONE, 0f, 0f)]
    public void WindMachineBlowsAlongItsTurn(float z, Directions blows, float x, float y) {
        TitleScene.SetUp();
        GameObject go = new GameObject("WindMachine");
        go.SetActive(false);
        go.transform.rotation = Quaternion.Euler(0, 0, z);
        GameObject fieldGO = new GameObject("WindField", typeof(BoxCollider2D));
        fieldGO.transform.SetParent(go.transform, false);
        WindField field = fieldGO.AddComponent<WindField>();
        field.fieldStart = new GameObject("Start").transform;
        field.fieldEnd = new GameObject("End").transform;
        field.blockingTags = new System.Collections.Generic.List<string>();
        field.windDirection = Directions.NONE;   // the machine sets it
        ActiveWindMachine machine = go.AddComponent<ActiveWindMachine>();
        machine.windfield = field;
        machine.machineType = MachineTypes.ALWAYS;
        go.SetActive(true);
        Engine.RunFrames(1);
        Assert.Equal(blows, field.windDirection);
        Assert.Equal(x, field.maxWindForce.x, 3);
        Assert.Equal(y, field.maxWindForce.y, 3);
    }

    // DirectionUtil.Flip as a confusion bait turns the enemy that walks into it.
    [Fact]
    public void BaitTurnsAnEnemyAround() {
        CombatWorld.Build();
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(Vector2.zero, 10);
        GameObject bait = new GameObject("Bait", typeof(CircleCollider2D));
        bait.AddComponent<BaitConfusion>();
        Engine.RunFrames(1);
        bait.SendMessage("OnTriggerEnter2D", enemy.GetComponent<BoxCollider2D>());
        Engine.RunFrames(1);
        Assert.Equal(Directions.LEFT, enemy.direction);
        Assert.True(bait == null);
    }
}
