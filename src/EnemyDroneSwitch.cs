/*
 * Ground drone killed when its relayed switch collider touches an object tagged Player, Hazard or
 * Hard; collisions with any other tag are ignored.
 */
using UnityEngine;

public class EnemyDroneSwitch : EnemyGround
{
    public CollisionRelay switchCollision;

    #region MonoBehaviour
    protected override void Start()
    {
        base.Start();
        switchCollision.collisionEnterEvent += HandleSwitchCollision;
    }
    #endregion

    private void HandleSwitchCollision(Collision2D collision)
    {
        string collideTag = collision.gameObject.tag;
        if (collideTag.Equals("Player") || collideTag.Equals("Hazard") || collideTag.Equals("Hard"))
        {
            destructible.KillEnemy();
        }
    }
}
