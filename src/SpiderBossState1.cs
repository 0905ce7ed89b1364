/*
 * Settings-only spider boss stage, marked obsolete.
 */
using UnityEngine;

[System.Obsolete]
public class SpiderBossState1 : GameState
{
    public EnemyBossSpider spiderBoss;
    public float moveSpeed;
    public Transform[] comeDownPoints;
    public float maxdropLength = 15f;
}
