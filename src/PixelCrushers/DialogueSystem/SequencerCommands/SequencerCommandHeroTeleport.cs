/*
 * Passes the names in parameters 0 and 1 to DialogController.S.HeroTeleport and stops in the same
 * frame.
 */
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandHeroTeleport : SequencerCommand
	{
		enum eParameter
		{
			eHeroName,
			eTransformName,
			eMax,
		}

		private void Start()
		{
			DialogController.S.HeroTeleport( GetParameter(0), GetParameter(1) );
			Stop();
		}
	}
}
