using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The endless scene reached from the title: LevelScene's title boot with Clu and Bart as the
/// party and the TD level's enemy; the scene holds LevelScene's level, an endless
/// TD level and its EndlessModeManager, which offers rewards every second wave, and the level's
/// ResourceManager with one exploration flower.
/// </summary>
static class EndlessScene {
    public static void Boot() {
        LevelScene.Boot();
        TdLevel.Prefabs();
        SceneManager.RegisterScene(TitleScene.EndlessScene, () => {
            LevelScene.SetUp();
            LevelManager.S.selectedHero = new[] { HeroTypes.CLU, HeroTypes.BART };
            TdLevel.Level<EnemyLevel>(TDModes.TIMED, 0, level => {
                EndlessModeManager endless = level.gameObject.AddComponent<EndlessModeManager>();
                endless.rewardUiPrefab = RewardWindow();
                endless.rewardPhaseWaveFrequency = 2;
                level.playerPhaseTime = 5f;     // longer than the level's intro
            });
            new GameObject("LevelManagers").AddComponent<ResourceManager>();
            ResourceHudTests.FadeInFlower(ResourceTypes.Mana, 3f, null, false);   // an exploration flower beside the start
        });
    }

    static Text Label(string name, GameObject parent) { return TdLevel.Part(name, parent, typeof(Text)).GetComponent<Text>(); }

    /// <summary>The reward window: two rows of three card slots, the first holding the card template.</summary>
    static GameObject RewardWindow() {
        GameObject go = TdLevel.Prefab("EndlessRewardUI", typeof(Canvas));
        EndlessRewardUI window = go.AddComponent<EndlessRewardUI>();
        window.descriptionText = Label("Description", go);
        window.cardAnchor = TdLevel.Part("Cards", go).transform;
        for (int i = 0; i < 6; i++) {
            TdLevel.Part("Slot" + i, window.cardAnchor.gameObject).transform.localPosition = new Vector3(i % 3, i / 3, 0f);
        }
        GameObject template = window.cardAnchor.GetChild(0).gameObject;
        window.itemCard0 = template.AddComponent<RewardItemCard>();
        window.itemCard0.cardBgImage = template.AddComponent<Image>();
        window.itemCard0.itemIcon = TdLevel.Part("Icon", template, typeof(Image)).GetComponent<Image>();
        window.itemCard0.itemName = Label("Name", template);
        window.itemCard0.rewardType = Label("Type", template);
        window.itemCard0.rewardDescription = Label("Unlock", template);
        return go;
    }
}

/// <summary>Endless mode from the title's Endless option to the leaderboard.</summary>
public class EndlessTests : GameTest {
    static void ClearWave() {
        TdLevel.KillAll();
        Engine.RunFrames(70);
        TdLevel.KillAll();
        Engine.RunFrames(3);
    }

    [Fact]
    public void EndlessFromTheTitleOffersRewardCardsEverySecondWaveAndPutsTheRunOnTheLeaderboard() {
        EndlessScene.Boot();
        PlayerPrefs.SetString(EndlessLeaderboardUI.kScorePrefs, "ZED,900,9\nKAT,100,1\nMOE,50,1\n");
        Engine.RunFrames(420);                  // the logos
        Pad.Press(InputActionID.UISubmit);
        Pad.Down();
        Pad.Down();
        Pad.Press(InputActionID.UISubmit);      // Endless
        Engine.RunFrames(30);
        Assert.Equal(TitleScene.EndlessScene, SceneManager.GetActiveScene().name);
        EnemyLevel level = EnemyLevelManager.S.enemyLevel;
        Assert.True(level.IsInPlayerPhase());

        Engine.RunFrames(305);
        Assert.Equal(GameStatuses.IN_GAME, GameManager.S.currentGameStatus);
        Assert.False(UnityEngine.Object.FindObjectOfType<ResourceFlowerFadeinType>().resourceTrigger.enabled);   // exploration flowers stay down in TD
        ClearWave();                            // wave 0 ends: a reward phase
        EndlessRewardUI window = UnityEngine.Object.FindObjectOfType<EndlessRewardUI>();
        List<string> cards = new List<string>();
        foreach (RewardItemCard card in window.GetComponentsInChildren<RewardItemCard>()) cards.Add(card.itemName.text);
        cards.Sort();
        // Clu's item card is empty: Spike Turret fuses Bart's Turret, which Clu cannot unlock.
        Assert.Equal(new[] { "", "Block", "Bow", "Dash", "Heavy Wrench", "Shotgun" }, cards);
        Assert.Equal("A wall that holds enemies back.", window.descriptionText.text);   // Bart's first card is selected
        Engine.RunFrames(300);
        Assert.Equal(0, level.waveIndex);       // waves wait for the choice
        Pad.Press(InputActionID.UISubmit);
        Assert.Contains((short)3, DataManager.Instance.currentGameData.unlockedSkills);   // Block, the first card
        Assert.False(window.gameObject.activeSelf);
        Assert.Equal(1, level.waveIndex);

        ClearWave();                            // wave 1 ends: no reward
        Assert.Null(UnityEngine.Object.FindObjectOfType<EndlessRewardUI>());
        Engine.RunFrames(305);
        Assert.Equal(2, level.waveIndex);

        GameManager.S.EndGame();                // as a base at zero ends it
        Engine.RunFrames(130);                  // the curtain falls, then the leaderboard
        EndlessLeaderboardUI board = MenuManager.S.currentMenuGO.GetComponent<EndlessLeaderboardUI>();
        Assert.Equal("New High Score!", board.scoreText.text);
        Assert.Contains("<color=#FFEB04>2\n</color>", board.rankColumnText.text);   // the new row in the highlight
        Pad.Push(InputActionID.MoveVertical, 1f);   // the first letter: B
        Pad.Push(InputActionID.Move, 1f);
        Pad.Push(InputActionID.MoveVertical, -1f);  // the second: Z
        Pad.Press(InputActionID.UISubmit);
        Assert.Equal("ZED,900,9\nBZA,200,2\nKAT,100,1\nMOE,50,1\n", PlayerPrefs.GetString(EndlessLeaderboardUI.kScorePrefs));
    }

    static readonly string Moes = string.Concat(System.Linq.Enumerable.Repeat("MOE,200,2\n", 7));

    /// <summary>A run of 2 or 4 waves (100 points each) against a full table of ten.</summary>
    [Theory]
    [InlineData(2, "ZED,900,9\nKAT,300,3\nMOE,200,2\n", "")]                  // as low as the last: not entered
    [InlineData(4, "ZED,900,9\nAAA,400,4\nKAT,300,3\n", "New High Score!")]   // the last drops out
    public void ARunEntersAFullLeaderboardOnlyAboveItsLowestScore(int waves, string saved, string title) {
        saved += Moes;
        Program.RegisterScenes();
        TitleScene.SetUp();
        UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<TitleScreen>().gameObject);
        TdLevel.prefabs = MenuManager.S.loadingScreenPrefab.transform.parent;
        PlayerPrefs.SetString(EndlessLeaderboardUI.kScorePrefs, "ZED,900,9\nKAT,300,3\nMOE,200,2\n" + Moes);
        Engine.RunFrames(2);
        Singleton<MetricsManager>.Instance.metricSet.wavesCompleted = waves;
        GameManager.S.EndGame(null, false);
        MenuManager.S.OpenMenu(MenuType.Leaderboard);
        EndlessLeaderboardUI board = MenuManager.S.currentMenuGO.GetComponent<EndlessLeaderboardUI>();
        Assert.Equal(title, board.scoreText.text);
        Assert.Equal(title == "" ? 11 : 10, board.nameColumnText.text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);   // "You" below the table
        Engine.RunFrames(2);
        Pad.Press(InputActionID.UICancel);      // back to the title
        Assert.Equal(saved, PlayerPrefs.GetString(EndlessLeaderboardUI.kScorePrefs));
    }
}
