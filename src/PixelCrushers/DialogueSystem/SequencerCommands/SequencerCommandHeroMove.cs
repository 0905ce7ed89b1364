/*
 * Starts a hero move through DialogController and keeps running until the OnReachDestination
 * callback fires. If HeroMove returns false, the command stops at once instead of waiting.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandHeroMove : SequencerCommand
	{

		#region MonoBehaviour

		public void Start()
		{
			string strHeroName = GetParameter(0);
			string strLocName = GetParameter(1);

			bool bSuccess = DialogController.S.HeroMove(strHeroName, strLocName, OnReachDestination);
			if (!bSuccess)
			{
				Stop();
			}
		}

		#endregion

		#region Callbacks

		private void OnReachDestination()
		{
			Stop();
		}

		#endregion
	}
}
