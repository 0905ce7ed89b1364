/*
 * Parses parameter 1 case-sensitively as a Directions member, passes it with the name in parameter
 * 0 to DialogController.S.HeroTurn, and stops.
 */
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.SequencerCommands;
using System;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandHeroTurn : SequencerCommand
	{
		enum eParameter
		{
			eHero,
			eDirection,
			eMax,
		}

		public void Start()
		{
			Directions dir = (Directions)Enum.Parse(typeof(Directions), GetParameter(1));
			DialogController.S.HeroTurn( GetParameter(0), dir);
			Stop();
		}
	}
}
