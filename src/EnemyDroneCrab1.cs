/*
 * Ground drone that, while its own body is damaged and at least one destructible enemy is in view,
 * stops and eats, healing its body at a fixed rate. View-field callbacks add and remove targets,
 * and CheckHealth picks eating or walking after each new target and each heal tick. Death
 * unregisters the enemy and lifts the body away, and Update then counts down bodyExistTime before
 * destroying the root.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class EnemyDroneCrab1 : EnemyGround, IViewField
{
    public DestructibleEnemy droneCrabBody;
    public float bodyExistTime = 10.0f;
    public float eatFrequency = 1.0f;
    public int hpRegain = 5;

    private float timeCounter = 0;
    private bool isStartEating = false;

    private const string kAnimParam_Eat = "Eat";

    #region MonoBehaviour
    protected override void Update()
    {
        base.Update();

        if (_isDead)
        {
            // Shares timeCounter with eating and does not reset it, so time already counted toward
            // the next bite carries into the body countdown.
            timeCounter += Time.deltaTime;
            if (timeCounter >= bodyExistTime)
            {
                StartCoroutine(Destructible.DoDestroy(destructible.rootTransform));
            }
        }
        else if (isStartEating)
        {
            timeCounter += Time.deltaTime;
            if (timeCounter >= eatFrequency)
            {
                // e.g. eatFrequency 1 and hpRegain 5 heal the body 5 HP per second until
                // CheckHealth ends eating.
                droneCrabBody.IncreaseHealth(hpRegain);
                CheckHealth();
                timeCounter = 0;
            }
        }
    }
    #endregion

    private void CheckHealth()
    {
        if (!droneCrabBody.IsGetDamage() || targets.Count == 0)
        {
            anim.SetBool(kAnimParam_Eat, false);
            ResumeMovement();
            isStartEating = false;
        }
        else
        {
            anim.SetBool(kAnimParam_Eat, true);
            StopMovement();
            isStartEating = true;
        }
    }

    #region Enemy Die
    public override void Die()
    {
        var levelMgr = EnemyLevelManager.S;
        if (levelMgr != null) { levelMgr.UnregisterEnemy(this); }

        _isDead = true;

        // Put my body somewhere
        StopMovement();

        rigidBody2D.isKinematic = true;
        // StartCoroutine cannot run on an inactive object, so a body that dies while inactive is
        // not moved.
        if (this.gameObject.activeSelf)
        {
            StartCoroutine(MoveBackFromOutScreen());
        }
    }

    private IEnumerator MoveBackFromOutScreen()
    {
        yield return null;

        foreach (Transform t in transform)
        {
            // Children move to IgnoreCollider so the raised, upside-down body no longer collides.
            t.gameObject.layer = Layers.IgnoreCollider;
        }
        // so i don't have to switch to a 'flying' version of this enemy
        transform.Translate(Vector3.up * 200.0f);

        transform.localEulerAngles = new Vector3(0, 0, 180);
    }
    #endregion

    #region IViewField
    public void SeeTargetIn(int viewFieldNum, GameObject target)
    {
        var die = Destructible.TryGetComponent<Rigidbody2D>(target);
        if (die != null)
        {
            // Only new targets carrying both a Rigidbody2D and a DestructibleEnemy are added; the
            // eating check runs only when not already eating.
            if (!targets.Contains(target))
            {
                DestructibleEnemy destructible = Destructible.TryGetDestructible(target) as DestructibleEnemy;
                if (destructible == null) { return; }

                TryAddTarget(target);
                if (!isStartEating)
                {
                    CheckHealth();
                }
            }
        }
    }

    public void SeeTargetOut(int viewFieldNum, GameObject target)
    {
        TryRemoveTarget(target);
    }
    #endregion
}
