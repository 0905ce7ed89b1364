/*
 * Ignores its parameters, calls DialogController.S.DisableStartTDTriggers, then stops.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandRemoveStartTDTrigger : SequencerCommand
	{
		private void Start()
		{
			DialogController.S.DisableStartTDTriggers();
			Stop();
		}
	}
}
