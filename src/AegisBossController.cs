/*
 * Drives a boss through a round-robin attack queue that a single coroutine runs, in a wave phase
 * and then a survival phase. TryUnlockTDAttacks adds attacks and turns on the eye lasers by wave
 * index. StartSurvivalPhase clears the queue, makes the head damageable, queues the survival glub
 * attack and creates a health bar tied to the main destructible's hpChangedEvent. During survival
 * the loop adds more attacks as damage passes thresholds, and each attack aims at the next hero in
 * turn, followed by a fixed delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AegisBossController : MonoBehaviour
{
    public AegisBossLaserControl laserControl;
    public AegisBossArmControl armControl;
    public AegisBossGlubControl glubControl;
    public GameObject eyeLaserLeft;
    public GameObject eyeLaserRight;
    public int eyeLasersEnabledWave;

    public DestructibleHealth mainDestructible;
    public Collider2D headCollider;
    public SpriteRenderer tempHeadDamageIndicator;

    public delegate IEnumerator AttackDelegate(Transform target);

    public float delayBetweenAttacks = 5f;

    List<AttackDelegate> _attackQueue = new List<AttackDelegate>();
    int _attackQueueIndex = 0;
    IEnumerator _attackCoroutine;

    protected List<Hero> heroList;
    protected int targetNumber;

    bool _isSurvivalPhase;
    bool _isGlubGlubWallUnlocked;
    bool _isArmSwipeUnlocked;
    bool _isLaserPattern2Unlocked;

    public GameObject healthBarPrefab;
    HealthBarUI _healthBar;

    void Start()
    {
        heroList = HeroManager.S.heroes;
        eyeLaserLeft.SetActive(false);
        eyeLaserRight.SetActive(false);
        SetIsDamageable(false);
    }

    void OnDestroy()
    {
        if(_healthBar != null)
        {
            Destroy(_healthBar.gameObject);
        }
    }

    /// <summary>
    /// Outside the survival phase the head stays undamageable whatever value is passed, so calls
    /// from the arm swipe change nothing before survival. The indicator is green at 30% alpha when
    /// damageable and red otherwise.
    /// </summary>
    public void SetIsDamageable(bool enabled)
    {
        if (!_isSurvivalPhase)
        {
            enabled = false;
        }
        headCollider.enabled = enabled;
        
        Color color = enabled ? new Color(0, 1, 0, 0.3f) : new Color(1, 0, 0, 0.3f);
        tempHeadDamageIndicator.color = color;
    }

    public void EnableArmColliders()
    {
        armControl.SetCollidersEnabled(true);
    }

    void AddAttackToQueue(AttackDelegate attack)
    {
        _attackQueue.Add(attack);
    }

    /// <summary>
    /// The stored enumerator keeps a second attack loop from starting and lets StopAttacking end
    /// this one, so a later call can start a fresh loop.
    /// </summary>
    public void StartAttacking()
    {
        if (_attackCoroutine == null)
        {
            _attackCoroutine = AttackCoroutine();
            StartCoroutine(_attackCoroutine);
        }      
    }

    public void StopAttacking()
    {
        if (_attackCoroutine != null)
        {
            StopCoroutine(_attackCoroutine);
            _attackCoroutine = null;
        }
        if(_healthBar != null)
        {
            _healthBar.gameObject.SetActive(false);
        }
    }

    public void StartSurvivalPhase()
    {
        _isSurvivalPhase = true;
        // Clearing drops the attacks queued during the waves, so survival starts with only
        // SpawnGlubGlub2 plus whatever the damage thresholds unlock later.
        _attackQueue.Clear();

        armControl.animator.SetBool(armControl.survivalModeAnimParam, true);
        armControl.SetPlatformsActive(false);
        SetIsDamageable(true);
        AddAttackToQueue(glubControl.SpawnGlubGlub2);

        // The null check keeps a repeated call from creating a second bar or subscribing
        // UpdateHealthBarUI twice.
        if(_healthBar == null)
        {
            GameObject go = Instantiate(healthBarPrefab);
            GUIDisplayManager.S.AttachGUI(go.transform, CameraAnchorTypes.LOWER_CENTER, healthBarPrefab.transform.localPosition);
            _healthBar = go.GetComponent<HealthBarUI>();
            UpdateHealthBarUI();
            mainDestructible.hpChangedEvent += UpdateHealthBarUI;
        }
    }

    IEnumerator AttackCoroutine()
    {
        while (true)
        {
            if (_isSurvivalPhase)
            {
                TryUnlockSurvivalAttacks();
            }

            if (_attackQueue.Count == 0)
            {
                yield return null;
            }
            else
            {
                // execute exactly one attack from the queue
                AttackDelegate CurrentAttack = _attackQueue[_attackQueueIndex];
                Transform currentTarget = GetTarget();
                // Yielding the attack's enumerator makes this loop wait until that attack
                // coroutine finishes before the delay starts.
                yield return CurrentAttack(currentTarget);

                // After the delay the index advances modulo the current count, so attacks unlocked
                // during this one join the rotation: index 1 with 3 entries goes to 2, and with 2
                // entries it goes back to 0.
                yield return new WaitForSeconds(delayBetweenAttacks);

                // move queueIndex forward and loop back around if needed
                _attackQueueIndex = (_attackQueueIndex + 1) % _attackQueue.Count;
            }
        }
    }

    public void TryUnlockTDAttacks(int waveIndex)
    {
        // Each call with wave 2 queues another SpawnGlubGlub1 entry.
        if (waveIndex == 2)
        {
            AddAttackToQueue(glubControl.SpawnGlubGlub1);
            Debug.Log("<color=yellow>" + "unlocked " + "SpawnGlubGlub1" + "</color>");
        }
        if(waveIndex == eyeLasersEnabledWave)
        {
            eyeLaserLeft.SetActive(true);
            eyeLaserRight.SetActive(true);
        }
    }

    void TryUnlockSurvivalAttacks()
    {
        // check for health below %threshold and unlock surival unique attacks
        float damagePercent = 1 - mainDestructible.health.GetHealthPercent();
        // damagePercent is the fraction of health lost. At 35% health it is 0.65, which passes
        // both checks in one pass, so the wall is queued before the swipe, and the flags keep each
        // unlock to once.
        if (!_isGlubGlubWallUnlocked && damagePercent > 0.3f)
        {
            _isGlubGlubWallUnlocked = true;
            AddAttackToQueue(glubControl.ShootGlubGlubWall);
            Debug.Log("<color=yellow>" + "damagePercent " + damagePercent + ", " + "unlocked " + "GlubGlubWall" + "</color>");
        }
        if (!_isArmSwipeUnlocked && damagePercent > 0.5f)
        {
            _isArmSwipeUnlocked = true;
            AddAttackToQueue(armControl.ArmSwipe);
            Debug.Log("<color=yellow>" + "damagePercent " + damagePercent + ", " + "unlocked " + "ArmSwipe" + "</color>");
        }
    }

    void UpdateHealthBarUI()
    {
        Health heathProps = mainDestructible.health;
        float percentage = heathProps.GetHealthPercent();
        _healthBar.SetProgressValue(percentage);
        _healthBar.SetProgressText("BOSS " + heathProps.currHP + "/" + heathProps.maxHP);
    }

    /// <summary>
    /// The index advances before it is read, so the first target is hero 1, or hero 0 with a single
    /// hero. An empty hero list makes the integer modulo throw.
    /// </summary>
    public Transform GetTarget()
    {
        targetNumber = (targetNumber + 1) % heroList.Count;
        return heroList[targetNumber].transform;
    }
}
