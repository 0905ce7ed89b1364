/*
 * Opens the configured menu when triggered if no menu or shop is open. It never calls the base
 * DoTrigger, so the collider stays on and the trigger stays armed.
 */
using UnityEngine;

public class TriggeredOpenMenu : TriggeredObject
{
	public MenuType menuType;

	public override void DoTrigger()
	{
		MenuManager s = MenuManager.S;
		if (!s.isMenuOpen && !s.IsShopActive())
		{
			isBeenTriggered = false;
			MenuManager.S.OpenMenu(menuType);
		}
	}
}
