/*
 * Trophy progress, whether from play, a dialogue sequence or direct MetricsManager calls, is
 * checked in two places: the player data's trophyProgress list and the matching Steam stat. Boot
 * loads the title scene, can swap in the test's own trophy requirements, and then resets stats.
 * Progress gives -1 when the player data has no entry, which tells an untouched trophy from one at
 * zero.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>Trophies and stats go from MetricsManager through PlatformManager to the platform in use, PlatformSteam.</summary>
public class MetricsTests : GameTest {
    /// <summary>The title scene's trophies, or the given ones in their place.</summary>
    static MetricsManager Boot(params TrophyRequirement[] trophies) {
        Title.Boot(() => {
            // The list is changed in place, and only when trophies are given; Boot() with none
            // keeps the scene's own requirements.
            List<TrophyRequirement> list = Singleton<MetricsManager>.Instance.trophyRequirements;
            if (trophies.Length > 0) { list.Clear(); list.AddRange(trophies); }
        });
        // The reset comes after the boot, so stats left by earlier tests in this process do not
        // reach this test's asserts.
        PlatformManager.Instance.DebugResetStatsAndAchievements();   // Steam keeps stats for the whole process
        return Singleton<MetricsManager>.Instance;
    }

    static TrophyRequirement Trophy(AchievementName name, StatName stat, int required) {
        TrophyRequirement req = new TrophyRequirement();
        req.achievementName = name;
        req.statName = stat;
        req.requiredStat = required;
        return req;
    }

    static int SteamStat(StatName stat) {
        int value;
        // The read must succeed, so a stat Steam does not know fails here instead of yielding an
        // unset value.
        Assert.True(SteamUserStats.GetStat(stat.ToString(), out value));
        return value;
    }

    static int Progress(AchievementName name) {
        TrophyData data = DataManager.Instance.playerData.trophyProgress.Find(t => t.achievementName == name);
        return data == null ? -1 : data.statProgress;
    }

    [Fact]
    public void SwitchingToBartInTheFirstLevelEarnsHisTrophyAndOnlyHis() {
        HeroWorld.Play(true);                               // the first level of a new game, Clu leading
        // HeroWorld.Play does not go through Boot, so stats are reset here, with the level already
        // running, and only the switch below counts.
        PlatformManager.Instance.DebugResetStatsAndAchievements();
        Pad.Tap(InputActionID.SwitchCharacterRight);
        Engine.RunFrames(60);
        Pad.Tap(InputActionID.UISubmit);
        Assert.Equal(HeroWorld.Bart, GameManager.S.GetPlayerInfo(0).currHero);
        Assert.Equal(2, Progress(AchievementName.UNLOCK_CHARACTER_BART));
        Assert.Equal(-1, Progress(AchievementName.UNLOCK_CHARACTER_CLU));
        Assert.Equal(2, SteamStat(StatName.stat_character_count));
    }

    [Fact]
    public void ATrophyUnlockedByADialogueSequenceReachesSteamsStats() {
        Boot();
        Assert.IsType<PlatformSteam>(PlatformManager.Instance.platform);

        DialogueManager.PlaySequence("Action(UnlockTrophy, UNLOCK_CHARACTER_BART)");
        Engine.RunFrames(1);

        Assert.Equal(2, Progress(AchievementName.UNLOCK_CHARACTER_BART));
        Assert.Equal(2, SteamStat(StatName.stat_character_count));
    }

    [Fact]
    public void ProgressOnlyRisesAndStopsAtTheRequiredValue() {
        MetricsManager metrics = Boot(Trophy(AchievementName.UNLOCK_CHARACTER_CLU, StatName.stat_dialog_rp_count, 10));
        // Traced: 3 is kept. 2 is lower and leaves 3, so the values sent are totals, not
        // increments. 12 is capped at the required 10, and 5 then leaves 10. Steam's stat follows
        // the same numbers.
        int[] sent = { 3, 2, 12, 5 };
        int[] kept = { 3, 3, 10, 10 };
        for (int i = 0; i < sent.Length; i++) {
            metrics.OnRpEarnedFromDialog(sent[i]);
            Assert.Equal(kept[i], Progress(AchievementName.UNLOCK_CHARACTER_CLU));
            Assert.Equal(kept[i], SteamStat(StatName.stat_dialog_rp_count));
        }
    }

    [Theory]
    [InlineData(StatName.stat_kill_ks_dragon, 1)]     // a kickstarter kill is a one-time flag
    [InlineData(StatName.stat_kill_ks_spider, -1)]    // no trophy uses this stat
    [InlineData(StatName.stat_kill_count, -1)]        // not a kickstarter stat, though a trophy uses it
    public void AKickstarterKillSetsOnlyItsOwnFlag(StatName killed, int progress) {
        MetricsManager metrics = Boot(
            Trophy(AchievementName.UNLOCK_CHARACTER_BART, StatName.stat_kill_ks_dragon, 1),
            Trophy(AchievementName.UNLOCK_CHARACTER_CLU, StatName.stat_kill_count, 100));
        // Only the dragon stat has a one-time trophy here. The kill-count trophy stays without an
        // entry whichever enemy is reported.
        metrics.OnKickstarterEnemyDefeated(killed);
        Assert.Equal(progress, Progress(AchievementName.UNLOCK_CHARACTER_BART));
        Assert.Equal(-1, Progress(AchievementName.UNLOCK_CHARACTER_CLU));
    }
}
