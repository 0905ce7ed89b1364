/*
 * Schedules the GameManager method named in parameter 0 through Unity's Invoke with zero delay, so
 * that call may not have run yet when this command stops.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandGameFunction : SequencerCommand
	{
		public void Start()
		{
			string strFunctionName = GetParameter(0);
			GameManager.S.Invoke(strFunctionName, 0);
			Stop();
		}
	}
}
