/*
 * Passes the four parameters, in order, to DialogController.S.HeroSpawn and stops without waiting
 * for the spawn.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandHeroSpawn : SequencerCommand
	{

		#region MonoBehaviour

		public void Start()
		{
			string strHeroName = GetParameter(0);
			string strUnitTypeName = GetParameter(1);
			string strPrefabName = GetParameter(2);
			string strLocName = GetParameter(3);

			DialogController.S.HeroSpawn(strHeroName, strUnitTypeName, strPrefabName, strLocName);
			Stop();
		}

		#endregion
	}
}
