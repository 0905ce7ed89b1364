/*
 * Boss that, once the 8 key starts it, slides horizontally until its x is within 0.1 of a named
 * stop point, then stops and throws blob projectiles at a named target. Start looks up its scene
 * objects and the projectile prefab by name. UpdateEnemyMovement drives the approach and calls
 * Attack, and isAttacking holds back each throw until EndAttack clears it on the 9 key.
 */
using UnityEngine;

public class EnemyBossBlob : Enemy, IViewField
{
    /// <summary>
    /// Fixed at two slots, which Start fills with the anchor's children BossAttackPoint0 and
    /// BossAttackPoint1.
    /// </summary>
    private Transform[] attackPoints = new Transform[2];
    private bool isFirstShoot = true;
    private int attackPointAmount; //雙子寶座攻擊點總數
    private GameObject small_Blob;
    private GameObject spawnBlob;   //生成出來的噴發物
    private Transform throwPoint;　　   //噴發球起始點
    private Transform throwTarget;  //噴發球目標點
    private Transform stopPoint;
    private bool isStartMove;

    protected override void Start()
    {
        base.Start();
        Transform attackPointAnchor = GameObject.Find("BossAttackPoint").transform;

        attackPointAmount = attackPoints.Length;

        for (var i = 0; i < attackPointAmount; i++)
        {
            attackPoints[i] = attackPointAnchor.Find("BossAttackPoint" + i);
        }

        small_Blob = Resources.Load("R_Enemies/Enemy3_Attack") as GameObject;
        // Empty object that Attack replaces with each thrown projectile.
        spawnBlob = new GameObject();
        throwTarget = GameObject.Find("HoverCraft2").transform;
        stopPoint = GameObject.Find("BossStopPoint").transform;
        throwPoint = transform.Find("Enemy_Viewfield");

    }

    protected override void Update()
    {
        base.Update();

        //執行show的動作
        if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            isStartMove = true;
        }

        if (Input.GetKeyDown(KeyCode.Alpha9))
        {
            EndAttack();
        }
    }

    protected override void UpdateEnemyMovement()
    {
        if (isStartMove)
        {
            if (!ReachStopPoint())
            {
                Vector2 newVelocity = rigidBody2D.velocity;
                // Only x is set, so any vertical velocity is kept.
                newVelocity.x = speedH * (int)direction;
                rigidBody2D.velocity = newVelocity;
            }
            else if (!isAttacking)
            {
                rigidBody2D.velocity = Vector2.zero;
                Attack();
            }
        }
    }

    private bool ReachStopPoint()
    {
        if (Mathf.Abs(transform.position.x - stopPoint.position.x) <= 0.1f)
        {
            return true;
        }

        return false;
    }
    protected override void Attack()
    {
        // The first call only marks the boss as attacking and throws nothing. A ball is thrown on
        // a later call, after EndAttack has cleared isAttacking.
        if (isFirstShoot)
        {
            isAttacking = true;
            isFirstShoot = false;
            return;
        }

        isAttacking = true;
        Debug.Log(throwTarget.position + " : " + throwPoint.position);
        var baseX = throwTarget.position.x - throwPoint.position.x; 　//球弧線起始移動水平位移,水平投射點以運鏡的向左移動
        var baseY = throwTarget.position.y - throwPoint.position.y; 　//球弧線起始移動垂直位移,垂直投射點增減球將噴發的高度
        Vector2 force;

        // Example: a target 4 left of and 2 above the throw point gives baseX -4, baseY 2 and
        // force (6, 11). With baseY -2 the 2x factor gives (6, 2).
        if (baseY >= 0)//球弧線起始移動水平位移,垂直位移比例
        {
            force = new Vector2(baseX + 10, baseX + 10 + baseY * 2.5f);
        }
        else
        {
            force = new Vector2(baseX + 10, baseX + 10 + baseY * 2f);
        }

        spawnBlob = Instantiate(small_Blob, throwPoint.position, Quaternion.identity);
        spawnBlob.GetComponent<EnemyBlobGlubGlub1>().Jump(force); //產生球，開始前進
    }

    private void EndAttack()
    {
        isAttacking = false;
    }

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        GameObject obj = collision.gameObject;

        var myToOtherX = obj.transform.position.x - transform.position.x;

        // The sound plays only when the x offset times the direction sign is positive, meaning the
        // other object lies ahead.
        if (myToOtherX * (int)direction > 0)
        {
            if (obj.tag.Equals("Building") || obj.tag.Equals("Player"))
            {
                MusicManager.S.PlayShot(sfx_attack, transform.position);
            }
        }
    }

    public void SeeTargetIn(int viewFieldNum, GameObject target)
    {
        // Objects in view that are not direct children of the boss are destroyed.
        if (target.transform.parent != transform)
        {
            Destroy(target);
            return;
        }
    }

    public void SeeTargetOut(int viewFieldNum, GameObject target)
    {
        TryRemoveTarget(target);

        // The attack finishes once the last tracked target leaves the view field.
        if (targets.Count == 0)
        {
            FinishAttack();
        }
    }
}
