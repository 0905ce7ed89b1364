/*
 * A boss phase that flies the boss right to endPoint, then descends while spawning the first enemy
 * prefab every spawnRate seconds. Once spawnAmount enemies have spawned, it stops the descent and
 * flies back left past startPoint. Enter resets spawnCount, so each entry spawns the full amount.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SnowflyBossState2 : GameState
{
    public GameObject snowflyBoss;
    public float flySpeed;
    public Transform startPoint;
    public Transform endPoint;
    public Transform spawnPoint;
    public float spawnRate;
    public float spawnAmount;
    public GameObject[] enemies;
    int spawnCount;

    protected override void Start()
    {
        base.Start();
    }

    public override void Enter()
    {
        base.Enter();
        spawnCount = 0;
        StartCoroutine(BossMoveIn());
    }

    protected override void Excute()
    {
        base.Excute();
    }

    public override void Exit()
    {
        base.Exit();
    }


    IEnumerator BossMoveIn()
    {
        snowflyBoss.transform.position = startPoint.position;
        while (snowflyBoss.transform.position.x <= endPoint.position.x)
        {
            snowflyBoss.transform.Translate(new Vector3(flySpeed, 0, 0) * Time.deltaTime);
            yield return null;
        }
        StartCoroutine("StartAttack");
        StartCoroutine("AttackMove");
    }

    IEnumerator AttackMove()
    {
        // The boss sinks 1 unit per second while its y is at least 25, unless StartAttack stops it
        // sooner.
        while (snowflyBoss.transform.position.y >= 25)
        {
            snowflyBoss.transform.Translate(new Vector3(0, -1.0f, 0) * Time.deltaTime);
            yield return null;
        }
    }

    IEnumerator StartAttack()
    {
        // Each spawn is followed by a spawnRate wait before counting, so leaving starts one full
        // wait after the last spawn; a spawnAmount of 2.5 gives 3 spawns.
        while (spawnCount < spawnAmount)
        {
            // Only the first entry of enemies is ever spawned.
            GameObject enemyObject = Instantiate(enemies[0], spawnPoint.position, Quaternion.identity);
            yield return new WaitForSeconds(spawnRate);
            spawnCount++;
        }
        StopCoroutine("AttackMove");
        StartCoroutine("BossMoveOut");
    }

    IEnumerator BossMoveOut()
    {
        // Moving out starts from wherever the descent left the boss; its position is not reset
        // here.
        while (snowflyBoss.transform.position.x >= startPoint.position.x)
        {
            snowflyBoss.transform.Translate(new Vector3(-flySpeed, 0, 0) * Time.deltaTime);
            yield return null;
        }
    }
}
