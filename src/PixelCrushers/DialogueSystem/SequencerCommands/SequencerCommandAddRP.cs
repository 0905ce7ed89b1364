/*
 * Reads parameter 0 as an integer, passes it to DialogController.S.AddRP, then stops in the same
 * frame.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandAddRP : SequencerCommand
	{
		public void Start()
		{
			int milliseconds = GetParameterAsInt(0);
			DialogController.S.AddRP(milliseconds);
			Stop();
		}
	}
}
