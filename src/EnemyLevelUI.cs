using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// In-game UI for EnemyLevel.
/// </summary>
public class EnemyLevelUI : MonoBehaviour {

	// This GameObject is to indicate if there're still any enemy in current level
	public GameObject enemyIndicator;

	// This GameObject is for time bar for time base wave/level
	public GameObject timeBar;
    public ProgressBar countdownBar;

	[LocalizedTextIDAttribute]
	public string waveLabelTextID;

	[LocalizedTextIDAttribute]
	public string waveLabelCountdownTextID;

	public Text waveLabel;

	// For display when it is in enemy phase
	public GameObject enemyPhase;

	// For display when it is in player phase
	public GameObject playerPhase;

	TextMesh enemyCountText;

	GUIFlash enemyPhaseFlash;
	GUIFlash playerPhaseFlash;

    public float phaseHintDuration = 5f;

    public Color countdownHighlightColor = Color.red;
    public float countdownColorStartTime = 10f;
    public float countdownColorEndTime = 5f;

    public string objectiveHeaderText = "MISSION OBJECTIVE";
    public float objectiveFadeDuration = 1f;
    public float objectiveVisibleDuration = 1f;

    #region Private UI Fields
    private bool _isEnemyPhaseHintActive;
    private bool _isPlayerPhaseHintActive;
    private bool _isTimebarActive;
    private bool _isWaveCountActive;

    private Color _originalCountdownColor;
    private Color _originalTimebarFillColor;
    private Color _originalTimebarBarColor;

    private string _originalObjectiveHeader;
    #endregion

    #region Mono
    /// <summary>
    /// Every visibility flag starts false here, so all combat elements begin hidden until they are
    /// switched on.
    /// </summary>
    void Awake() {
		enemyCountText = enemyIndicator.GetComponentInChildren<TextMesh>();
		enemyCountText.text = string.Empty;
		enemyIndicator.SetActive(false);

        timeBar.SetActive(_isTimebarActive);

        // Original colours are cached so countdown tinting always blends from the inspector
        // values.
        _originalTimebarFillColor = countdownBar.fillImage.color;
        _originalTimebarBarColor = countdownBar.barImage.color;

        waveLabel.gameObject.SetActive(_isWaveCountActive);
        _originalCountdownColor = waveLabel.color;

        enemyPhaseFlash = enemyPhase.GetComponent<GUIFlash>();
		enemyPhase.SetActive(_isEnemyPhaseHintActive);

		playerPhaseFlash = playerPhase.GetComponent<GUIFlash>();
		playerPhase.SetActive(_isPlayerPhaseHintActive);
	}

    void OnDestroy()
    {
        // Skipped during shutdown, when these objects are being torn down anyway.
        if (GameManager.isShuttingDown)
            return;

        Destroy(enemyIndicator);
        Destroy(timeBar);
    }
    #endregion

    #region Properties
    /// <summary>
    /// Checks visibility of ui when triggered
    /// </summary>
    /// <param name="isVisible">Is UI panel visible?</param>
    public void SetCombatUiVisible(bool isVisible)
    {
        timeBar.SetActive(_isTimebarActive && isVisible);
        waveLabel.gameObject.SetActive(_isWaveCountActive && isVisible);
        enemyPhase.SetActive(_isEnemyPhaseHintActive && isVisible);
        playerPhase.SetActive(_isPlayerPhaseHintActive && isVisible);

        MenuManager.S.GetTopBarUI().towerHealth.SetVisible(isVisible);
    }

    /// <summary>
    /// Set whether is is able to display enemy counter
    /// </summary>
    /// <param name="isActive">Trigger visibility of enemy indicator</param>
    public void SetEnemyIndicatorActive(bool isActive)
    {
    }

    /// <summary>
    /// Set the text that shows how many enemy exist in the level
    /// </summary>
    /// <param name="enemyCount">Number text to display</param>
    public void SetEnemyCount(int enemyCount)
	{
		if(enemyCountText != null)
		{
			// Pads to two digits, for example 7 becomes "07 ENEMIES LEFT"; larger counts show in
			// full.
			enemyCountText.text =  enemyCount.ToString("00") + " ENEMIES LEFT";
		}
	}

    /// <summary>
    /// Trigger visibility of timebar and wavelabel
    /// </summary>
    /// <param name="isActive">Active state</param>
	public void SetTimebarActive(bool isActive)
    {
        // The flag is stored so SetCombatUiVisible can restore the bar later.
        _isTimebarActive = isActive;

        timeBar.SetActive(isActive);
        SetWaveCountActive(isActive);
    }

    /// <summary>
    /// Update text of current wave count.
    /// </summary>
    /// <param name="waveIndex">current index</param>
    /// <param name="lastWaveIndex">total number of waves</param>
    /// <param name="currentTime">Optional</param>
    public void UpdateWaveText(int waveIndex, int lastWaveIndex, float currentTime = -1f)
    {
        // Converts a zero-based index to a one-based display number and never shows below 1; for
        // example index -1 or 0 both display 1.
        int index = Mathf.Max(1, waveIndex + 1);
        int endIndex = lastWaveIndex + 1;

        // A negative currentTime, the default, always gives the label without the countdown.
        if (EnemyLevelManager.S.IsInPlayerPhase() && currentTime >= 0)
        {
            var label = DialogController.S.GetLocalizedText(waveLabelCountdownTextID);
            waveLabel.text = string.Format(label, index, endIndex, (int)currentTime);
            
            // When the time bar is shown, the bar carries the colour warning instead of the label.
            if (!_isTimebarActive)
            {
                // With start 10 and end 5, 10 seconds left gives 0, 7.5 gives 0.5 and 5 gives 1;
                // values outside that range are clamped by Color.Lerp.
                var colorLerpAmount = 1 - (currentTime - countdownColorEndTime) / (countdownColorStartTime - countdownColorEndTime);
                waveLabel.color = Color.Lerp(_originalCountdownColor, countdownHighlightColor, colorLerpAmount);
            }
        }
        else
        {
            var label = DialogController.S.GetLocalizedText(waveLabelTextID);
            waveLabel.text = string.Format(label, index, endIndex);
        }
    }

    public void SetWaveCountActive(bool isActive)
    {
        _isWaveCountActive = isActive;

        waveLabel.gameObject.SetActive(_isWaveCountActive);
    }

    /// <summary>
    /// Describes the enemy is attacking the player's tower
    /// </summary>
    public void ShowEnemyPhaseHint()
    {
        // Ignores repeat calls while the hint is showing, so the hide timer is not scheduled
        // twice.
        if (_isEnemyPhaseHintActive)
            return;

        // Only one phase hint may flash at a time.
        HidePlayerPhaseHint();

        _isEnemyPhaseHintActive = true;

        enemyPhase.SetActive(true);
        enemyPhaseFlash.StartFlash();

        // The string name has to match the method name exactly, because Invoke looks it up by
        // name.
        Invoke("HideEnemyPhaseHint", phaseHintDuration);
    }

    /// <summary>
    /// Stops the flashing but leaves the GameObject active.
    /// </summary>
    private void HideEnemyPhaseHint() {
        _isEnemyPhaseHintActive = false;
        enemyPhaseFlash.StopFlash();
    }

    /// <summary>
    /// Describes the player's turn to protect their towers
    /// </summary>
    public void ShowPlayerPhaseHint()
    {
        if (_isPlayerPhaseHintActive)
            return;

        // Only one phase hint may flash at a time.
        HideEnemyPhaseHint();

        _isPlayerPhaseHintActive = true;

        playerPhase.SetActive(true);
        playerPhaseFlash.StartFlash();

        // The string name has to match the method name exactly, because Invoke looks it up by
        // name.
        Invoke("HidePlayerPhaseHint", phaseHintDuration);
    }

    private void HidePlayerPhaseHint() {
        _isPlayerPhaseHintActive = false;
        playerPhaseFlash.StopFlash();
    }

    /// <summary>
    /// Shows up level mission
    /// </summary>
    public void ShowObjectiveText()
    {
        var currentLevelData = DataManager.Instance.currentGameData.GetCurrentLevelData();
        MenuManager.S.GetSubtitleUI().ShowObjectiveText(objectiveHeaderText, currentLevelData.objectiveText, objectiveFadeDuration, objectiveVisibleDuration);
    }
    #endregion

    #region Countdown/Timebar

    /// <summary>
    /// Set timer progress & color highlight
    /// </summary>
    /// <param name="timeElapsed">Current time left</param>
    /// <param name="maxTime">Max time for this call</param>
    public void SetTimeBarValue(float timeElapsed, float maxTime)
    {
        // Fraction of time remaining; with elapsed 3 and max 12, the bar shows 0.75. A maxTime of
        // 0 divides by zero.
        var percent = 1 - timeElapsed / maxTime;

        countdownBar.SetProgress(percent);

        var remainingTime = maxTime - timeElapsed;
        // Same ramp as the wave label: full highlight once 5 or fewer seconds remain, with the
        // default values.
        var colorLerpAmount = 1 - (remainingTime - countdownColorEndTime) / (countdownColorStartTime - countdownColorEndTime);
        var fillColor = Color.Lerp(_originalTimebarFillColor, countdownHighlightColor, colorLerpAmount);
        var barColor = Color.Lerp(_originalTimebarBarColor, countdownHighlightColor, colorLerpAmount);

        countdownBar.SetColor(fillColor);
        countdownBar.SetBarColor(barColor);
    }
    #endregion

    #region Tower

    /// <summary>
    /// Show text telling how many tower left
    /// </summary>
    /// <param name="isVisible"></param>
    public void SetTowerHealthVisible(bool isVisible)
    {
        MenuManager.S.GetTopBarUI().towerHealth.SetVisible(isVisible);
    }

    public void FadeOutTowerHeartAtIndex(int index)
    {
        MenuManager.S.GetTopBarUI().towerHealth.FadeOutTowerHeartAtIndex(index);
    }
    #endregion

}
