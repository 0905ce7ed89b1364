/*
 * Plays the event named in parameter 0 once through MusicManager.S.PlayShot and stops immediately.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandPlaySFX : SequencerCommand
	{
		public void Start()
		{
			string strEventName = GetParameter(0);
			MusicManager.S.PlayShot( strEventName );

			Stop();
		}
	}
}
