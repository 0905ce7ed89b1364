/*
 * Holds only inspector settings for a spider boss stage, with no behavior, and is marked obsolete.
 */
using UnityEngine;

[System.Obsolete]
public class SpiderBossState0 : GameState
{
    public EnemyBossSpider spiderBoss;
    public GameObject spiderEgg;
    public Transform spawnEggAnchor;
    public float moveSpeed;
    public float spawnEggTime;
    public Transform[] comeDownPoints;
}
