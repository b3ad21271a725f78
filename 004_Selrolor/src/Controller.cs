/*
 * Configures app-wide runtime settings once when the singleton wakes. It turns off background
 * running and multitouch, picks a quality tier from the screen and sets the target frame rate. It
 * then loads local languages, starts the Facebook manager and loads game data. InitCheck and
 * SetupQuality each guard themselves with a flag, so later calls do nothing. SetupQuality must
 * finish QualityHD before CheckIfShouldOptimizePerformance reads it.
 */
using UnityEngine;
using Selrolor.Belvinia.Logging;
using Selrolor.FenvaLin.Environment;
using FenvaLin.GameWindows;
using UnityEngine.UI;
using Selrolor.FenvaLin.Tour;
using FenvaLin.Player;
using FenvaLin.Localization;
using I2.Loc;
using FenvaLin.Notifications;
using Selrolor.Belvinia.Logging.GameAnalytics;
using GameAnalyticsSDK;
using Selrolor.FenvaLin.Tutorial;
using Assets.Scripts;

public class Controller : Singleton<Controller>
{
    //---------------
    // Private Members
    //---------------
    bool qualitySetup = false;
    /// <summary>
    /// Starts as true but is overwritten by SetupQuality from the device checks.
    /// </summary>
    public bool ShouldOptimizePerformance = true;
    bool isInitialized = false;

    //---------------
    // Properties
    //---------------

    public bool QualityHD { get; private set;} 

    // backend settings, written by BelviniaControllerAttacher into the prefab before it is instantiated
    public ServerInstanceTypes CurrentServerInstanceType;
    public string TestServerUrl, TestFallbackServerUrl, TestServerApplicationID;
    public string StagingServerUrl, StagingFallbackServerUrl, StagingServerApplicationID;
    public string ProductionServerUrl, ProductionFallbackServerUrl, ProductionServerApplicationID;
    public bool IsLogEnabled;
    public string APIVersion;
    public int GameVersion;

    //---------------
    // Overrides
    //---------------

    // Constructor
    protected Controller()
    {
        QualityHD = false;
        ShouldOptimizePerformance = true;
    }

    void Awake()
    {
        InitCheck();
    }

    //---------------
    // Public Methods
    //---------------

    public void InitCheck()
    {
        // The flag is set before any work, so a call made again while the managers below are
        // loading returns at once.
        if (!isInitialized)
        {
            isInitialized = true;
            Application.runInBackground = false;
            Input.multiTouchEnabled = false;

            // Quality runs first, so QualityHD and the frame rate are fixed before any manager
            // loads.
            SetupQuality();

            LocalizationManager.Instance.LoadLocalLanguages();
            FacebookManager.Instance.Init();

            GameDataManager.Instance.Load();

        }
    }

    public void SetupQuality()
    {
     
        if (!qualitySetup)
        {
            qualitySetup = true;

            // HD needs all three tests to pass: a diagonal over 6.5 inches, a height over 810
            // pixels, and more than 250 DPI when the platform reports a DPI. A reported DPI of 0
            // skips only that last test.
            QualityHD = DeviceDiagonalSizeInInches() > 6.5f && UnityEngine.Screen.height > 810 && ((Screen.dpi > 0) ? (Screen.dpi > 250f) : true);
            ShouldOptimizePerformance = CheckIfShouldOptimizePerformance();
        }
    }

    

    private bool CheckIfShouldOptimizePerformance()
    {
        var shouldOptimizePerformance = false;
        if (Application.platform == RuntimePlatform.Android)
        {
            shouldOptimizePerformance = !QualityHD;
        }

        // Only Android devices that are not HD get 30 frames per second; every other case gets 60.
        Application.targetFrameRate = shouldOptimizePerformance ? 30 : 60;

        return shouldOptimizePerformance;
    }

    public static float DeviceDiagonalSizeInInches()
    {
        // Pixels divided by DPI give inches. For example, 1080 x 1920 at 400 DPI is 2.7 x 4.8
        // inches, a diagonal of about 5.51, which fails the 6.5 inch HD test.
        float screenWidth = Screen.width / Screen.dpi;
        float screenHeight = Screen.height / Screen.dpi;
        float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));

        return diagonalInches;
    }
}
