using UnityEngine;
using Xunit;

/// <summary>J22: a relic scrap laid in a level as a one-time object, picked up by the hero.</summary>
public class RelicTests : GameTest {
    const short GearID = 1;   // Resources/Data/RelicData.json

    static void AddRelic() {
        GameObject go = new GameObject("RelicScrap");
        go.transform.position = new Vector3(4, 1, 0);
        go.AddComponent<CircleCollider2D>().isTrigger = true;
        ResourceScrap scrap = go.AddComponent<ResourceScrap>();
        scrap.resource = ResourceTypes.Chip;
        scrap.relicID = GearID;
        Object.FindObjectOfType<Level>().areaOneTimeObject = new[] { go };
    }

    [Fact]
    public void RelicPickedUpIsKeptInTheGameData() {
        WorldLevel.Play(AddRelic);
        GameObject scrap = GameObject.Find("RelicScrap");
        Assert.Equal(0, LevelManager.S.level.collectedScrapCount);

        scrap.SendMessage("OnTriggerEnter2D", HeroManager.S.heroes[0].GetComponent<Collider2D>());
        Engine.RunFrames(1);
        Assert.True(scrap == null);
        Assert.Equal(1, LevelManager.S.level.collectedScrapCount);
        Assert.Contains(GearID, DataManager.Instance.currentGameData.collectedRelics);

        GameManager.S.RestartFromCheckpoint();   // the checkpoint copy keeps it too
        Engine.RunFrames(120);
        Assert.Contains(GearID, DataManager.Instance.currentGameData.collectedRelics);
    }
}
