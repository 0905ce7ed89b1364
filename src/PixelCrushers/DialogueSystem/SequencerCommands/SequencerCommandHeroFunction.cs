/*
 * Calls DialogController.S.HeroFunction with parameters 0 and 1 as text and parameter 2 parsed
 * case-sensitively as a Directions member.
 */
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.SequencerCommands;
using System;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandHeroFunction : SequencerCommand
	{
		public void Start()
		{
			DialogController.S.HeroFunction(GetParameter(0), GetParameter(1), (Directions)Enum.Parse(typeof(Directions), GetParameter(2)));
			Stop();
		}
	}
}
