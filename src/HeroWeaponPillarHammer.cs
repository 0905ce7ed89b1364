/*
 * Adds a row of ice pillars to the base hammer's swing, scaled by charge and followed by an
 * optional final pillar. A charged swing clears the previous row first, and pillarList tracks
 * spawned pillars so they can be destroyed together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeroWeaponPillarHammer : HeroWeaponBartHammer {

    public GameObject normalPillar;
    public GameObject finalPillar;

    public int maxPillars = 5;
    public float pillarExistTime = 2.0f;
    public float pillarOffset = 1.5f;

    protected List<GameObject> pillarList = new List<GameObject>();

    public override void Fire(float curCharge, bool sweetSpot) {
        base.Fire(curCharge, sweetSpot);

        int number = Mathf.FloorToInt(curCharge / fullChargeTime * maxPillars);
        // Old pillars are cleared only when this swing will add normal pillars.
        if (pillarList.Count > 0 && number > 0) {
            DestroyAllPillars();
        }

        if (controlHero.grounded) {
            StartCoroutine(SpawnIcePillar(number, (int)controlHero.direction));
        }
    }

    private IEnumerator SpawnIcePillar(int num, int dir) {
        float offset = pillarOffset;
        yield return new WaitForSeconds(0.3f);

        // Position is read after the 0.3s delay, then snapped to a whole x ahead of the hero: 3.2
        // becomes 4 facing right and 3 facing left.
        Vector3 pos = transform.position;
        if (controlHero.direction == Directions.RIGHT) {
            pos.x = Mathf.Ceil(pos.x);
        } else {
            pos.x = Mathf.Floor(pos.x);
        }

        for (int t = 0; t < num; ++t) {
            yield return new WaitForSeconds(0.1f);
            GameObject pillar = Instantiate(normalPillar) as GameObject;
            pillarList.Add(pillar);
            // With pillarOffset 1.5, pillars stand at 1.5, 3.0, 4.5… from the snapped x, and the
            // final pillar takes the next slot.
            pillar.transform.position = pos + new Vector3(dir * offset, 0.0f, 0.0f);
            DestroyPillar(pillar, pillarExistTime);
            offset += pillarOffset;
        }

        // The final pillar still spawns when the normal count is 0.
        if (finalPillar != null) {
            yield return new WaitForSeconds(0.1f);
            GameObject lastPillar = Instantiate(finalPillar) as GameObject;
            lastPillar.transform.position = pos + new Vector3(dir * offset, 0.0f, 0.0f);
            pillarList.Add(lastPillar);
            DestroyPillar(lastPillar, pillarExistTime);
        }
    }

    public void DestroyPillar(GameObject go, float time) {
        if (go != null) {
            DestructibleWeapon dw = go.GetComponent<DestructibleWeapon>();
            if (dw != null) {
                // DestroyObject is invoked by name on the pillar's DestructibleWeapon on the same
                // timer as the GameObject's destruction.
                dw.Invoke("DestroyObject", time);
            }
            Destroy(go, time);
        }
    }

    public void DestroyAllPillars() {
        foreach(GameObject p in pillarList) {
            DestroyPillar(p, 0.1f);
        }
        // Entries that expired on their own stay in the list until it is cleared here;
        // DestroyPillar's null check skips them.
        pillarList.Clear();
    }
}
