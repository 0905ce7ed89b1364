/*
 * Obsolete EnemyGround subclass that adds no behaviour of its own.
 */
using UnityEngine;


[System.Obsolete]
public class EnemyBugSpiderBaby1 : EnemyGround
{


}
