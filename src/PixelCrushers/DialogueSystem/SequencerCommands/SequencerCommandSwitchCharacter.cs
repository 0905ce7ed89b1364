/*
 * Switches player 0's current hero to the hero named in parameter 0, passing Directions.NONE and
 * true to SwitchCharacter.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandSwitchCharacter : SequencerCommand
	{
		public void Start()
		{
			string strHero = GetParameter(0);

			Hero hero = HeroManager.S.GetHero(strHero);
			GameManager.PlayerInfo info = GameManager.S.GetPlayerInfo(0);

			info.currHero.SwitchCharacter(Directions.NONE, hero, true);

			Stop();
		}
	}
}
