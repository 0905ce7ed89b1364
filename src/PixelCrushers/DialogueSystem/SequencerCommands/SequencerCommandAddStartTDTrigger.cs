/*
 * Passes parameters 0 and 1 unchanged to DialogController.S.AddStartTDTrigger and finishes in the
 * same frame.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandAddStartTDTrigger : SequencerCommand
	{
		private void Start()
		{
			DialogController.S.AddStartTDTrigger(GetParameter(0), GetParameter(1));
			Stop();
		}
	}
}
