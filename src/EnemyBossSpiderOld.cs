/*
 * Enemy subclass that adds nothing, so it behaves exactly as Enemy.
 */
using UnityEngine;

public class EnemyBossSpiderOld : Enemy
{
}
