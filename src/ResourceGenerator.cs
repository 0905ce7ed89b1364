/*
 * Block that charges over time and, once full, drops items at an anchor when its control is
 * triggered, then charges again. The control's start and stop events speed up the charge while it
 * is operated, and a progress bar shows the charge, switching between charge and ready colours.
 */
using UnityEngine;

public class ResourceGenerator : Block 
{
    public float chargeTime = 30f;
    /// <summary>
    /// While controlled, charge grows at 1/this rate, e.g. 0.5 doubles it so 30 s becomes 15 s.
    /// </summary>
    public float playerChargeTimeModifier = .5f;
    [FMODUnity.EventRef]
    public string dropSfx = "event:/general/collect_specialstone";
    [FMODUnity.EventRef]
    public string readySfx = "event:/general/weapon_ready";

    public TriggeredControlItem control;
    public DropItems dropItems;
    public Transform dropAnchor;
    public GameObject dropFxPrefab;
    public GameObject readyFxPrefab;
    public ProgressBar progressBar;
    public Color chargeBarColor;
    public Color readyBarColor;

    protected float _currentChargeTime;
    protected float _currMultiplier = 1;

    protected override void Awake()
    {
        base.Awake();

        // Starts fully charged, so the first drop is available at once.
        _currentChargeTime = chargeTime;
        dropItems.type = DropItems.DropItemsType.Manual;
    }

    protected override void Start()
    {
        base.Start();

        control.ControlStartEvent += OnControlStart;
        control.ControlStopEvent += OnControlStop;

        progressBar.SetBarColor(readyBarColor);
        progressBar.SetProgress(1);
        progressBar.Show();
    }

    protected void OnControlStart()
    {
        _currMultiplier = 1 / playerChargeTimeModifier;
    }

    protected void OnControlStop()
    {
        _currMultiplier = 1;
    }

    protected void Update()
    {
        // Charging and drops pause outside active play.
        if (GameManager.S.currentGameStatus != GameStatuses.IN_GAME) {
            return;
        }

        // True while still charging; it also gates the ready cue below, so that cue fires only on
        // the frame the charge reaches full.
        bool showReady = _currentChargeTime < chargeTime;
        if (showReady){
            _currentChargeTime += Time.deltaTime * _currMultiplier;
            float progress = Mathf.Min(_currentChargeTime / chargeTime, 1);
            progressBar.SetProgress(progress);
        }

        if (_currentChargeTime >= chargeTime){
            // If the control is already triggered when the charge fills, items drop at once and
            // the ready cue is skipped.
            if (control.isTriggered){
                _currentChargeTime = 0;
                dropItems.DropItemAt(dropAnchor.position);
                if (dropFxPrefab != null){
                    PoolManager.S.TryPlayPooledEffect(dropFxPrefab, dropAnchor.position);
                }
                musicManager.PlayShot(dropSfx, dropAnchor.position);
                progressBar.SetBarColor(chargeBarColor);
            } else if (showReady){
                progressBar.SetBarColor(readyBarColor);
                if (readyFxPrefab != null){
                    PoolManager.S.TryPlayPooledEffect(readyFxPrefab, transform.position);
                }
                musicManager.PlayShot(readySfx, dropAnchor.position);
            }
        }
    }
}
