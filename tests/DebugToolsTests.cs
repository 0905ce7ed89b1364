/*
 * Drives two debug tools frame by frame and through clicks on their drawn buttons. A test room's
 * enemy picker chooses which of the current area's enemies to spawn at its spawn point. A boss
 * tester fires its states' animator triggers only once the playing clip has ended.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The debug tools run their OnGUI against the GUI stand-in.</summary>
public class DebugToolsTests : GameTest {
    [Fact]
    public void TestRoomSpawnsTheEnemyChosenInItsListAndAnotherAreaStartsAtItsFirst() {
        TestRoomManager room = new GameObject("TestRoom").AddComponent<TestRoomManager>();
        room.enemySpawnPoint = new GameObject("SpawnPoint").transform;
        room.enemySpawnPoint.position = new Vector3(3, 1, 0);
        room.area1EnemyList = new[] { new GameObject("Enemy_Slime"), new GameObject("Enemy_Bat") };
        room.area2EnemyList = new[] { new GameObject("Enemy_Wasp") };
        room.area3EnemyList = room.area4EnemyList = new GameObject[0];
        // One frame runs OnGUI once, so the area header and the picker are drawn before any click
        // is sent.
        Engine.RunFrames(1);
        Assert.Contains("Area 1  Enemies", GUI.StandInDrawn);

        GUI.StandInClick("Slime");   // opens the list under the current choice...
        GUI.StandInClick("Bat");     // ...and picks the second enemy
        Engine.RunFrames(1);
        GUI.StandInClick("Spawn");
        Engine.RunFrames(1);

        // Instantiate names a copy after its source plus "(Clone)", so the name shows which list
        // entry was spawned.
        GameObject spawned = GameObject.Find("Enemy_Bat(Clone)");
        Assert.NotNull(spawned);
        Assert.Equal(new Vector3(3, 1, 0), spawned.transform.position);
        Assert.Null(GameObject.Find("Enemy_Slime(Clone)"));

        GUI.StandInClick("->");      // area 2 has one enemy: the choice starts again at its first
        Engine.RunFrames(1);
        GUI.StandInClick("Spawn");
        Engine.RunFrames(1);
        Assert.Contains("Area 2  Enemies", GUI.StandInDrawn);
        Assert.NotNull(GameObject.Find("Enemy_Wasp(Clone)"));
    }

    [Fact]
    public void AegisTesterStepsThroughItsStatesOnlyOnceTheClipHasEndedThenResets() {
        TitleScene.SetUp();
        GameObject go = new GameObject("AegisBossTester");
        // The object stays inactive while its fields are filled, so its components start only once
        // animator, text and states are set.
        go.SetActive(false);
        AegisBossTester tester = go.AddComponent<AegisBossTester>();
        tester.animator = go.AddComponent<Animator>();
        tester.statusText = go.AddComponent<TextMesh>();
        tester.states = new List<AegisBossTester.AegisState> {
            new AegisBossTester.AegisState { stateName = "Slam", animTrigger = "Slam" } };
        go.SetActive(true);
        tester.animator.Play("Idle");                        // a one-second clip
        // Two frames start the Idle clip, so the first trigger comes while the clip is still
        // playing.
        Engine.RunFrames(2);

        tester.DoTrigger();                                  // still playing: ignored
        Assert.False(tester.animator.GetBool("Slam"));
        Engine.RunFrames(60);
        tester.DoTrigger();
        Assert.Equal("CurrentState:\nSlam", tester.statusText.text);
        Assert.True(tester.animator.GetBool("Slam"));
        // With one state in the list, the next trigger runs past its end, shows Reset and sets
        // DebugReset.
        tester.DoTrigger();
        Assert.Equal("CurrentState:\nReset", tester.statusText.text);
        Assert.True(tester.animator.GetBool("DebugReset"));
    }
}
