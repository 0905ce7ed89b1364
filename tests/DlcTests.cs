using System.Collections.Generic;
using AssetBundles;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>The title scene's DLC entries (a Bart, a Clu and a Kobo skin, sold on Steam) are available when owned; their skins come from their asset bundles and HeroManager puts the enabled, available ones on the characters.</summary>
public class DlcTests : GameTest {
    /// <summary>Starts the program.</summary>
    static DLCManager Boot() {
        Title.Boot();
        return Singleton<DLCManager>.Instance;
    }

    /// <summary>The user buys the entry's DLC on Steam, which puts its asset bundle on disk; returns the skin the bundle holds.</summary>
    static AnimatorOverrideController Install(DLCManager.DLCInfo info) {
        AnimatorOverrideController skin = new AnimatorOverrideController();
        skin.name = info.assetInfos[0].assetName;
        AssetBundleManager.StandInInstallBundle(info.assetBundleName, skin);
        SteamApps.StandInInstallDlc(new AppId_t(info.steamAppId));
        return skin;
    }

    /// <summary>From the title by input: past the logos, Start, the Settings option, then the DLC button (the lower row's third).</summary>
    static SettingsPanelDLC OpenDlcPanel() {
        Engine.RunFrames(400);
        Pad.Press(InputActionID.UISubmit);
        for (int i = 0; i < 3; i++) Pad.Down();                // Story, Tutorial, Endless, Settings
        Pad.Press(InputActionID.UISubmit);
        Title.Press(InputActionID.MoveVertical, -1f);          // the lower row,
        Title.Press(InputActionID.Move);
        Title.Press(InputActionID.Move);                       // its third button: DLC
        Title.Press(InputActionID.UISubmit);
        return MenuManager.S.currentMenuGO.GetComponentInChildren<SettingsPanelDLC>();
    }

    /// <summary>A character of the type in a scene, as its scene file holds it.</summary>
    static Animator Npc(HeroTypes type) {
        GameObject go = new GameObject(type + "Npc");
        go.SetActive(false);
        NPC npc = go.AddComponent<NPC>();
        npc.animator = go.AddComponent<Animator>();
        npc.npcType = type;
        npc.animTriggerNames = new List<string>();
        npc.animBoolParams = new List<NPC.AnimBoolParam>();
        go.SetActive(true);
        return npc.animator;
    }

    [Fact]
    public void AnInstalledCluSkinIsSwitchedOnInTheDlcPanelCluWearsItAndTheChoiceIsKept() {
        DLCManager dlc = Boot();
        Animator clu = Npc(HeroTypes.CLU);
        AnimatorOverrideController skin = Install(dlc.dlcInfos[1]);   // bought while the game runs
        OpenDlcPanel();
        Title.Press(InputActionID.Move);                       // the Clu skin
        Title.Press(InputActionID.UISubmit);
        Assert.Same(skin, clu.runtimeAnimatorController);
        Title.Press(InputActionID.UICancel);                   // closing the panel stores the choice

        Engine.Reset();
        Boot();
        Assert.Equal(new[] { 1 }, DataManager.Instance.playerData.enabledDLCs);
    }

    [Fact]
    public void WithoutTheInstallTheSoldSkinsAreLockedAndOnlyTheOfflineKoboSkinIsWorn() {
        DLCManager dlc = Boot();
        Animator clu = Npc(HeroTypes.CLU);
        Animator kobo = Npc(HeroTypes.KOBO);
        SettingsPanelDLC panel = OpenDlcPanel();
        SettingsButton[] buttons = panel.GetComponentsInChildren<SettingsButton>();
        Assert.Equal(panel.openStoreTextID, buttons[1].descriptionTextID);
        Assert.NotEqual(panel.openStoreTextID, buttons[2].descriptionTextID);
        Title.Press(InputActionID.Move);
        Title.Press(InputActionID.UISubmit);                   // not owned: the store is asked for instead
        Assert.Equal(3, dlc.dlcInfos.Count);
        Assert.Equal(new[] { 2 }, dlc.availableDLCs);          // the Kobo skin ships with the game
        Assert.Empty(DataManager.Instance.playerData.enabledDLCs);
        Assert.Null(clu.runtimeAnimatorController);
        Title.Press(InputActionID.Move);
        Title.Press(InputActionID.UISubmit);                   // the Kobo skin: its offline asset, no bundle
        Assert.Same(dlc.dlcInfos[2].assetInfos[0].offlineAsset, kobo.runtimeAnimatorController);
        Assert.Equal(new[] { 2 }, DataManager.Instance.playerData.enabledDLCs);
    }

    [Fact]
    public void OnlyTheOwnedOfTheEnabledSkinsIsPutOnItsCharacter() {
        Boot();
        DataManager.Instance.playerData.enabledDLCs.AddRange(new[] { 0, 1 });   // both switched on in the DLC settings once,
        DataManager.Instance.SavePlayerData();                                 // which save them on closing
        Engine.Reset();
        DLCManager dlc = Boot();
        AnimatorOverrideController skin = Install(dlc.dlcInfos[1]);   // only the Clu skin is owned
        Engine.RunFrames(1);
        Animator bart = Npc(HeroTypes.BART);
        Animator clu = Npc(HeroTypes.CLU);
        Engine.RunFrames(2);

        Assert.Equal(new[] { 1, 2 }, dlc.availableDLCs);       // and the offline Kobo skin
        Assert.Null(bart.runtimeAnimatorController);
        Assert.Same(skin, clu.runtimeAnimatorController);
    }

    [Fact]
    public void ADlcWithAnUnlockFlagIsLockedUntilTheGameHasTheFlag() {
        DLCManager dlc = Boot();
        DLCManager.DLCInfo bart = dlc.dlcInfos[0];
        Assert.False(dlc.IsDLCLocked(bart));
        bart.unlockFlag = GameDataFlag.WeaponSwitchTutorial;
        Assert.True(dlc.IsDLCLocked(bart));                 // no game loaded
        DataManager.Instance.ResetToInitialData(0);
        Assert.True(dlc.IsDLCLocked(bart));
        DataManager.Instance.currentGameData.SetGameDataFlag(GameDataFlag.WeaponSwitchTutorial);
        Assert.False(dlc.IsDLCLocked(bart));
    }
}
