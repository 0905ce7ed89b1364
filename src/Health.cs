/*
 * Tracks an object's hit points. AddHP clamps changes to 0..maxHP and raises increase or decrease
 * events with the amount actually applied. When health bars are enabled, any real change borrows a
 * pooled bar, colors it, and runs a coroutine that keeps the bar over the object for
 * DamageManager's visible duration, fades it, and returns it to the pool. The enable, disable and
 * destroy callbacks hide, restart or return that pooled bar along with the object.
 */
using UnityEngine;
using System.Collections;

public class Health : MonoBehaviour {

    public int maxHP = 10;
    protected int _currHP;
    public int currHP { get { return _currHP; } }

    protected bool _useHealthBar;

    protected ProgressBar _healthBar;
    protected Coroutine _healthBarCoroutine;

    protected bool _useOverrideColor;
    protected Color _overrideColor;

    void Awake ()
    {
        // Starts full; SetHP can later set any value without clamping or events.
        _currHP = maxHP;
    }

    void OnDestroy ()
    {
        if (_healthBarCoroutine != null)
        {
            StopCoroutine(_healthBarCoroutine);
            _healthBarCoroutine = null;
        }

        // only return if not shutting down
        if (!GameManager.isShuttingDown && _healthBar != null)
        {
            PoolManager.S.PutObject(Singleton<DamageManager>.Instance.enemyHealthBarPrefab, _healthBar.gameObject);
            _healthBar = null;
        }
    }

    void OnEnable ()
    {
        // Coroutines halt when the GameObject is deactivated, so a bar that was showing is
        // reactivated here and its hide timer restarts from zero.
        if (_healthBarCoroutine != null && _healthBar != null)
        {
            _healthBar.gameObject.SetActive(true);
            StopCoroutine(_healthBarCoroutine);
            _healthBarCoroutine = StartCoroutine(DelayHideHealthBarAndUpdatePosition());
        }
    }

    void OnDisable ()
    {
        if (_healthBar != null)
        {
            _healthBar.gameObject.SetActive(false);
        }
    }

    public event System.Action<int> hpIncreasedEvent;
    public event System.Action<int> hpDecreasedEvent;

    public void SetHP (int newHP)
    {
        _currHP = newHP;
    }

    public void AddHP (int hpToAdd)
    {
        int prevHP = _currHP;
        // The result is clamped. With currHP 8 and maxHP 10, adding 5 gives 10 and raises
        // hpIncreasedEvent(2); adding -12 gives 0 and raises hpDecreasedEvent(-8), with the amount
        // passed as a negative number.
        int newHP = Mathf.Max(0, Mathf.Min(_currHP + hpToAdd, maxHP));
        int added = newHP - prevHP;
        _currHP = newHP;

        if (added > 0 && hpIncreasedEvent != null)
        {
            hpIncreasedEvent(added);
        }
        else if (added < 0 && hpDecreasedEvent != null)
        {
            hpDecreasedEvent(added);
        }

        // A clamped no-op, such as healing at full health, shows no bar.
        if (_useHealthBar && added != 0)
        {
            ShowHealthBar();
        }
    }

    public float GetHealthPercent ()
    {
        // Integer HP is cast to float first, so 7 of 10 gives 0.7 rather than 0.
        return (float)_currHP / maxHP;
    }

    public bool IsMaxHealth()
    {
        return _currHP == maxHP;
    }

    public void SetUseHealthBar (bool use)
    {
        _useHealthBar = use;
    }

    public void SetOverrideColor (bool useOverrideColor, Color color)
    {
        _useOverrideColor = useOverrideColor;
        _overrideColor = color;

        if (_healthBar != null)
        {
            UpdateColor();
        }
    }

    public void TryShowHealthBar ()
    {
        if (_useHealthBar)
        {
            ShowHealthBar();
        }
    }

    protected void ShowHealthBar ()
    {
        // The bar is taken from the pool only when none is held, and reused while the hide
        // coroutine is still pending; it comes out at Vector3.zero and is moved over the object
        // here.
        if (_healthBar == null)
        {
            DamageManager damageManager = Singleton<DamageManager>.Instance;
            GameObject barObj = PoolManager.S.GetObject(damageManager.enemyHealthBarPrefab, Vector3.zero);

            barObj.transform.position = transform.position + (Vector3)damageManager.enemyHealthBarOffset;
            _healthBar = barObj.GetComponent<ProgressBar>();

            UpdateColor();
        }

        _healthBar.Show(0);
        _healthBar.SetProgress((float)currHP / maxHP);

        // Restarting the coroutine resets the visible timer, so repeated hits keep the bar up.
        if (_healthBarCoroutine != null)
            StopCoroutine(_healthBarCoroutine);

        _healthBarCoroutine = StartCoroutine(DelayHideHealthBarAndUpdatePosition());
    }

    protected void UpdateColor ()
    {
        // When set, the override color wins over equipment and default colors for both sprites.
        if (_useOverrideColor)
        {
            _healthBar.fillSprite.color = _overrideColor;
            _healthBar.barSprite.color = _overrideColor;
            return;
        }
            
        EquipmentColor equipColors = GetComponent<EquipmentColor>();

        DamageManager damageManager = Singleton<DamageManager>.Instance;
        if (damageManager.isEquipmentColorEnabled && equipColors != null)
        {
            _healthBar.fillSprite.color = equipColors.colorType1 != EquipmentColor.ColorType.None ?
                damageManager.GetTintColor(equipColors.colorType1) : damageManager.defaultHealthBarColor;

            // With no second equipment color, the bar sprite matches whatever color the fill
            // received.
            _healthBar.barSprite.color = equipColors.colorType2 != EquipmentColor.ColorType.None ?
                damageManager.GetTintColor(equipColors.colorType2) : _healthBar.fillSprite.color;
        }
        else
        {
            _healthBar.fillSprite.color = damageManager.defaultHealthBarColor;
            _healthBar.barSprite.color = damageManager.defaultHealthBarColor;
        }
    }

	protected IEnumerator DelayHideHealthBarAndUpdatePosition ()
	{
        DamageManager damageManager = Singleton<DamageManager>.Instance;
        Transform healthBarTransform = _healthBar.transform;
        Transform rootTransform = transform;

        float timeElapsed = 0.0f;
        while (timeElapsed < damageManager.healthBarVisibleDuration)
        {
            yield return null;

            timeElapsed += Time.deltaTime;
            healthBarTransform.position = rootTransform.position + (Vector3)damageManager.enemyHealthBarOffset;
        }

        _healthBar.Hide(damageManager.healthBarFadeDuration);

        timeElapsed = 0.0f;
        while (timeElapsed < damageManager.healthBarFadeDuration)
        {
            yield return null;

            timeElapsed += Time.deltaTime;
            healthBarTransform.position = rootTransform.position + (Vector3)damageManager.enemyHealthBarOffset;
        }

        // After the fade, the bar goes back to the pool and the reference is cleared, so the next
        // ShowHealthBar fetches one again.
        PoolManager.S.PutObject(damageManager.enemyHealthBarPrefab, _healthBar.gameObject);
        _healthBar = null;
    }
}
