/*
 * Lets a hero at this trigger start the aegis laser attack and then enforces a cooldown. While
 * idle, Update watches for that hero's trigger button. DoTrigger allows one sweep coroutine at a
 * time. The sweep zooms the active camera unless the screen is split, waits for the boss animator
 * to leave and return to its starting state, then resets the zoom and fills a progress bar over
 * cooldownDuration. Returning to Idle stops the hero's control and resets the trigger.
 */
using System.Collections;
using UnityEngine;

public class AegisEyeLaserTrigger : TriggeredObject
{
    /// <summary>
    /// Uninitialized is the field's default, so Start's switch to Idle passes SetState's equality
    /// check and runs the Idle reset.
    /// </summary>
    private enum LaserState
    {
        Uninitialized,
        Idle,
        Firing,
        Cooldown,
    }

    public Aegis aegis;
    [Range(0f, 1f)]
    public float cameraZoomLevel = 1.0f;
    public float cooldownDuration = 5f;
    public ProgressBar staminaBar;
    public SpriteRenderer placeholderSprite;

    /// <summary>
    /// Non-null from DoTrigger until the end of the cooldown; clearing it is what lets the next
    /// attack start.
    /// </summary>
    protected Coroutine _sweepCoroutine;
    private LaserState _currentState;

    protected override void Start()
    {
        base.Start();
        staminaBar.gameObject.SetActive(false);
        SetState(LaserState.Idle);
    }

    public override void DoTrigger()
    {
        if (_sweepCoroutine != null)
        {
            // skip if attack already in progress
            return;
        }

        base.DoTrigger();

        _sweepCoroutine = StartCoroutine(DoSweep());
    }

    private IEnumerator DoSweep()
    {
        SetState(LaserState.Firing);

        // adjust zoom level of currently active camera
        var cameraManager = CameraManager.S;
        CameraMain activeCam = null;
        // A zoom level of 0, or a split screen, leaves activeCam null, so no zoom is set or reset.
        if (!cameraManager.GetIsScreenSplit() && cameraZoomLevel > 0)
        {
            activeCam = cameraManager.GetActiveCamera();
            activeCam.SetTemporaryZoomLevel(cameraZoomLevel);
        }

        // Play animation. Wait for Aegis to transition into next state.
        var initialState = aegis.animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        aegis.TriggerLaserAttack();
        while (aegis.animator.GetCurrentAnimatorStateInfo(0).shortNameHash == initialState)
        {
            yield return null;
        }

        // Wait for Aegis to finish animating eyes.
        while (aegis.animator.GetCurrentAnimatorStateInfo(0).shortNameHash != initialState)
        {
            yield return null;
        }
        SetState(LaserState.Cooldown);

        // reset camera zoom level
        if (activeCam != null)
        {
            activeCam.ResetTemporaryZoomLevel();
        }

        // show cooldown progress
        staminaBar.gameObject.SetActive(true);
        var timeElapsed = 0.0f;
        while (timeElapsed < cooldownDuration)
        {
            // Progress rises from 0 toward 1; time is added after the yield, so the first frame
            // shows 0.
            staminaBar.SetProgress(timeElapsed / cooldownDuration);
            yield return null;
            timeElapsed += Time.deltaTime;
        }
        staminaBar.gameObject.SetActive(false);
        SetState(LaserState.Idle);

        _sweepCoroutine = null;
    }

    private void SetState(LaserState newState)
    {
        if (_currentState == newState)
        {
            return;
        }

        // Entering Idle, at Start and after each cooldown, stops the hero's control and clears
        // currentHero before resetting the trigger.
        if (newState == LaserState.Idle)
        {
            if (currentHero != null)
            {
                currentHero.StopControl();
                currentHero = null;
            }
            ResetTrigger();
        }

        _currentState = newState;
    }

    /// <summary>
    /// Replaces the base Update without calling it.
    /// </summary>
    protected override void Update()
    {
        if (_currentState == LaserState.Idle
            && currentHero != null
            && currentHero.IsControlledByPlayer()
            && GameManager.S.currentGameStatus == GameStatuses.IN_GAME)
        {
            var inputManager = InputManager.S;
            if (inputManager.GetButtonDown(inputManager.triggerAction, currentHero.playerIndex))
            {
                DoTrigger();
            }
        }
    }
}
