/*
 * Swaps sprites on a set of building part renderers as overall health drops; each part holds its
 * sprites ordered from most damaged to intact. InitFromBuildingParts builds the lists from
 * building data. AssignHealthPercents then spreads thresholds so that parts change one at a time
 * across the whole building. UpdatePartSprites picks each renderer's sprite for a given health
 * fraction.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiSpritePartSet : MonoBehaviour
{
    [System.Serializable]
    public class PartSpriteHealth
    {
        public Sprite sprite;
        [Range(0, 1)]
        public float healthPercent;
    }

    [System.Serializable]
    public class PartSpriteInfo
    {
        public SpriteRenderer spriteRenderer;
        public List<PartSpriteHealth> partSprites;
    }

    public List<PartSpriteInfo> partSpriteInfos;

    public void InitFromBuildingParts(SpriteRenderer[] buildingParts, BuildingPart[] partSets)
    {
        if (partSpriteInfos == null)
        {
            // Entries are appended, so calling this on a populated list adds to the existing parts
            // instead of replacing them.
            partSpriteInfos = new List<PartSpriteInfo>();
        }
        int numSpritesRenders = Mathf.Min(buildingParts.Length, partSets.Length);

        int totalSprites = 0;

        for (int i = 0; i < numSpritesRenders; ++i)
        {
            var partSpriteInfo = new PartSpriteInfo();
            partSpriteInfo.spriteRenderer = buildingParts[i];
            partSpriteInfos.Add(partSpriteInfo);

            // Renderers past the end of partSets are not added, since they would have no sprite list.
            if (i < partSets.Length)
            {
                partSpriteInfo.partSprites = new List<PartSpriteHealth>();

                var partSet = partSets[i];
                var numSprites = partSet.partSprite.Length;
                for (int j = 0; j < numSprites; ++j)
                {
                    var sprite = partSet.partSprite[j];
                    if (sprite == null)
                    {
                        // Null sprites are skipped, so a list can be shorter than its source
                        // array.
                        Debug.LogWarning(name + ": null sprite for part " + i + " at index " + j);
                        continue;
                    }

                    var partSpriteHealth = new PartSpriteHealth();
                    partSpriteHealth.sprite = sprite;
                    if (j == numSprites - 1)
                    {
                        partSpriteHealth.healthPercent = 1.0f;
                    }
                    else if (j == 0)
                    {
                        partSpriteHealth.healthPercent = 0.0f;
                    }

                    partSpriteInfo.partSprites.Add(partSpriteHealth);
                    totalSprites++;
                }
            }
        }

        // The first, last and middle thresholds of every part are assigned here, replacing those
        // set in the loop.
        AssignHealthPercents();

        if (Application.isPlaying)
        {
            // Only in play mode are the full-health sprites applied immediately.
            UpdatePartSprites(1.0f);
        }
    }

    public void AssignHealthPercents()
    {
        int numSpriteInfos = partSpriteInfos.Count;
        int totalSprites = 0;

        for (int spriteInfoIndex = 0; spriteInfoIndex < numSpriteInfos; ++spriteInfoIndex)
        {
            var partSprites = partSpriteInfos[spriteInfoIndex].partSprites;
            var numSprites = partSprites.Count;
            totalSprites += numSprites;

            // last sprite always 100%
            partSprites[numSprites - 1].healthPercent = 1.0f;

            // first sprite always 0%, if there are more than one sprites
            if (numSprites > 1)
            {
                partSprites[0].healthPercent = 0;
            }
        }

        // remove the 0% and 100%, which should be assigned
        int totalMiddleSprites = totalSprites - numSpriteInfos * 2;
        // Middle thresholds are spaced evenly across all parts at once, excluding both ends.
        float healthPercentPerMidSprite = 1.0f / (totalMiddleSprites + 1);

        int currSpriteCount = 0;
        int currSpriteInfoIndex = 0;
        int currPartSpriteIndex = 1;

        // Middle sprites are visited round-robin: index 1 of each part, then index 2 of each,
        // skipping parts that have run out. For parts A with 4 sprites and B with 3, there are 3
        // middles at spacing 0.25: A[1]=0.25, B[1]=0.5, A[2]=0.75.
        while (currSpriteCount < totalMiddleSprites)
        {
            var spriteInfo = partSpriteInfos[currSpriteInfoIndex];

            // A part's middle sprites end at Count - 2; past that, the loop moves to the next part
            // and raises the sprite index when it wraps back to part 0.
            while (currPartSpriteIndex > spriteInfo.partSprites.Count - 2)
            {
                currSpriteInfoIndex++;

                if (currSpriteInfoIndex == numSpriteInfos)
                {
                    currSpriteInfoIndex = 0;
                    currPartSpriteIndex++;
                }

                spriteInfo = partSpriteInfos[currSpriteInfoIndex];
            }

            spriteInfo.partSprites[currPartSpriteIndex].healthPercent = (currSpriteCount + 1) * healthPercentPerMidSprite;

            //going to next info
            currSpriteInfoIndex++;

            if (currSpriteInfoIndex == numSpriteInfos)
            {
                currSpriteInfoIndex = 0;
                currPartSpriteIndex++;
            }

            currSpriteCount++;
        }
    }

    public void UpdatePartSprites(float healthPercent)
    {
        foreach (var info in partSpriteInfos)
        {
            var numPartSprites = info.partSprites.Count;
            for (int i = 0; i < numPartSprites; ++i)
            {
                var partSpriteHealth = info.partSprites[i];
                // The first threshold at or above the health wins, and the last sprite is the
                // fallback. With A's thresholds 0, 0.25, 0.75, 1 and health 0.6, sprite 2 is
                // shown.
                if (healthPercent <= partSpriteHealth.healthPercent || i == numPartSprites - 1)
                {
                    info.spriteRenderer.sprite = partSpriteHealth.sprite;
                    break;
                }
            }
        }
    }

    public void UpdateSortingOrder()
    {
        GameManager gameManager = GameManager.S;

        foreach (var info in partSpriteInfos)
        {
            var spriteRenderer = info.spriteRenderer;
            spriteRenderer.sortingLayerName = "Building";
            // Each renderer takes the next value of the shared GameManager counter, so every
            // building part gets a distinct, increasing draw order.
            spriteRenderer.sortingOrder = gameManager.buildingOrder;
            gameManager.buildingOrder++;
        }
    }

    public void SetColor (Color color)
    {
        foreach (var info in partSpriteInfos)
        {
            info.spriteRenderer.color = color;
        }
    }
}
