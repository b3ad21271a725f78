/*
 * Bootstraps the backend SDK when the scene wakes, then decides from server state whether the
 * player may enter the game. Awake first writes fixed connection settings into the old controller
 * prefab. It then instantiates both SDK prefabs once per process and starts a coroutine that asks
 * BelviniaManager for server maintenance info. MaintenanceDataReceived picks one outcome: a
 * maintenance popup whose confirm opens a page and quits, a required-update popup whose confirm
 * opens the store and quits, or enabling GameObjectToEnable. That last outcome may follow a
 * one-time maintenance-soon warning that is remembered in PlayerPrefs. The popup properties fetch
 * their modals lazily from ModalManager and cache them.
 */
using System;
using UnityEngine;
using Selrolor.FenvaLin;
using Selrolor.Belvinia.Services;

namespace Belvinia
{
    public class BelviniaControllerAttacher : MonoBehaviour
    {
        /// <summary>
        /// Its Controller component is configured by SetupPrefabSettings on the prefab itself
        /// before cloning, so the clone carries those settings.
        /// </summary>
        public GameObject OldBelviniaControllerPrefab;
        public GameObject NewBelviniaSDKPrefab;
        /// <summary>
        /// Activated only on the path where neither maintenance nor a forced update applies; the
        /// blocking popups leave it inactive.
        /// </summary>
        public GameObject GameObjectToEnable;

        /// <summary>
        /// Static, so it outlives scene reloads: when this component wakes again in a later scene,
        /// the SDK copies kept by DontDestroyOnLoad already exist and are not cloned again.
        /// </summary>
        private static bool belviniaControllerInstantiated = false;
        /// <summary>
        /// PlayerPrefs key holding the start date string of the last maintenance-soon warning the
        /// player confirmed.
        /// </summary>
        private const string MAINTENANCE_WARNING_KEY = "GameMaintenanceDateWarning";

        private AbstractModalController _MaintenancePopup; 
        /// <summary>
        /// Looked up on the first access that finds a ModalManager, then cached; it stays null when
        /// there is no manager or modal, and callers then skip the popup.
        /// </summary>
        private AbstractModalController MaintenancePopup
        { 
            get 
            {
                if(_MaintenancePopup == null && ModalManager.Instance != null)
                {
                    _MaintenancePopup = ModalManager.Instance.GetModal<AbstractModalController>("MaintenancePopupModal");
                }

                return _MaintenancePopup; 
            }
        }

        private AbstractModalController _MaintenanceSoonPopup; 
        private AbstractModalController MaintenanceSoonPopup 
        { 
            get
            {
                if(_MaintenanceSoonPopup == null && ModalManager.Instance != null)
                {
                    _MaintenanceSoonPopup = ModalManager.Instance.GetModal<AbstractModalController>("MaintenanceSoonPopupModal");
                }

                return _MaintenanceSoonPopup; 
            }
        }

        private AbstractModalController _UpdateRequiredPopup; 
        /// <summary>
        /// Same lazy lookup as MaintenancePopup; a null result makes the forced-update branch do
        /// nothing at all.
        /// </summary>
        private AbstractModalController UpdateRequiredPopup 
        { 
            get
            {
                if(_UpdateRequiredPopup == null && ModalManager.Instance != null)
                {
                    _UpdateRequiredPopup = ModalManager.Instance.GetModal<AbstractModalController>("UpdateRequiredPopupModal");
                }

                return _UpdateRequiredPopup; 
            }
        }
        
        void Awake()
        {
            // Settings must be written to the prefab before InstantiatePrefab clones it, otherwise
            // the first clone would lack them.
            SetupPrefabSettings();
            InstantiatePrefab();

            // Checking if maintenance is ongoing
            Coroutiner.StartCoroutine(Singleton<BelviniaManager>.Instance.GetBelviniaMaintenanceInfo(MaintenanceDataReceived));
            
            LocalNotificationManager.ClearLocalNotifications();

            AdWordsConversionReporter.Init(Globals.ANDROID_TRACKING_ID, true, Globals.IOS_TRACKING_ID, Globals.IOS_INSTALL_TRACKING_LABEL, Globals.IOS_INSTALL_TRACKING_VALUE);
        }

        // called when belvinia sdk gets data about maintenance
        private void MaintenanceDataReceived(bool serverMaintenanceOngoing)
        {
            // Server-wide maintenance wins and returns early, so the game-level checks and the
            // game object activation are never reached.
            if(serverMaintenanceOngoing)
            {
                if(Registry.ServerMaintenance != null && Registry.ServerMaintenance.Info != null)
                {
                    // Example: start 10:00 and end 10:45 UTC give 45 minutes, which is under one
                    // hour, so the popup text counts minutes.
                    ShowMaintenancePopup(Registry.ServerMaintenance.Info.EndTime, IsMaintenanceShort(Registry.ServerMaintenance.Info.StartTime, Registry.ServerMaintenance.Info.EndTime));
                }
                else
                {
                    // Without maintenance details, the end is assumed to be 15 minutes after
                    // server time and the short, minute-based text is used.
                    ShowMaintenancePopup(ServerTime.UtcNow + new TimeSpan(0, 15, 0), true);
                }
                return;
            }
            else
            {
                // Checking if game maintenance is ongoing or if update needed
                Singleton<BelviniaManager>.Instance.GetGameMaintenanceInfo(
                    delegate(bool gameMaintenanceOngoing, bool forceUpdateNeeded, bool reloadNeeded)
                    {
                        // Game maintenance counts as ongoing either when the manager reports it or
                        // when server time lies strictly between the stored start and end dates.
                        if(gameMaintenanceOngoing || (Singleton<BelviniaManager>.Instance.GameMaintenanceStartDate < ServerTime.UtcNow && Singleton<BelviniaManager>.Instance.GameMaintenanceEndDate > ServerTime.UtcNow))
                        {
                            ShowMaintenancePopup(Singleton<BelviniaManager>.Instance.GameMaintenanceEndDate, IsGameMaintenanceShort());
                        }
                        else if(forceUpdateNeeded) // force update
                        {
                            // A forced update keeps the game hidden, because GameObjectToEnable is
                            // not activated on this branch; confirming opens the store and quits.
                            if(UpdateRequiredPopup != null)
                            {
                                UpdateRequiredPopup.confirmCallback = GoToStoreAndQuit;
                                UpdateRequiredPopup.Open();
                            }
                        }
                        else
                        {
                            // Checking if game maintenance is soon (in 1 or 3 days)
                            if(Singleton<BelviniaManager>.Instance.GameMaintenanceStartDate > ServerTime.UtcNow)
                            {
                                bool isShortMaintenance = IsGameMaintenanceShort();

                                // Warning window is one day before the start for maintenance under
                                // an hour and three days otherwise. Example: a long maintenance
                                // starting in 80 hours gets no warning yet, but one starting in 71
                                // hours does.
                                if(Singleton<BelviniaManager>.Instance.GameMaintenanceStartDate - new TimeSpan(isShortMaintenance ? 1 : 3, 0, 0, 0) < ServerTime.UtcNow)
                                {
                                    // Getting saved data about maintenances
                                    string timeMaintenanceBegin = (PlayerPrefs.HasKey(MAINTENANCE_WARNING_KEY)) ? PlayerPrefs.GetString(MAINTENANCE_WARNING_KEY) : null;
                                                    
                                    // Compares with the start date in its default ToString form,
                                    // the same form DontShowAgainTheSameMaintenanceSoonMessage
                                    // stores. The warning therefore reappears on each launch until
                                    // it is confirmed, and again whenever the start date changes.
                                    if(timeMaintenanceBegin == null || !timeMaintenanceBegin.Equals(Singleton<BelviniaManager>.Instance.GameMaintenanceStartDate.ToString()))
                                    {
                                        if(MaintenanceSoonPopup != null)
                                        {
                                            // Both dates are shown in local time; fromStr holds
                                            // the end date and is used only by the
                                            // long-maintenance text.
                                            string date = Singleton<BelviniaManager>.Instance.GameMaintenanceStartDate.ToLocalTime().ToString("yyyy-MM-dd, HH:mm");
                                            string fromStr = Singleton<BelviniaManager>.Instance.GameMaintenanceEndDate.ToLocalTime().ToString("yyyy-MM-dd, HH:mm");

                                            TimeSpan duration = Singleton<BelviniaManager>.Instance.GameMaintenanceEndDate - Singleton<BelviniaManager>.Instance.GameMaintenanceStartDate;

                                            string localizedBody = string.Empty;

                                            if(isShortMaintenance)
                                            {
                                                // Short text gets the start date and the whole
                                                // duration in minutes, truncated; a 45.5 minute
                                                // window gives 45.
                                                localizedBody = string.Format(Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SHORT_MAINTENANCE_SOON_BODY"), date, ((int)duration.TotalMinutes).ToString());
                                            }
                                            else
                                            {
                                                localizedBody = string.Format(Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_MAINTENANCE_SOON_BODY"), date, fromStr);
                                            }

                                                            
                                            MaintenanceSoonPopup.SetBodyText(localizedBody);

                                            MaintenanceSoonPopup.confirmCallback = DontShowAgainTheSameMaintenanceSoonMessage;
                                            MaintenanceSoonPopup.Open();
                                        }
                                    }
                                }
                            }

                            // Showing game
                            if(GameObjectToEnable != null)
                            {
                                // Reached whether or not the soon warning was shown, since that
                                // popup only informs and does not block the game.
                                GameObjectToEnable.SetActive(true);
                            }
                        }
                    }
                    , true);
            }
        }

        /// <summary>
        /// Selects production, sets URLs and application IDs for all three environments, turns
        /// logging off and sets the API and game versions on the prefab's Controller. It fails if
        /// OldBelviniaControllerPrefab is unassigned or lacks that component.
        /// </summary>
        private void SetupPrefabSettings()
        {
            Controller belviniaController = OldBelviniaControllerPrefab.GetComponent<Controller>();

            belviniaController.CurrentServerInstanceType = ServerInstanceTypes.production;

            belviniaController.TestServerUrl = "https://game-backend.example";
            belviniaController.TestFallbackServerUrl = "https://game-backend.example"; 
            belviniaController.TestServerApplicationID = "YOUR_APPLICATION_ID";    

            belviniaController.StagingServerUrl = "https://game-backend.example";
            belviniaController.StagingFallbackServerUrl = "https://game-backend.example";
            belviniaController.StagingServerApplicationID = "YOUR_APPLICATION_ID";
            
            belviniaController.ProductionServerUrl = "https://game-backend.example";
            belviniaController.ProductionFallbackServerUrl = "https://game-backend.example";
            belviniaController.ProductionServerApplicationID = "YOUR_APPLICATION_ID";
   
            belviniaController.IsLogEnabled = false;
            belviniaController.APIVersion = "2.5.0";

            belviniaController.GameVersion = 217;
        }

        /// <summary>
        /// Clones both SDK prefabs and keeps them across scene loads, but only on the first Awake
        /// in the process; later instances of this component skip it because of the static flag.
        /// </summary>
        private void InstantiatePrefab()
        {
            if(!belviniaControllerInstantiated)
            {
                GameObject oldSdk = Instantiate(OldBelviniaControllerPrefab);
                DontDestroyOnLoad(oldSdk);

                GameObject newSdk = Instantiate(NewBelviniaSDKPrefab);
                DontDestroyOnLoad(newSdk);

                belviniaControllerInstantiated = true;
            }
        }
        
        /// <summary>
        /// Uses the same one-hour threshold as IsMaintenanceShort, applied to the manager's game
        /// maintenance dates; exactly 60 minutes counts as long.
        /// </summary>
        static private bool IsGameMaintenanceShort()
        {
            bool result = (Singleton<BelviniaManager>.Instance.GameMaintenanceEndDate - Singleton<BelviniaManager>.Instance.GameMaintenanceStartDate) < new TimeSpan(1, 0, 0);
            return result;
        }

        static public bool IsMaintenanceShort(DateTime start, DateTime end)
        {
            bool result = (end - start) < new TimeSpan(1, 0, 0);
            return result;
        }
                                
        /// <summary>
        /// Confirm handler for the soon popup: storing the start date hides the warning for this
        /// maintenance only, and Save writes PlayerPrefs to disk at once.
        /// </summary>
        private void DontShowAgainTheSameMaintenanceSoonMessage()
        {
            PlayerPrefs.SetString(MAINTENANCE_WARNING_KEY, Singleton<BelviniaManager>.Instance.GameMaintenanceStartDate.ToString());
            PlayerPrefs.Save();
        }

        private void ShowMaintenancePopup(DateTime maintenanceFinish, bool isShortMaintenance)
        {
            if(MaintenancePopup != null)
            {
                string localizedBody = string.Empty;

                if(isShortMaintenance)
                {
                    // Example: 14.6 minutes left gives (int)15.6 = 15; with 0.3 minutes left it
                    // shows 1 rather than 0.
                    int minutes = (int)(1 + (maintenanceFinish - DateTime.UtcNow).TotalMinutes); // add 1 minute so the modals don't show 0 minutes
                    localizedBody = string.Format(Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SHORT_MAINTENANCE_BODY"), minutes.ToString());
                }
                else
                {
                    // Example: 5.2 hours left gives (int)6.2 = 6.
                    int hours = (int)(1 + (maintenanceFinish - DateTime.UtcNow).TotalHours); // add 1 hour so the modals don't show 0 hours
                    localizedBody = string.Format(Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_MAINTENANCE_BREAK_BODY"), hours.ToString());
                }

                MaintenancePopup.SetBodyText(localizedBody);

                // Confirming leaves the app through OpenURL and Quit, so this popup blocks entry
                // to the game.
                MaintenancePopup.confirmCallback = GoToSelrolorFacebookAndQuit;
                MaintenancePopup.Open();
            }
        }

        private void GoToStoreAndQuit()
        {
            Application.OpenURL(Globals.RATE_APP_LINK);
            Application.Quit();
        }

        private void GoToSelrolorFacebookAndQuit()
        {
            Application.OpenURL("https://www.facebook.com/examplestudio");
            Application.Quit();
        }
    }
}
