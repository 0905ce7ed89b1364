/*
 * Opens the shop menu with a skill ID and upgrade ID and holds the conversation until the shop
 * calls back. Start turns off dialogue continue; OnShopTutorialComplete turns it back on, calls
 * OnContinue to advance, then stops.
 */
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	public class SequencerCommandShopTutorial : SequencerCommand
	{
		public void Start()
		{
			// The casts to short wrap values outside its range; for example, 40000 becomes -25536.
			short skillID = (short)GetParameterAsInt(0);
			short upgradeID = (short)GetParameterAsInt(1);

			MenuManager menuMgr = MenuManager.S;
			GameObject menu = menuMgr.GetMenuGO( MenuType.Shop );
			menu.SetActive( false );

			ShopUI menuScript = menu.GetComponent<ShopUI>();
			menuScript.Open( skillID, -1, OnShopTutorialComplete, upgradeID );

			DialogController.S.dialogUI.SetContinueEnabled(false);
		}

		private void OnShopTutorialComplete()
		{
			AegisDialogueUI dialogUI = DialogController.S.dialogUI;
			dialogUI.SetContinueEnabled(true);
			dialogUI.OnContinue();

			Stop();
		}
	}
}
