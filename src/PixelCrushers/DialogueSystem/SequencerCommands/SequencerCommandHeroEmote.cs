/*
 * Converts the string in parameter 1 to EmoteObject.EmoteType with an explicit cast, passes it
 * with parameter 0 to DialogController.S.HeroEmote, and stops.
 */
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandHeroEmote : SequencerCommand
	{
		public enum eParameters
		{
			eHero,
			eEmoteType,

			eMax,
		}

		#region MonoBehaviour

		private void Start()
		{
			EmoteObject.EmoteType emoteType = (EmoteObject.EmoteType)GetParameter(1);

			DialogController.S.HeroEmote(GetParameter(0), emoteType);
			Stop();
		}

		#endregion
	}
}
