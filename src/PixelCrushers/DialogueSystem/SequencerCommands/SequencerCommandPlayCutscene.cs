/*
 * Plays a cutscene through DialogController, using the index in parameter 0, which falls back to 0
 * when the parameter is not given, then stops.
 */
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandPlayCutscene : SequencerCommand
	{
		private enum eParameter
		{
			eParameter_CutsceneIndex,

			eParameter_Max,
		}

		#region MonoBehaviour

		private void Start()
		{
			int index = GetParameterAsInt( (int)eParameter.eParameter_CutsceneIndex, 0 );

			DialogController.S.PlayCutscene(index);
			Stop();
		}

		#endregion
	}
}
