using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J26: DLC skins are available when offline or owned on Steam; HeroManager puts the enabled, available ones on the characters.</summary>
public class DlcTests : GameTest {
    /// <summary>DLC 0 is a Bart skin that ships offline; DLC 1 a Clu skin sold on Steam under steamAppId.</summary>
    static DLCManager Boot(uint steamAppId) {
        Title.Boot(() => {
            Singleton<DLCManager>.Instance.dlcInfos.AddRange(new[] {
                Skin("BartSkin", DLCManager.DLCType.BartSkin, true, 0),
                Skin("CluSkin", DLCManager.DLCType.CluSkin, false, steamAppId) });
        });
        return Singleton<DLCManager>.Instance;
    }

    static DLCManager.DLCInfo Skin(string name, DLCManager.DLCType type, bool offline, uint steamAppId) {
        DLCManager.DLCAssetInfo asset = new DLCManager.DLCAssetInfo();
        asset.dlcType = type;
        asset.offlineAsset = new AnimatorOverrideController();
        DLCManager.DLCInfo info = new DLCManager.DLCInfo();
        info.assetBundleName = name;
        info.isAvailableOffline = offline;
        info.steamAppId = steamAppId;
        info.assetInfos = new List<DLCManager.DLCAssetInfo> { asset };
        return info;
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
    public void InTheSettingsOnlyTheOfflineSkinCanBeSwitchedOnAndItIsKeptForTheNextStart() {
        DLCManager dlc = Boot(1001);
        Animator bart = Npc(HeroTypes.BART);
        MenuManager.S.DelayOpenMenu(MenuType.Settings);       // as the title's Settings option does
        Engine.RunFrames(30);
        Title.Press(InputActionID.MoveVertical, -1f);          // the settings' lower row,
        Title.Press(InputActionID.Move);
        Title.Press(InputActionID.Move);                       // its third button: DLC
        Title.Press(InputActionID.UISubmit);
        Title.Press(InputActionID.UISubmit);                   // the offline Bart skin: switched on
        Assert.Same(dlc.dlcInfos[0].assetInfos[0].offlineAsset, bart.runtimeAnimatorController);
        Title.Press(InputActionID.Move);
        Title.Press(InputActionID.UISubmit);                   // the Clu skin is not owned: the store is asked for instead
        Title.Press(InputActionID.UICancel);                   // closing the panel stores the choice

        Engine.Reset();
        Boot(1001);
        Assert.Equal(new[] { 0 }, DataManager.Instance.playerData.enabledDLCs);
    }

    [Fact]
    public void OnlyTheOfflineSkinIsPutOnItsCharacterWhileTheSteamOneIsNotOwned() {
        Boot(1001);
        DataManager.Instance.playerData.enabledDLCs.AddRange(new[] { 0, 1 });   // both switched on in the DLC settings,
        DataManager.Instance.SavePlayerData();                                 // which save them on closing
        Engine.Reset();
        DLCManager dlc = Boot(1001);
        Animator bart = Npc(HeroTypes.BART);
        Animator clu = Npc(HeroTypes.CLU);
        Engine.RunFrames(2);

        Assert.Equal(new[] { 0 }, dlc.availableDLCs);
        Assert.Same(dlc.dlcInfos[0].assetInfos[0].offlineAsset, bart.runtimeAnimatorController);
        Assert.Null(clu.runtimeAnimatorController);
    }

    [Fact]
    public void ADlcInstalledOnSteamBecomesAvailable() {
        DLCManager dlc = Boot(2002);
        SteamApps.StandInInstallDlc(new AppId_t(2002));   // the user buys it while the game runs
        Engine.RunFrames(1);
        Assert.Equal(new[] { 0, 1 }, dlc.availableDLCs);
    }

    [Fact]
    public void ADlcWithAnUnlockFlagIsLockedUntilTheGameHasTheFlag() {
        DLCManager dlc = Boot(1001);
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
