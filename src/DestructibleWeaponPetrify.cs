using UnityEngine;

/// <summary>
/// This class will allow enemies to be Petrified using your petrify ability (amethist)
/// </summary>
[System.Obsolete]
public class DestructibleWeaponPetrify : DestructibleWeaponEquipment 
{
    /// <summary>
    /// Copies the enemy, strips the copy down to its colliders, transform and rigidbody, and
    /// parents it to the enemy as a Building-layer petrify wall.
    /// </summary>
    protected override void OnTriggerEnter2D(Collider2D collider)
    {
        GameObject colObj = collider.gameObject;

        if (colObj.layer == Layers.Enemy)
        {
            DestructibleEnemy destructibleEnemy = Destructible.TryGetDestructible(colObj) as DestructibleEnemy;
            if (destructibleEnemy == null)
                return;

            //Just do a simple hit effect
            PlayHitEffect(1.0f);

            //Freeze the target for a few seconds
            Enemy targetEnemyScript = destructibleEnemy.GetEnemyScript();
            // The enemy is frozen in place while the wall exists.
            targetEnemyScript.StopMovement();
            targetEnemyScript.StopAttack();

            //spawn the wall object, and put it in the same position as the enemy
            GameObject crystalWall = Instantiate(colObj, colObj.transform.position, Quaternion.identity) as GameObject;

            //remove all script components from the crystal wall
            Component[] components = crystalWall.GetComponents(typeof(Component));
            for(int i = 0; i < components.Length; i++)
            {
                // Only box and circle colliders are kept, and they are set to ignore the collider
                // that was hit.
                if (components[i] is BoxCollider2D || components[i] is CircleCollider2D) //special case of colliders!
                    Physics2D.IgnoreCollision((Collider2D)components[i], collider);
                else if (components[i] is Transform || components[i] is Rigidbody2D) { } //skip this
                else
                    Destroy(components[i]);
            }

            //now add the wall components
            DestructiblePetrifyEnemy petrifiedEnemy = crystalWall.AddComponent<DestructiblePetrifyEnemy>();
            // The wall keeps a link to the enemy it covers.
            petrifiedEnemy.connectDestructibleEnemy = destructibleEnemy;
            crystalWall.layer = LayerMask.NameToLayer("Building");
            crystalWall.transform.parent = destructibleEnemy.transform;
            // Placed at the enemy's origin once parented.
            crystalWall.transform.localPosition = Vector2.zero;
        }
    }

}
