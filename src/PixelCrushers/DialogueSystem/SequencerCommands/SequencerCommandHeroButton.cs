/*
 * Parses parameter 1 as an exact, case-sensitive MessageTypes name and passes it with parameter 0
 * to DialogController.S.HeroInput, then stops.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.SequencerCommands;
using System;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandHeroButton : SequencerCommand
	{
		public void Start()
		{
			MessageTypes message = (MessageTypes)Enum.Parse(typeof(MessageTypes), GetParameter(1));
			DialogController.S.HeroInput(GetParameter(0), message);
			Stop();
		}
	}
}
