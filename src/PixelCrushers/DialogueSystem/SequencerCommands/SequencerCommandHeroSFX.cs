/*
 * Builds an FMOD event path from a HeroTypes name and a sound name, and plays it once through
 * MusicManager.
 */
using FMODUnity;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandHeroSFX : SequencerCommand
	{
		public enum eParameter
		{
			eHeroType,
			eSFXType,

			eMax
		}

		static string s_strFolderPrefix = "/vo/";

		public void Start()
		{
			HeroTypes heroType = (HeroTypes)System.Enum.Parse(typeof(HeroTypes), GetParameter(0));
			string strSFXName = GetParameter(1).ToLower();
			// Both parts are lowercased; for example, a hero type named Abc with sound Hit gives
			// event:/vo/abc/hit.
			string strSFXPath = "event:" + s_strFolderPrefix + heroType.ToString().ToLower() + "/" + strSFXName;

			MusicManager.S.PlayShot(strSFXPath);

			Stop();
		}
	}
}
