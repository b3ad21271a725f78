// Channels of Helpers.DebugLog, each switched on by its Globals.LOG_ flag
public enum DebugType
{
    GENERIC = 0,
    MANAGER,
    CAREER,
    MAINMENU,
    CONNECTION,
    RANKINGS,
    TRACKING,
    TRAININGS,
    STORE,
    SHOP,
    GAMEPLAY
}
