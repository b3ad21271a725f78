// Depth of the menu screens that ScreenManager.GoToUILevel walks back through: the hub (1), the careers (2), a
// competition's stages (3), and the loading of a race (4), which is no screen to go back through.
public enum UILevel
{
    Loading = 4
}
