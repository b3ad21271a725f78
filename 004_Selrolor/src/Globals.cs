// Game-wide constants and flags
public static class Globals
{
    // Logging switches of Helpers.Log, per DebugType
    public static bool LOG_MANAGERS = false;
    public static bool LOG_CAREER = false;
    public static bool LOG_MAINMENU = false;
    public static bool LOG_CONNECTION = false;
    public static bool LOG_RANKINGS = false;
    public static bool LOG_TRACKING = false;
    public static bool LOG_TRAININGS = false;
    public static bool LOG_STORE = false;
    public static bool LOG_SHOP = false;
    public static bool LOG_GAMEPLAY = false;

    // Static data download: set when the cached sheets are to be checked against the server again
    public static bool NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA = false;
    public const string NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_DOWNLOADED_VALUE = "1";

    // Store page and conversion tracking
    public const string RATE_APP_LINK = "https://store.example/fenvalin";
    public const string ANDROID_TRACKING_ID = "YOUR_ANDROID_CONVERSION_ID";
    public const string IOS_TRACKING_ID = "YOUR_IOS_CONVERSION_ID";
    public const string IOS_INSTALL_TRACKING_LABEL = "YOUR_IOS_INSTALL_LABEL";
    public const string IOS_INSTALL_TRACKING_VALUE = "0.00";

    // Gameplay (scene units: 100 pixels = 1 unit, see MapHelpers)
    public static float MAX_CYCLIST_SKILL_RATING = 300f;     // replaced by the game config sheet
    public const float GROUPS_MERGING_GAP = 1.5f;
    public const float GROUPS_SPLITTING_GAP = 3.0f;
    public const float CAMERA_SPEED = 10f;
    public const float SCREEN_TOP_POS = 7.68f;
    public const int MAX_TOPOLOGY_HEIGHT = 1000;
}
