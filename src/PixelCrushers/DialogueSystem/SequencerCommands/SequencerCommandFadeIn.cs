/*
 * Fades the screen in through GameManager. Parameter 0 is read with int.Parse, which throws on
 * non-integer text such as "1.5".
 */
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandFadeIn : SequencerCommand
	{
		enum eParameter
		{
			eTimeToFade,
			eMax,
		}

		private void Start()
		{
			GameManager.S.FadeInScreen( int.Parse(GetParameter(0)) );
			Stop();
		}
	}
}
