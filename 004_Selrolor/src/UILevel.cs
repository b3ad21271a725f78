// Depth of the menu screens, for ScreenManager.GoToUILevel; the loading screen stands above the deepest screen
public enum UILevel
{
	Loading = 4
}
