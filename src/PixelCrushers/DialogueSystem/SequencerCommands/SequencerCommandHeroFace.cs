/*
 * Passes the two names in parameters 0 and 1 to DialogController.S.HeroFace and stops without
 * waiting on the result.
 */
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandHeroFace : SequencerCommand
	{
		enum eParameter
		{
			eHero1,
			eHero2,
			eMax,
		}

		private void Start()
		{
			DialogController.S.HeroFace( GetParameter(0), GetParameter(1) );
			Stop();
		}
	}
}
