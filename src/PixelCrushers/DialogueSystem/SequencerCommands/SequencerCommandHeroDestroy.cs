/*
 * Asks HeroManager to destroy the character named in parameter 0, then stops in the same frame.
 */
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandHeroDestroy : SequencerCommand
	{
		public void Start()
		{
			string name = GetParameter(0);
			HeroManager.S.DestroyCharacter(name);
			Stop();
		}
	}
}
