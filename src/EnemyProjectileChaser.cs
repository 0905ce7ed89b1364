/*
 * Floating enemy driven by a three-state machine: idle patrol, chasing a chosen target, and
 * attacking. TrySetNextTarget picks the closest front target and sets Chase, or Idle when none is
 * left; it runs on new sightings while idle, when the target leaves or becomes invalid, and after
 * each attack. In Chase it faces and approaches the target, switches to an unblocked target when
 * ground cuts the line of sight, and within attack range moves to Attack, waiting
 * prepareAttackDuration before Attack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Simple-AI for a projectile enemy, which will chase after and fire at the first valid target in range.
/// Enemy will not chase after targets outside of its facing direction.
/// + Anim Parameter: Walk
/// </summary>
public class EnemyProjectileChaser : EnemyFloat
{
    protected const string kAnimParam_Walk = "Walk";
    protected enum EnemyState { Idle, Chase, Attack }
    protected EnemyState _state;

    public GameObject projectilePrefab;
    public Transform projectileAnchor;

    public float chaseSpeed = 2f;
    public float attackRange = 2f;
    public float prepareAttackDuration = 1f;

    public float projectileSpeed = 5f;
    public float projectileExistTime = 8f;

    protected GameObject _attackTarget;
    protected Hero _targetHero;
    protected float _lastRaycheckTime;

    #region MonoBehaviour
    protected override void Start()
    {
        base.Start();
        frontViewField.SeeTargetOutEvent += SeeFrontTargetOut;
    }
    #endregion

    #region Movement
    protected override void UpdateEnemyMovement()
    {
        if (_state == EnemyState.Idle)
        {
            base.UpdateEnemyMovement();
            return;
        }

        // In Attack state this method does nothing, so the enemy holds still until
        // CheckAfterAttack changes state.
        if (_state == EnemyState.Chase)
        {
            // && binds tighter than ||: retarget when the target is gone, or when it is a hero who
            // has fainted; non-hero targets skip the faint check.
            if (_attackTarget == null ||
                _targetHero != null && _targetHero.heroStatus == PlayerStatus.FAINT)
            {
                TrySetNextTarget();
                return;
            }

            // target is found, set direction towards first-valid targets
            Vector2 pos = transform.position;
            Vector2 dir = (Vector2)_attackTarget.transform.position - pos;
            // Flip when facing and horizontal offset have opposite signs, i.e. their product is
            // negative.
            if ((int)direction * dir.x < 0)
            {
                Flip();
            }

            // check closest object from raycast
            float distance = dir.magnitude;
            // The line-of-sight test runs about once per second at most; between tests the current
            // target keeps being chased.
            if (Time.time - _lastRaycheckTime > 1f)
            {
                _lastRaycheckTime = Time.time;

                // Shared hit buffer from DamageManager; only the hit count is read.
                RaycastHit2D[] raycastHit = Singleton<DamageManager>.Instance.raycastHits;
                int hits = Physics2D.RaycastNonAlloc(pos, dir, raycastHit, distance, whatIsGround);
                if (hits > 0)
                {
                    // if target is blocked's, recheck for another closest target
                    for (int i = 0, j = frontViewField.targets.Count; i < j; i++)
                    {
                        var target = frontViewField.targets[i].gameObject;
                        if (_attackTarget == target) { continue; }

                        dir = (Vector2)target.transform.position - pos;
                        distance = dir.magnitude;
                        // Takes the first target in view-field order with a clear line, not the
                        // closest one.
                        hits = Physics2D.RaycastNonAlloc(pos, dir, raycastHit, distance, whatIsGround);
                        if (hits == 0)
                        {
                            _attackTarget = target;
                            _targetHero = _attackTarget.GetComponent<Hero>();
                            return;
                        }
                    }

                    // all targets are blocked
                    rigidBody2D.velocity = Vector2.zero;
                    return;
                }
            }

            // target found
            if (distance > attackRange)
            {
                // Only x is set, so vertical velocity is kept; e.g. with attackRange 2 a target 3
                // away is chased, and one 1.5 away starts an attack.
                Vector2 vel = rigidBody2D.velocity;
                vel.x = chaseSpeed * (int)direction;
                rigidBody2D.velocity = vel;
            }
            else
            {
                // in attack range
                _state = EnemyState.Attack;
                rigidBody2D.velocity = Vector2.zero;
                StartCoroutine(PrepareToAttack());
            }
        }
    }
    #endregion

    #region Attack methods
    protected IEnumerator PrepareToAttack()
    {
        anim.SetBool(kAnimParam_Walk, false);
        yield return new WaitForSeconds(prepareAttackDuration);
        Attack();
    }

    protected void Fire()
    {
        GameObject proj = Instantiate(
            projectilePrefab, projectileAnchor.position, Quaternion.identity);
        Vector3 scale = proj.transform.localScale;
        scale.x *= (int)direction;
        proj.transform.localScale = scale;

        var script = proj.GetComponent<Projectile>();
        script.SetBullet(direction, 0, projectileSpeed);
        script.SetExistTime(projectileExistTime);

        // set target to check, if it's a rocket
        var rocket = script as ProjectileRocket_Enemy;
        // Only ProjectileRocket_Enemy projectiles receive the target transform, and only while a
        // target exists.
        if (rocket != null && _attackTarget != null)
        {
            rocket.SetTarget(_attackTarget.transform);
        }
    }

    /// <summary>
    /// called at the end of the attack animation to check for another target
    /// </summary>
    protected void CheckAfterAttack()
    {
        // After FinishAttack, TrySetNextTarget moves the state out of Attack to Chase or Idle.
        FinishAttack();
        TrySetNextTarget();
    }
    #endregion

    #region IViewField
    protected override void SeeFrontTargetIn(GameObject target)
    {
        // Sightings only matter while idle; chasing or attacking keeps the current target.
        if (_state == EnemyState.Idle) { TrySetNextTarget(); }
    }

    protected void SeeFrontTargetOut(GameObject target)
    {
        if (target == _attackTarget) { TrySetNextTarget(); }
    }
    #endregion

    protected void TrySetNextTarget()
    {
        // Walk is turned on in both outcomes, undoing the stop from PrepareToAttack.
        anim.SetBool(kAnimParam_Walk, true);
        _attackTarget = frontViewField.GetClosestTarget();
        if (_attackTarget == null)
        {
            _targetHero = null;
            _state = EnemyState.Idle;
        }
        else
        {
            // Null for non-hero targets, which disables the faint check in UpdateEnemyMovement.
            _targetHero = _attackTarget.GetComponent<Hero>();
            _state = EnemyState.Chase;
        }
    }
}
