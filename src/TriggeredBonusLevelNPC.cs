/*
 * An NPC that offers a bonus level through dialogue. On enable it looks up the bonus level data
 * for its key and deactivates itself if there is no data, no current game data, the level is
 * already complete, the required weapon is not unlocked, or the save falls outside its visibility
 * ranges. When triggered it plays the intro conversation until the intro flag is set, and the
 * default conversation after that. When the conversation ends, the Lua "response" variable decides
 * whether the bonus level loads or the trigger is re-armed.
 */
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using UnityEngine;

public class TriggeredBonusLevelNPC : TriggeredObject
{
	public GameDataFlag introConversationFlag;

	[ConversationID]
	public int introConversationID;

	[ConversationID]
	public int defaultConversationID;

	public AreaLevelData.BonusLevelKey bonusLevelKey;

	public List<VisibilityRange> visibilityRanges;

	private AreaLevelData.BonusLevelData _bonusLevelData;

	/// <summary>
	/// Copy of introConversationFlag read in OnEnable and set in OnConversationEnded, so DoTrigger
	/// picks the conversation without querying game data.
	/// </summary>
	private bool _hasPlayedIntro;

	private void OnEnable()
	{
		_bonusLevelData = DataManager.Instance.areaLevelData.GetBonusLevelData(bonusLevelKey);
		if (_bonusLevelData == null)
		{
			base.gameObject.SetActive(false);
			Debug.LogError(name + ": no data exists for bonusLevelKey " + bonusLevelKey);
			return;
		}
		GameData currentGameData = DataManager.Instance.currentGameData;
		if (currentGameData == null || currentGameData.GetGameDataFlag(_bonusLevelData.levelCompleteFlag))
		{
			base.gameObject.SetActive(false);
			return;
		}
		short requiredWeaponID = _bonusLevelData.requiredWeaponID;
		// A required ID equal to InventoryItem.noID means no weapon is needed, so the unlock check
		// is skipped.
		if (requiredWeaponID != InventoryItem.noID && !currentGameData.unlockedWeapons.Contains(requiredWeaponID))
		{
			Debug.Log(name + ": player does not have required weapon with ID " + requiredWeaponID);
			base.gameObject.SetActive(false);
		}
		else if (!CaravanObjectVisibility.IsInVisibilityRange(currentGameData, visibilityRanges, name))
		{
			base.gameObject.SetActive(false);
		}
		else
		{
			_hasPlayedIntro = currentGameData.GetGameDataFlag(introConversationFlag);
		}
	}

	public override void DoTrigger()
	{
		DialogController s = DialogController.S;
		if (s.IsConversationActive())
		{
			Debug.LogWarning(name + ": can't trigger while another conversation is active");
			return;
		}
		base.DoTrigger();
		// Reset before the conversation starts, so a value left by an earlier conversation is not
		// read when this one ends.
		DialogueLua.SetVariable("response", "none");
		// OnConversationEnded unsubscribes itself, so each trigger adds one handler and removes
		// it.
		s.conversationEndedEvent += OnConversationEnded;
		int startConversation = (!_hasPlayedIntro) ? introConversationID : defaultConversationID;
		s.TryStartConversation(startConversation);
	}

	private void OnConversationEnded()
	{
		if (!_hasPlayedIntro)
		{
			// The flag is set when the intro ends, whatever the response, so every later trigger
			// uses the default conversation.
			DataManager.Instance.currentGameData.SetGameDataFlag(introConversationFlag);
			_hasPlayedIntro = true;
		}
		DialogController s = DialogController.S;
		s.conversationEndedEvent -= OnConversationEnded;
		// A true response loads the bonus level. Anything else re-arms the trigger so the player
		// can talk again.
		if (DialogueLua.GetVariable("response").AsBool)
		{
			GUIDebugMenuManager.LogColor("green", name + ": Go to bonus level: " + _bonusLevelData.levelData.levelName);
			GameManager.S.LoadBonusLevel(_bonusLevelData);
		}
		else
		{
			GUIDebugMenuManager.LogColor("yellow", name + ": Declined bonus level: " + _bonusLevelData.levelData.levelName);
			ResetTrigger();
		}
	}
}
