using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The parts of the HUD prefab and the MenuManager that the title scene leaves out: the counters'
/// texts (top bar template, bottom bar chips and RP) and the per-resource colours.
/// </summary>
public static class HudPrefab {
    public static void Complete() {
        GameObject hud = MenuManager.S.hudCanvasPrefab;
        Counter(hud.GetComponentInChildren<ResourceUI>(true));
        BottomBarUI bottom = hud.GetComponentInChildren<BottomBarUI>(true);
        Counter(bottom.chipGO.AddComponent<ResourceUI>()).resourceType = ResourceTypes.Chip;
        Counter(bottom.rpGO.AddComponent<ResourceUI>()).resourceType = ResourceTypes.RP;
        // The MenuManager's resource list is read in its Awake: it is woken again with the list.
        MenuManager menus = MenuManager.S;
        foreach (ResourceTypes type in System.Enum.GetValues(typeof(ResourceTypes))) {
            menus.resourceSprites.Add(new MenuManager.ResourceInfo { type = type, textColor = Color.white });
        }
        MenuManager.S = null;
        menus.SendMessage("Awake");
    }

    static ResourceUI Counter(ResourceUI counter) {
        counter.countText = new GameObject("Count", typeof(Text)).GetComponent<Text>();
        counter.countText.transform.SetParent(counter.transform);
        counter.icon = counter.gameObject.AddComponent<Image>();
        return counter;
    }
}

/// <summary>J14: resources picked up in a level reach the wallet and the HUD.</summary>
public class ResourceHudTests : GameTest {
    static void PlayLevel() {
        LevelScene.Boot();
        HudPrefab.Complete();
        Engine.RunFrames(2);
        DataManager.Instance.ResetToInitialData(0);
        GameManager.S.LoadBonusLevel(DataManager.Instance.areaLevelData.GetBonusLevelData(LevelScene.Name));
        Engine.RunFrames(120);
    }

    static string Count(ResourceTypes type) {
        foreach (ResourceUI ui in MenuManager.S.topBar.GetComponentsInChildren<ResourceUI>(true)) {
            if (ui.resourceType == type) return ui.gameObject.activeInHierarchy ? ui.countText.text : "hidden";
        }
        return "none";
    }

    [Fact]
    public void PickupAddsToTheWalletAndTheTopBarShowsTheCount() {
        PlayLevel();
        GameObject go = new GameObject("ManaPickup", typeof(CircleCollider2D));
        Resource pickup = go.AddComponent<Resource>();
        pickup.resource = ResourceTypes.Mana;
        pickup.resourceAmount = 3;
        Engine.RunFrames(1);
        go.SendMessage("OnTriggerEnter2D", HeroManager.S.heroes[0].GetComponent<Collider2D>());
        Engine.RunFrames(1);
        Assert.True(go == null);
        Assert.Equal(3, DataManager.Instance.GetResourceAmount(ResourceTypes.Mana));
        Assert.Equal("3", Count(ResourceTypes.Mana));
    }
}
