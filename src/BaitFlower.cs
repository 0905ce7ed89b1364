/*
 * Grows a flower through its stage sprites on a timer and, at full growth, spawns a bait object at
 * its position, then resets to the first stage. BaitHarvest restarts the cycle after
 * delayGrowTime, and destroying the flower also destroys its bait.
 */
using UnityEngine;
using System.Collections;

public class BaitFlower : FlowerBase
{
    public GameObject baitPrefab;
    protected GameObject currentBait;

    public float delayGrowTime;
    public bool isPickableBait = false;

    protected override void Start()
    {
        base.Start();
        flowerSpriteRender.sprite = stateSprites[plantLevel];
    }

    protected override IEnumerator FlowerGrow()
    {
        // With maxLevel 3, sprites 0, 1 and 2 appear one growTime apart before the bait spawns.
        while (plantLevel < maxLevel)
        {
            yield return new WaitForSeconds(growTime);
            flowerSpriteRender.sprite = stateSprites[plantLevel];
            plantLevel++;
        }

        currentBait = Instantiate<GameObject>(baitPrefab, transform.position, Quaternion.identity);
        if (isPickableBait)
        {
            currentBait.GetComponentInChildren<TriggeredPickableBait>().bindFlower = this;
        }
        plantLevel = 0;
        flowerSpriteRender.sprite = stateSprites[plantLevel];
    }

    public void BaitHarvest()
    {
        Invoke("StartSpawn", delayGrowTime);
    }

    protected override void OnDestroy()
    {
        if (GameManager.isShuttingDown)
        {
            return;
        }


        base.OnDestroy();
        if (currentBait != null)
        {
            Destroy(currentBait);
        }
    }
}
