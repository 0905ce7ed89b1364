/*
 * Shows the level-complete screen and grants the level's rewards. OnEnable decides the screen
 * mode: a feedback page for the last backer-build level, or the demo bottom bar. It then runs
 * UpdateRewards, which checks each reward's metric, unlocks new ones and fills the metric and
 * reward panels, and it can then autosave. Update waits for confirm (next scene) or cancel (title
 * screen, when allowed). Either one closes the menu once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WinScreen : MonoBehaviour
{
  public Color newColorTitle;
  public Color newColorSub;
  public Color oldColorTitle;
  public Color oldColorSub;
  public Color lockedColor;

  /// <summary>
  /// metricPanels and rewardPanels are indexed together; an empty metricPanels list selects the
  /// mode that grants rewards without showing them.
  /// </summary>
  public List<WinScreenPanel> metricPanels; // 3 max
  public List<WinScreenPanel> rewardPanels; // 3  max
  public List<Image> stars;
  public List<Image> arrows;

  [LocalizedTextID]
  public string nextLevelTextID;

  /// <summary>
  /// True only on the demo win screen before the last demo level; it allows cancel and the extra
  /// bottom-bar prompt.
  /// </summary>
  bool _allowReturnToTitle = false;
  /// <summary>
  /// Set by the first confirm or cancel so that input in later frames cannot start a second close.
  /// </summary>
  bool _isClosing = false;


  void OnEnable()
  {
    var gameManager = GameManager.S;
    var isLastBackerBuildLevel = gameManager.IsLastBackerBuildLevel();
    var isLastDemoBuildLevel = gameManager.IsLastDemoBuildLevel();
    // On the last backer-build level the screen only opens the feedback page after a delay; it
    // skips rewards and saving.
    if (isLastBackerBuildLevel && gameManager.IsFeedbackUrlEnabled())
    {
      StartCoroutine(DelayOpenFeedbackURL());
      return;
    }

    if (gameManager.UseDemoWinScreen())
    {
      _allowReturnToTitle = !isLastDemoBuildLevel;
      if (_allowReturnToTitle)
      {
        UpdateDemoBottomBar();
      }
    }

    UpdateRewards();

    var dataManager = DataManager.Instance;
    // Autosave is skipped on the last demo and last backer-build levels.
    if (dataManager.autoSaveOnLevelComplete && !isLastDemoBuildLevel && !isLastBackerBuildLevel)
    {
      dataManager.SaveCurrentGame();
    }
  }

  void OnConfirm()
  {
    if (_isClosing)
    {
      return;
    }
    _isClosing = true;

    var musicManager = MusicManager.S;
    musicManager.PlayShot(musicManager.sfx_confirm);
    MenuManager.S.CloseMenuThenCall(gameObject, GameManager.S.LoadNextScene);
  }

  void OnCancel()
  {
    if (_isClosing)
    {
      return;
    }
    _isClosing = true;

    var musicManager = MusicManager.S;
    musicManager.PlayShot(musicManager.sfx_back);
    MenuManager.S.CloseMenuThenCall(gameObject, GameManager.S.ReturnMainMenu);
  }


  #region Update Methods

  void Update()
  {
    if (_isClosing)
    {
      return;
    }

    var inputManager = InputManager.S;
    // Cancel is checked first, and only when returning to the title is allowed; otherwise cancel
    // input is ignored.
    if (_allowReturnToTitle && inputManager.GetCancelButtonAnyPlayer())
    {
      OnCancel();
    }
    else if (inputManager.GetConfirmButtonAnyPlayer())
    {
      OnConfirm();
    }
  }

  void UpdateRewards()
  {
    GameData gameData = DataManager.Instance.currentGameData;
    AreaLevelData.LevelData levelData = null;
    List<RewardMetric> rewardsEarned = null;
    
    AreaLevelData.BonusLevelData bonusLevelData = GameManager.S.bonusLevelData;
    // A bonus level is one with bonusLevelData set on GameManager; its rewards come from that data
    // and not from the current level's save.
    bool isBonusLevel = (bonusLevelData != null);
    if (isBonusLevel)
    {
      levelData = bonusLevelData.levelData;
      rewardsEarned = new List<RewardMetric>();
    }
    else
    {
      levelData = gameData.GetCurrentLevelData();
      var levelSaveData = gameData.GetLevelSaveData(gameData.currentLevel);
      rewardsEarned = levelSaveData.rewardsEarned;
      // A missing list is created and attached to the level's save data, so the list used here is
      // the one the save holds.
      if (rewardsEarned == null)
      {
        rewardsEarned = new List<RewardMetric>();
        levelSaveData.rewardsEarned = rewardsEarned;
      }
    }

    List<RewardData> rewards = levelData.rewards;
    int numRewards = rewards.Count;
    bool isNew = true;
    bool isLocked = true;

    if (metricPanels.Count == 0)
    {
      // Handle rewards without metric/reward display (currently the backer build win screen)
      for (int i = 0; i < numRewards; i++)
      {
        RewardData rewardData = rewards[i];
        // A reward is new when its metric is not yet in the earned list, and it is unlocked only
        // when the metric is also met.
        isNew = !rewardsEarned.Contains(rewardData.metric);
        isLocked = IsRewardLocked(rewardData.metric);

        if (isNew && !isLocked)
        {
          gameData.TryUnlockReward(rewardsEarned, rewardData);
        }
      }
      return;
    }

    int numPanels = rewardPanels.Count;
    // Rewards past the panel count are neither shown nor unlocked in this path.
    if (numRewards > numPanels)
    {
      Debug.LogWarning("There are more rewards " + numRewards + " than available panels " + numPanels);
    }
    int numStars = stars.Count;

    for (int i = 0; i < numPanels; i++)
    {
      var metricPanel = metricPanels[i];
      var rewardPanel = rewardPanels[i];
      // Panels past the reward count are hidden; example: 2 rewards and 3 panels hide the third
      // panel, star and arrow.
      bool active = i < numRewards;

      if (active)
      {
        RewardData rewardData = rewards[i];
        // On a bonus level every reward counts as new, whatever the save holds.
        isNew = isBonusLevel || !rewardsEarned.Contains(rewardData.metric);
        isLocked = IsRewardLocked(rewardData.metric);

        if (isNew && !isLocked)
        {
          // A bonus level's rewards all share its one metric, so each is unlocked against a list
          // of its own; one shared list would let only the first through.
          gameData.TryUnlockReward(isBonusLevel ? new List<RewardMetric>() : rewardsEarned, rewardData);
        }

        metricPanel.SetMetric(rewardData);
        rewardPanel.SetReward(rewardData);

        metricPanel.SetColors(this, isLocked, isNew);
        rewardPanel.SetColors(this, isLocked, isNew);
      }

      metricPanel.gameObject.SetActive(active);
      rewardPanel.gameObject.SetActive(active);
      // Stars and arrows are updated only for indices below the star count, and they follow the
      // same index as the arrows.
      if (i < numStars)
      {
        stars[i].gameObject.SetActive(active);
        arrows[i].gameObject.SetActive(active);

        if (active)
        {
          stars[i].color = isLocked ? lockedColor : newColorSub;
          arrows[i].color = isLocked ? lockedColor : newColorTitle;
        }
      }
    }
  }

  /// <summary>
  /// Returns true when the metric was not met this run, or when it cannot be judged.
  /// </summary>
  bool IsRewardLocked(RewardMetric metric)
  {
    if (metric == RewardMetric.BaseHealth)
    {
      var enemyLevel = EnemyLevelManager.S.enemyLevel;
      // Anything below full tower health locks it: 80 of 100 HP is locked, 100 of 100 is not.
      return (enemyLevel.currTowerHP < enemyLevel.maxTowerHP);
    }
    else if (metric == RewardMetric.WavesCleared || metric == RewardMetric.BonusLevelComplete)
    {
      return false;
    }
    else if (metric == RewardMetric.CollectEveryRelic)
    {
      var level = LevelManager.S.level;
      // A level with no relics treats this metric as not met.
      if (level.totalScrapCount == 0)
      {
        Debug.LogWarning("RewardMetric is " + metric + ", but no relics are in this level");
        return true;
      }

      return !level.GetCollectedAllRelics();
    }
    else
    {
      // Unknown metrics count as locked, so they are never granted.
      Debug.LogWarning("Reward metric " + metric + " not implemented");
      return true;
    }
  }

  #endregion

  IEnumerator DelayOpenFeedbackURL()
  {
    float timeElapsed = 0.0f;
    // Waits one second of unscaled time, so the delay also passes while the game is paused.
    while (timeElapsed < 1.0f)
    {
      yield return null;
      timeElapsed += Time.unscaledDeltaTime;
    }
    Application.OpenURL("https://forms.example/feedback");
  }

  /// <summary>
  /// Changes the first right-aligned prompt to the next-level text and appends a return-to-title
  /// prompt bound to Cancel.
  /// </summary>
  void UpdateDemoBottomBar()
  {
    var bottomBarOptions = GetComponent<BottomBarDisplayOptions>();
    bottomBarOptions.rightAlignedOptions[0].textID = nextLevelTextID;

    // Add return to title screen prompt
    BottomBarDisplayOption returnMainMenu = new BottomBarDisplayOption(DialogController.S.returnToTitleTextID, InputActionID.Cancel); 
    bottomBarOptions.rightAlignedOptions.Add(returnMainMenu);

    // The bottom bar is refreshed at once only when this object is active itself; otherwise the
    // edited options are just stored.
    if (gameObject.activeSelf)
    {
      var bottomBarUI = MenuManager.S.GetBottomBarUI();
      bottomBarUI.SetDisplayOptions(bottomBarOptions.leftAlignedOptions, bottomBarOptions.rightAlignedOptions);
    }
  }
}
