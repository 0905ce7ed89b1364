/*
 * Holds only the inspector fields of an obsolete vulture enemy. It adds no behaviour to Enemy, and
 * the attribute points users to EnemyBeastVultureDive.
 */
using UnityEngine;
using FMODUnity;

[System.Obsolete("Use EnemyBeastVultureDive instead")]
public class EnemyBeastVulture1 : Enemy
{

    public bool isSearcher;
    public float raiseSpeed = 1.0f;
    public float hoverSpeed = 1.0f;
    public float attackSpeed = 1.0f;
    public float hoverRadius;
    public int hoverTime;
    public float cawTime;
    public LayerMask obstacleForAttack;

    public AudioClip s_playerDamaged;
    public AudioClip s_baseDamaged;
}
