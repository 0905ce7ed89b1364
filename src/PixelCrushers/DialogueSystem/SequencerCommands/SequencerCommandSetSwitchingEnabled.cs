/*
 * Reads two booleans from parameters 0 and 1, passes them to GameManager.S.SetSwitchingEnabled,
 * and stops.
 */
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandSetSwitchingEnabled : SequencerCommand
	{
		private void Start()
		{
			bool allowPlayerSwitch = GetParameterAsBool(0);
			bool showPortrait = GetParameterAsBool(1);
			GameManager.S.SetSwitchingEnabled(allowPlayerSwitch, showPortrait);
			Stop();
		}
	}
}
