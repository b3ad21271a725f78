// Entries of the main HUD's burger menu, by their index in MainHUD.BurgerMenuItemTapped (2: the multi-event tours)
public enum BurgerMenuItemType
{
	TOURS = 2
}
