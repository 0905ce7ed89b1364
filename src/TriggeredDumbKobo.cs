/*
 * An NPC that starts a conversation when triggered and acts on the Lua "response" variable when it
 * ends. "HallOfBuilders" loads the bonus level for the configured key, "RelicViewer" opens the
 * relic viewer menu, and any other value is only logged. The trigger is re-armed in every case.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class TriggeredDumbKobo : TriggeredObject
{
	[ConversationID]
	public int conversationID;

	public AreaLevelData.BonusLevelKey hallOfBuildersLevelKey;

	public override void DoTrigger()
	{
		DialogController s = DialogController.S;
		if (s.IsConversationActive())
		{
			Debug.LogWarning(name + ": can't trigger while another conversation is active");
			return;
		}
		// Cleared first so a value from an earlier conversation cannot choose an action.
		DialogueLua.SetVariable("response", "none");
		s.TryStartConversation(conversationID);
		s.conversationEndedEvent += OnConversationEnded;
		base.DoTrigger();
	}

	private void OnConversationEnded()
	{
		DialogController s = DialogController.S;
		s.conversationEndedEvent -= OnConversationEnded;
		// Re-armed before the response is handled, whichever branch then runs.
		ResetTrigger();
		string asString = DialogueLua.GetVariable("response").AsString;
		if (asString == "HallOfBuilders")
		{
			GUIDebugMenuManager.LogColor("green", name + ": Hall of Builders");
			AreaLevelData.BonusLevelData bonusLevelData = DataManager.Instance.areaLevelData.GetBonusLevelData(hallOfBuildersLevelKey);
			GameManager.S.LoadBonusLevel(bonusLevelData);
		}
		else if (asString == "RelicViewer")
		{
			GUIDebugMenuManager.LogColor("green", name + ": Relic Viewer");
			MenuManager.S.OpenMenu(MenuType.RelicViewer);
		}
		else
		{
			Debug.Log(name + " exit " + asString);
		}
	}
}
