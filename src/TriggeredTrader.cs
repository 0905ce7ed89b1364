/*
 * Makes up what the player lacks for a trade. For each required cost it spawns drop prefabs one at
 * a time, each with a random bounce velocity between bounceForceMin and bounceForceMax, until the
 * shortfall is covered. It then optionally clears DestructWaitingList, fires every activeItems
 * entry and re-arms the trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TriggeredTrader : TriggeredObject
{
    public List<ItemCost> requiredItems;

    public ActiveObject[] activeItems;
    public float spawnTimeSpacing = 0.5f;
    public Vector2 bounceForceMin = new Vector2(-5f, 10f);
    public Vector2 bounceForceMax = new Vector2(5f, 15f);

    public bool destroyBuildingsOnSpawn = true;

    public override void DoTrigger()
    {
        // Triggers are ignored while isBeenTriggered is set, and ResetTrigger runs only after the
        // whole coroutine finishes.
        if (isBeenTriggered) return;

        base.DoTrigger();
        StartCoroutine(TradeResources());
    }
    private IEnumerator TradeResources()
    {
        bool spawnedResources = false;

        DataManager dataManager = DataManager.Instance;

        int numCosts = requiredItems.Count;
        for (int i = 0; i < numCosts; i++)
        {
            ItemCost cost = requiredItems[i];
            int currentAmount = dataManager.GetResourceAmount(cost.itemCostType);
            if (currentAmount >= cost.itemCostAmount)
            {
                continue;
            }

            GameObject dropPrefab = MenuManager.S.GetDropPrefabForResourceType(cost.itemCostType);
            Vector3 spawnPos = transform.position;
            // currentAmount is a local count that is never re-read, so drops count toward the cost
            // before they are collected; for example, needing 5 and having 2 gives 3 drops over
            // 1.5 s at 0.5 s spacing.
            while (currentAmount < cost.itemCostAmount)
            {
                // drop items one-by-one
                GameObject dropGO = Instantiate(dropPrefab, spawnPos, Quaternion.identity);
                Vector2 bounceForce = new Vector2(Random.Range(bounceForceMin.x, bounceForceMax.x), Random.Range(bounceForceMin.y, bounceForceMax.y));
                dropGO.GetComponent<Rigidbody2D>().velocity = bounceForce;
                currentAmount++;

                yield return new WaitForSeconds(spawnTimeSpacing);
            }
            
            spawnedResources = true;
        }

        // destroy and spawn buildings, if items were dropped
        if (spawnedResources && destroyBuildingsOnSpawn)
        {
            DestructWaitingList.S.ClearObject();
        }

        foreach (ActiveObject activeObj in activeItems)
        {
            activeObj.ActiveTrigger();
        }

        ResetTrigger();

    }
}
