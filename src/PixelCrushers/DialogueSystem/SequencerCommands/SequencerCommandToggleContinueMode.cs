/*
 * Sets dialogue fast-forward directly from boolean parameter 0 rather than flipping its current
 * state.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandToggleContinueMode : SequencerCommand
	{
		private void Start()
		{
			bool bEnabled = GetParameterAsBool(0);
			DialogController.S.SetFastForwardEnabled(bEnabled);
			Stop();
		}
	}
}
