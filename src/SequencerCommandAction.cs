/*
 * Runs one of a fixed set of game actions chosen by the name in parameter 0, and each action reads
 * its own remaining parameters. Enum.IsDefined checks the name before parsing, so an unknown name
 * only logs a warning instead of throwing. Either way, Stop runs in the same frame. The cases
 * reach different managers: trophies, dialogue actor-name overrides, music, game end, NPC body
 * layers, camera zoom and object activation.
 */
using PixelCrushers.DialogueSystem.SequencerCommands;
using System;
using UnityEngine;


public class SequencerCommandAction : SequencerCommand
{

	#region Private Data

	private enum ActionName
	{
		UnlockTrophy,
		OverrideActorName,
		ResetActorName,
		SetDummyRepairTarget,
		PlayMusic,
		EndGame,
		SetNpcBodyLayer,
		SetZoomLevel,
		ResetZoomLevel,
		SetGameObjectActive,
	}

	#endregion


	#region MonoBehaviour

	private void Start()
	{
		string strActionName = GetParameter(0);

		Type actionType = typeof(ActionName);

		// Make sure the requested action is supported.
		if (!Enum.IsDefined(actionType, strActionName))
		{
			Debug.LogWarning(strActionName + " is not a recognized SequencerCommandAction");
		}
		else
		{
			switch ((ActionName)Enum.Parse(actionType, strActionName))
			{
				case ActionName.UnlockTrophy:
					string strTrophyName = GetParameter(1);
					Singleton<MetricsManager>.Instance.TryUnlockTrophy(strTrophyName);
					break;

				case ActionName.OverrideActorName:
					string strActorTag = GetParameter(1);
					string strName = GetParameter(2);
					DialogController.S.dialogUI.OverrideActorName(strActorTag, strName);
					break;

				case ActionName.ResetActorName:
					strActorTag = GetParameter(1);
					DialogController.S.dialogUI.ResetActorName(strActorTag);
					break;

				case ActionName.SetDummyRepairTarget:
					string strDummyName = GetParameter(1);
					bool bShow = GetParameterAsBool(2);
					DialogController.S.SetDummyRepairTarget(strDummyName, bShow);
					break;

				case ActionName.PlayMusic:
					string strFileName = GetParameter(1);
					MusicManager.S.PlayMusic(strFileName);
					break;

				case ActionName.EndGame:
					GameManager gameMgr = GameManager.S;
					// Parameter 1 defaults to true, so EndGame with no argument counts as a win
					// and shows results; false calls EndGame with null instead.
					bool bWinner = GetParameterAsBool(1, true);
					if (bWinner)
					{
						gameMgr.BeatGame();
						gameMgr.FadeOutAndShowResults();
					}
					else
					{
						gameMgr.EndGame(null, true);
					}

					break;

				case ActionName.SetNpcBodyLayer:
					string strActorName = GetParameter(1);
					string strLayerName = GetParameter(2);
					HeroManager.S.SetNpcBodyLayer(strActorName, strLayerName);
					break;

				case ActionName.SetZoomLevel:
					float zoomLevel = GetParameterAsFloat(1);
					CameraManager.S.GetActiveCamera().SetTemporaryZoomLevel(zoomLevel);
					break;

				case ActionName.ResetZoomLevel:
					CameraManager.S.GetActiveCamera().ResetTemporaryZoomLevel();
					break;

				case ActionName.SetGameObjectActive:
					// Parameter 1 is the object name and parameter 2 is the active flag, even
					// though they are read in the opposite order here.
					bool active = GetParameterAsBool(2);
					string strObjName = GetParameter(1);
					DialogController.S.SetGameObjectActive(strObjName, active);
					break;
			}
		}

		Stop();
	}

	#endregion
}
