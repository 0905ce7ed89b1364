/*
 * Calls DialogController.S.SetComponentEnabled with true, the object name from parameter 0 and the
 * component type name from parameter 1, then stops immediately.
 */
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandEnableComponent : SequencerCommand
	{
		private void Start()
		{
			string strGOName = GetParameter( 0 );
			string strComponentType = GetParameter( 1 );
			DialogController.S.SetComponentEnabled(strGOName, strComponentType, true);
			Stop();
		}
	}
}
