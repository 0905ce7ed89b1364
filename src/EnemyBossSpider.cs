/*
 * Obsolete boss with no movement of its own. Attack raises isAttacking once, and Update clears it
 * through EndAttack every six seconds, which also zeroes the timer. Update does not call
 * base.Update, so only this timer runs each frame.
 */
using UnityEngine;

[System.Obsolete]
public class EnemyBossSpider : Enemy
{
    private float attackTimer;

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        attackTimer += Time.deltaTime;

        // The timer runs whether or not an attack is underway.
        if (attackTimer >= 6)
        {
            EndAttack();
        }
    }

    public void SetMoving(bool setting)
    {
        PlayAnimation("Move", setting);
    }

    public void MoveToward(Transform startPoint, Transform targetPoint, int action)
    {
    }

    protected override void Attack()
    {
        if (!isAttacking)
        {
            Debug.Log(kAnimParam_Attack);
            isAttacking = true;
        }
    }
    private void EndAttack()
    {
        attackTimer = 0;
        isAttacking = false;
    }

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        GameObject obj = collision.gameObject;

        var myToOtherX = obj.transform.position.x - transform.position.x;

        if (myToOtherX * (int)direction > 0)
        {
            if (obj.tag.Equals("Building") || obj.tag.Equals("Player"))
            {
                MusicManager.S.PlayShot(sfx_attack, transform.position);
            }
        }
    }
}
