/*
 * A boss phase that raises snowflyBack from startPoint past endPoint, then switches on all
 * windmachines for blowTime. The move-out coroutine starts alongside the move-in on Enter, waits
 * stayTime, snaps to endPoint and lowers the object past startPoint. Finally it moves this state's
 * own object to (0, -30, 0).
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SnowflyBossState3 : GameState
{
    public GameObject snowflyBack;
    public float flySpeed;
    public Transform startPoint;
    public Transform endPoint;
    public ActiveObject[] windmachines;
    public float blowTime;
    public float stayTime;

    protected override void Start()
    {
        base.Start();
    }

    public override void Enter()
    {
        base.Enter();
        StartCoroutine(BossMoveIn());
        // Both coroutines start together, so stayTime counts from Enter rather than from arrival.
        StartCoroutine(BossMoveOut());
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
        snowflyBack.transform.position = startPoint.position;
        while (snowflyBack.transform.position.y <= endPoint.position.y)
        {
            snowflyBack.transform.Translate(new Vector3(0, flySpeed, 0) * Time.deltaTime);
            yield return null;
        }
        StartCoroutine("StartAttack");
    }

    IEnumerator StartAttack()
    {
        // All machines switch on together and switch off together after blowTime.
        foreach (ActiveObject windmachine in windmachines)
        {
            windmachine.ActiveTrigger();
        }
        yield return new WaitForSeconds(blowTime);
        foreach (ActiveObject windmachine in windmachines)
        {
            windmachine.DeactiveTrigger();
        }
    }

    IEnumerator BossMoveOut()
    {
        yield return new WaitForSeconds(stayTime);
        // The object is snapped to endPoint even if it is still rising.
        snowflyBack.transform.position = endPoint.position;
        while (snowflyBack.transform.position.y >= startPoint.position.y)
        {
            snowflyBack.transform.Translate(new Vector3(0, -flySpeed, 0) * Time.deltaTime);
            yield return null;
        }
        // This moves the state's own GameObject, not snowflyBack.
        gameObject.transform.position = new Vector3(0, -30f, 0);
    }
}
