/*
 * A boss phase that flies the boss right from startPoint past endPoint, then shows the eye beam
 * for alertTime. It fires the beam with its trigger collider on for attackTime, then hides it and
 * flies the boss back left past startPoint. Each step starts the next one as a coroutine, so the
 * sequence runs in that order once Enter is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SnowflyBossState1 : GameState
{
    public GameObject snowflyBoss;
    public float flySpeed;
    public Transform startPoint;
    public Transform endPoint;
    public GameObject eyeBean;
    public Animator eyeBeanAnimator;
    public Collider2D eyebeanTrigger;
    public float alertTime = 5.0f;
    public float attackTime = 2.0f;

    protected override void Start()
    {
        base.Start();
    }

    public override void Enter()
    {
        base.Enter();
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
    }

    IEnumerator StartAttack()
    {
        eyeBean.SetActive(true);
        yield return new WaitForSeconds(alertTime);
        eyeBeanAnimator.SetTrigger("Fire");
        // The damage trigger is enabled only during attackTime and turned off right after
        // BossMoveOut starts.
        eyebeanTrigger.enabled = true;
        yield return new WaitForSeconds(attackTime);
        StartCoroutine("BossMoveOut");
        eyebeanTrigger.enabled = false;
        eyeBean.SetActive(false);
    }

    IEnumerator BossMoveOut()
    {
        // The boss is snapped to endPoint first, so any overshoot from moving in is discarded.
        snowflyBoss.transform.position = endPoint.position;
        while (snowflyBoss.transform.position.x >= startPoint.position.x)
        {
            snowflyBoss.transform.Translate(new Vector3(-flySpeed, 0, 0) * Time.deltaTime);
            yield return null;
        }
    }
}
