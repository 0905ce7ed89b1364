/*
 * Shows the minigame results screen and grants chips for each prize tier the new score reaches for
 * the first time. Init must be called once when the screen opens. It compares the score with the
 * saved minigame high score, colours each prize row as newly won, already won or still locked, and
 * saves a new high score. Update then waits for an input delay and calls the continue callback
 * once, on confirm or cancel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MinigameResultsUI : MonoBehaviour {
  /// <summary>
  /// One prize tier: reaching pointThreshold grants chipAmount chips, and the three widgets show
  /// the tier and its state.
  /// </summary>
  [Serializable]
  public class MinigamePrizeInfo {
    public Text pointLabel;
    public Text chipLabel;
    public Image icon;
    public int pointThreshold;
    public int chipAmount;
  }

  public Text finalScore;
  public GameObject highScoreLabel;
  public Text highScoreText;
  public List<MinigamePrizeInfo> prizes;
  [LocalizedTextID]
  public string pointTextID;
  [LocalizedTextID]
  public string chipTextID;
  public Color newColorTitle;
  public Color newColorSub;
  public Color oldColorTitle;
  public Color oldColorSub;
  public Color lockedColor;

  /// <summary>
  /// Cleared after it is called, so the player's input fires the callback only once.
  /// </summary>
  Action _continueCallback;
  /// <summary>
  /// Unscaled time, so the input delay still passes while the game is paused or slowed.
  /// </summary>
  float _openTime;

  public void Init(int score, Action continueCallback) {
    finalScore.text = score.ToString();
    _continueCallback = continueCallback;
    _openTime = Time.unscaledTime;

    // -1 means no recorded high score, so every tier with a threshold of zero or more counts as
    // not yet won.
    int prevHighScore = -1;
    var gameData = DataManager.Instance.currentGameData;
    if (gameData != null && gameData.minigameHighScore > -1) {
      prevHighScore = gameData.minigameHighScore;
      bool isNewHighScore = score > prevHighScore;
      // Shows the better of the new and the previous score, so the label already reflects the high
      // score that is saved below.
      highScoreText.text = (isNewHighScore ? score : prevHighScore).ToString();
    }
    else {
      highScoreLabel.SetActive(false);
      highScoreText.gameObject.SetActive(false);
    }
    Debug.Log(this + " Init: prevHighScore " + prevHighScore + ", newHighScore " + score);

    string localizedPointLabel = DialogController.S.GetLocalizedText(pointTextID);
    string localizedChipLabel = DialogController.S.GetLocalizedText(chipTextID);

    var numPrizes = prizes.Count;
    for (int i = 0; i < numPrizes; i++) {
      var prizeInfo = prizes[i];
      prizeInfo.pointLabel.text = string.Format(localizedPointLabel, prizeInfo.pointThreshold);
      prizeInfo.chipLabel.text = string.Format(localizedChipLabel, prizeInfo.chipAmount);

      // Example: previous 150, new 320, thresholds 100/300/500: tier 100 was already won, tier 300
      // is newly won and pays its chips, and tier 500 stays locked.
      bool hadHighScore = prevHighScore >= prizeInfo.pointThreshold;
      bool beatScore = score >= prizeInfo.pointThreshold;
      if (!hadHighScore && beatScore) {
        GUIDebugMenuManager.LogColor("green", "Unlocked new minigame prize! "
          + "pointThreshold " + prizeInfo.pointThreshold
          + ", prevScore " + prevHighScore
          + ", newScore " + score);
        GameManager.S.SetAddResourceAmountOverride(null);
        GameManager.S.AddResourceAmount(ResourceTypes.Chip, prizeInfo.chipAmount);
        prizeInfo.icon.color = newColorSub;
        prizeInfo.pointLabel.color = newColorTitle;
        prizeInfo.chipLabel.color = newColorSub;
      }
      else if (hadHighScore) {
        Debug.Log("Already obtained prize: pointThreshold " + prizeInfo.pointThreshold
          + ", prevScore " + prevHighScore
          + ", newScore " + score);
        prizeInfo.icon.color = oldColorSub;
        prizeInfo.pointLabel.color = oldColorTitle;
        prizeInfo.chipLabel.color = oldColorSub;
      }
      else {
        Debug.Log("Did not obtain prize: pointThreshold " + prizeInfo.pointThreshold
          + ", prevScore " + prevHighScore
          + ", newScore " + score);
        prizeInfo.icon.color = lockedColor;
        prizeInfo.pointLabel.color = lockedColor;
        prizeInfo.chipLabel.color = lockedColor;
      }
    }

    // Saves only when the score strictly beats the previous best; with no previous score (-1), any
    // score of zero or more is saved.
    if (gameData != null && score > prevHighScore) {
      gameData.minigameHighScore = score;
      DataManager.Instance.SaveCurrentGame();
    }
  }

  void Update() {
    float timeElapsed = Time.unscaledTime - _openTime;
    // Input is ignored until the dialog's initialInputDelay has passed since Init, so a button
    // still held from the minigame does not skip the screen.
    if (timeElapsed < DialogController.S.initialInputDelay) {
      return;
    }

    var inputManager = InputManager.S;
    if (_continueCallback != null) {
      if (inputManager.GetConfirmButton() || inputManager.GetCancelButton()) {
        _continueCallback();
        _continueCallback = null;
        // Disabling the component stops Update, so no further input is read.
        enabled = false;
      }
    }
  }
}
