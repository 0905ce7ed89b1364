/*
 * Fills one win-screen panel. The same component is used for a metric panel (what the player did)
 * and a reward panel (what they get). SetMetric or SetReward looks up the icon and text for the
 * reward in the area data and builds the localized, formatted description. SetColors then tints
 * all three widgets using the colours set on WinScreen, based on the locked and new flags that
 * UpdateRewards works out.
 */
using UnityEngine;
using UnityEngine.UI;

public class WinScreenPanel : MonoBehaviour
{
  public Image icon;
  public Text title;
  public Text description;

  public void SetMetric(RewardData rewardData)
  {
    var areaLevelData = DataManager.Instance.areaLevelData;
    // Matches the icon entry by the reward's metric; SetReward matches by reward type.
    var metricData = areaLevelData.rewardMetricIcons.Find(rmi => rmi.metric == rewardData.metric);
    icon.sprite = metricData.sprite;
    title.text = DialogController.S.GetLocalizedText(metricData.nameTextID);

    SetMetricDescription(rewardData, metricData);
  }

  public void SetReward(RewardData rewardData)
  {
    var areaLevelData = DataManager.Instance.areaLevelData;
    var iconData = areaLevelData.rewardTypeIcons.Find(rti => rti.type == rewardData.type);
    icon.sprite = iconData.sprite;

    SetRewardTitleAndDescription(rewardData, iconData);
  }

  /// <summary>
  /// A reward that is not new always uses the old colours, even when locked. Only a new reward
  /// shows the locked or new colours.
  /// </summary>
  public void SetColors(WinScreen winScreen, bool isLocked, bool isNew)
  {
    if (isNew)
    {
      if (isLocked)
      {
        icon.color = winScreen.lockedColor;
        title.color = winScreen.lockedColor;
        description.color = winScreen.lockedColor;
      }
      else
      {
        icon.color = winScreen.newColorSub;
        title.color = winScreen.newColorTitle;
        description.color = winScreen.newColorSub;
      }
    }
    else
    {
      icon.color = winScreen.oldColorSub;
      title.color = winScreen.oldColorTitle;
      description.color = winScreen.oldColorSub;
    }
  }

  void SetMetricDescription(RewardData rewardData, RewardMetricData metricData)
  {
    string descriptionText = DialogController.S.GetLocalizedText(metricData.descriptionTextID);
    // The format arguments depend on the metric. Base health gets current and max tower HP, for
    // example 80 and 100; relics get collected and total; waves get the wave total; a bonus level
    // gets the quest giver's localized name.
    if (rewardData.metric == RewardMetric.BaseHealth)
    {
      if (EnemyLevelManager.S == null)
      {
        // The early return leaves the description text as it was, not empty.
        Debug.LogWarning("RewardMetric " + rewardData.metric + " not valid in level without TD (EnemyLevelManager)");
        return;
      }
      var enemyLevel = EnemyLevelManager.S.enemyLevel;
      description.text = string.Format(descriptionText, enemyLevel.currTowerHP, enemyLevel.maxTowerHP);
    }
    else if (rewardData.metric == RewardMetric.CollectEveryRelic)
    {
      var level = LevelManager.S.level;
      description.text = string.Format(descriptionText, level.collectedScrapCount, level.totalScrapCount);
    }
    else if (rewardData.metric == RewardMetric.WavesCleared)
    {
      if (EnemyLevelManager.S == null)
      {
        Debug.LogWarning("RewardMetric " + rewardData.metric + " not valid in level without TD (EnemyLevelManager)");
        return;
      }
      var enemyLevel = EnemyLevelManager.S.enemyLevel;
      description.text = string.Format(descriptionText, enemyLevel.GetTotalWaves());
    }
    else if (rewardData.metric == RewardMetric.BonusLevelComplete)
    {
      var bonusLevelData = GameManager.S.bonusLevelData;
      string questGiverName = DialogController.S.GetLocalizedActorName(bonusLevelData.questGiver);
      description.text = string.Format(descriptionText, questGiverName);
    }
    else
    {
      description.text = descriptionText;
    }
  }

  void SetRewardTitleAndDescription(RewardData rewardData, RewardTypeData typeData)
  {
    var dialogController = DialogController.S;
    string descriptionText = dialogController.GetLocalizedText(typeData.descriptionTextID);
    switch (rewardData.type)
    {
      case RewardType.UnlockWeaponBart:
      case RewardType.UnlockWeaponClu:
      case RewardType.UnlockWeaponKaiim:
      case RewardType.UnlockWeaponZula:
        // Weapon titles add the level to the display name, for example a level-2 weapon ends in "
        // LV2"; the weapon is found in the item map by rewardID.
        var weaponData = InventoryManager.GetItemIDToDataMap()[rewardData.rewardID] as WeaponData;
        title.text = weaponData.GetDisplayName() + " LV" + weaponData.GetLevel();
        description.text = descriptionText;
        break;
        
      case RewardType.UnlockSkillTurret:
      case RewardType.UnlockSkillTrap:
        var skillData = InventoryManager.GetSkillIDToDataMap()[rewardData.rewardID];
        title.text = skillData.GetDisplayName();
        description.text = descriptionText;
        break;
      
      // These reward types put their amount into the description's format string.
      case RewardType.UpgradeWalletSize:
      case RewardType.BagOfChips:
      case RewardType.RuinhunterPoints:
        title.text = dialogController.GetLocalizedText(typeData.nameTextID);
        description.text = string.Format(descriptionText, rewardData.amount);
        break;

      // Any other type uses the type's localized name and the description as written.
      default:
        title.text = dialogController.GetLocalizedText(typeData.nameTextID);
        description.text = descriptionText;
        break;
    }
  }
}
