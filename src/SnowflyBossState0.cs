/*
 * A boss phase that flies the boss from startPoint toward endPoint while a coroutine creates a
 * bubble every generateRate seconds. Each bubble rises, then after seven seconds jumps to a random
 * drop location and falls with an added velocity. When waitList has entries, the bubble also
 * carries objects from one entry picked by weighted chance. Bubble creation stops once the boss
 * passes endPoint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SnowflyBossState0 : GameState
{
    public GameObject snowflyBoss;
    public Transform bubbleGenertePoint;
    public float flySpeed;
    public Transform startPoint;
    public Transform endPoint;
    public GameObject bubble;
    public float bubbleRaiseSpeed;
    public float bubbleDropSpeed;
    public Transform bubbleDropAnchor;
    public float generateRate = 7f;
    public float bubbleExistTime = 40f;
    public List<GameObjects> waitList = new List<GameObjects>();
    private Transform[] bubbleDropLocations;
    public Vector2 initialVel;
    public float[] waitListPercent;
    public int enemyDirection = 1;

    protected override void Start()
    {
        base.Start();
        // GetComponentsInChildren includes the anchor's own transform, so the anchor itself is one
        // of the drop locations.
        bubbleDropLocations = bubbleDropAnchor.GetComponentsInChildren<Transform>();
    }

    public override void Enter()
    {
        base.Enter();
        // It is started by name so BossMove can stop it with the same string.
        StartCoroutine("GenerateBubble");
        StartCoroutine(BossMove());
    }

    protected override void Excute()
    {
        base.Excute();
    }

    public override void Exit()
    {
        base.Exit();
    }

    IEnumerator GenerateBubble()
    {
        yield return new WaitForSeconds(generateRate);

        GameObject newBubble = Instantiate(bubble, bubbleGenertePoint.position, Quaternion.identity);
        newBubble.GetComponent<SnowflyBubble>().SetSnowflyBubble(Directions.UP, bubbleRaiseSpeed, bubbleExistTime);
        StartCoroutine(BubbleDrop(newBubble, 7.0f));

        if (waitList.Count != 0)
            AssignObjectInBubble(newBubble);

        // It restarts itself by name instead of looping, so StopCoroutine with that name can end
        // the chain.
        StartCoroutine("GenerateBubble");
    }

    IEnumerator BossMove()
    {
        snowflyBoss.transform.position = startPoint.position;
        // The loop runs while the boss's x is at most endPoint's x, so it ends only when movement
        // carries the boss past it.
        while (snowflyBoss.transform.position.x <= endPoint.position.x)
        {
            snowflyBoss.transform.Translate(new Vector3(flySpeed, 0, 0) * Time.deltaTime);
            yield return null;
        }
        StopCoroutine("GenerateBubble");
    }

    IEnumerator BubbleDrop(GameObject bubble, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);

        // On the drop, the bubble gets a downward direction with bubbleDropSpeed and an exist time
        // of 0.
        bubble.GetComponent<SnowflyBubble>().SetSnowflyBubble(Directions.DOWN, bubbleDropSpeed, 0);
        int randomPosition = Random.Range(0, bubbleDropLocations.Length);
        bubble.transform.position = bubbleDropLocations[randomPosition].position;
        bubble.GetComponent<Rigidbody2D>().velocity += initialVel;
    }

    void AssignObjectInBubble(GameObject bubble)
    {
        // This is a weighted pick by running sum. With percents [0.5, 0.3, 0.2] and a roll of
        // 0.65, the sum reaches 0.8 at index 1. If the sums never reach the roll, index stays 0.
        float randomNum = Random.Range(0.0f, 1.0f);
        float percentNum = 0.0f;
        int index = 0;
        for (int i = 0; i < waitListPercent.Length; i++)
        {
            percentNum += waitListPercent[i];
            if (randomNum <= percentNum)
            {
                index = i;
                break;
            }
        }
        GameObject[] go = new GameObject[waitList[index].gameObjects.Length];
        for (int i = 0; i < waitList[index].gameObjects.Length; i++)
        {
            go[i] = Instantiate(waitList[index].gameObjects[i], bubble.transform.position, Quaternion.identity);
            Enemy goEnemy = go[i].GetComponent<Enemy>();
            if (goEnemy != null)
                goEnemy.SetDirection((Directions)(enemyDirection > 0 ? 1 : -1));
        }
        bubble.GetComponent<SnowflyBubble>().AddObject(go);
    }
}
