/*
 * Drives the start scene's loading chain and its UI. Each frame it updates a progress bar, a step
 * count and the localized description of the current step. It shows popups for server errors, lost
 * connection and low disk space through callbacks registered on BelviniaManager in Awake, and
 * shows a download panel once a files step starts downloading. Update also restarts loading with
 * cleared cached files when progress stalls for about 40 seconds or data is reported as not loaded
 * correctly. When every step is done, it loads either the login scene or the main menu scene.
 */
namespace FenvaLin.Loaders
{
    using DG.Tweening;

    using Selrolor.Belvinia.Common;
    using FenvaLin.ResourcesManagement;
    using FenvaLin.ResourcesManagement.Loading;
    using FenvaLin.Localization;
    using FenvaLin.Player;
    using FenvaLin.Loaders.Behaviours;

    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;

    public class StartSceneLoader : Loader
    {
        [Header("Start Scene")]
        public BelviniaBundleSceneLoader loginSceneLoader;
        public BelviniaBundleSceneLoader mainMenuSceneLoader;
        public Slider LoadingProgressBar;
        public TextMeshProUGUI progressText;
        public TextMeshProUGUI progressDescriptionText;
        public GenericInformationPopup ServerErrorPopup;
        public GameObject NoInternetPopup;
        public GameObject downloadPanel;

        [SerializeField]
        DownloadAssetsModalController downloadController;

        /// <summary>
        /// Last step count shown; -1 forces the first Update to write the texts.
        /// </summary>
        int progressStep = -1;
        /// <summary>
        /// Last whole-percent download value, used only to detect change between frames.
        /// </summary>
        float downloadProgress;
        /// <summary>
        /// Seconds of stalled loading left before a restart; set back to 40 on any frame with
        /// progress.
        /// </summary>
        float timeoutTimer = 40.0f;

        NoSpaceAvailableModalController _NoSpaceAvailablePopup;
        NoSpaceAvailableModalController NoSpaceAvailablePopup
        {
            get
            {
                // Looked up from ModalManager and cached; while the lookup gives null it is
                // retried on each access.
                if(_NoSpaceAvailablePopup == null && ModalManager.Instance != null)
                    _NoSpaceAvailablePopup = ModalManager.Instance.GetModal<NoSpaceAvailableModalController>("NoSpaceAvailableModal");
                return _NoSpaceAvailablePopup;
            }
        }

        DownloadAssetsModalController _DownloadAssetsModal;

        DownloadAssetsModalController DownloadAssetsModal
        {
            get
            {
               // Same lazy lookup and caching as NoSpaceAvailablePopup.
               if (_DownloadAssetsModal == null && ModalManager.Instance != null)
                    _DownloadAssetsModal = ModalManager.Instance.GetModal<DownloadAssetsModalController>("DownloadAssetsModal");
                return _DownloadAssetsModal;
            }
        }

        public void Awake()
        {
            // Clears any earlier download-start handler; the assignments below replace rather than
            // add handlers, so only this loader's methods receive these events.
            BelviniaManager.Instance.OnDownloadStarted = null;

            BelviniaManager.Instance.OnNoFreeSpaceOnDevice = ShowNoSpaceAvailablePopup;

            downloadPanel.SetActive(false);

            BelviniaManager.Instance.OnInternetConnectionRestored = OnConnectionRestored;
            BelviniaManager.Instance.OnSessionExpiredException = OnServerError;
            BelviniaManager.Instance.OnInternetConnectionLost = OnConnectionLost;
            BelviniaManager.Instance.OnServerBusyErrorException = OnServerError;
            BelviniaManager.Instance.OnServerErrorException = OnServerErrorWithParam;
        }

        private void Update()
        {
            bool isUpdated = false; //progressStep was updated in this frame
            bool hasDownloaded = false; //did your download progress update?

            if (this.LoadingProgressBar != null)
            {
                this.LoadingProgressBar.value = this.ProcessProgress;
            }

            // Rounds the progress sum back to a step count: with 5 steps and progress 0.52 this is
            // 2.6, shown as 3.
            int newStep = Mathf.RoundToInt(this.ProcessProgress * this.TotalBehaviours);
            if (newStep != this.progressStep && this.progressText != null) // Refresh progress by step instead of float value
            {
                isUpdated = true;

                this.progressText.text = string.Format("[{0}/{1}]", newStep, this.TotalBehaviours);
                var curBehavior = this.CurrentBehavior;
                // Describes the first step still at 0 progress; when none remains, a generic
                // launching text is shown.
                if (curBehavior != null)
                {
                    this.progressDescriptionText.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(curBehavior.DisplayableDescriptionLocalizationID);
                }
                else
                {
                    this.progressDescriptionText.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LOADING_STEP_LAUNCHING");
                }

                this.progressStep = newStep;
            }

            //Initial download progress starts at 0
            if (this.downloadController != null)
            {
                // Download progress as a whole percent, so 0.421 becomes 43 and changes within one
                // percent don't count as progress.
                int newProgress = Mathf.CeilToInt(this.downloadController.GetDownloadProgress() * 100f);
                if (newProgress != this.downloadProgress)
                {
                    this.downloadProgress = newProgress;
                    hasDownloaded = true;
                }
            }

            //Check if there is loading delay (app timeout while loading) or problem with static data
            if (!isUpdated && !hasDownloaded && this.progressStep > 0 && this.progressStep <= 10) // no update on download progress and step progress, no progress taking place
            {
                //40 sec without any progress - probably caused by broken/corrupted static files
                if (Time.unscaledDeltaTime < 1)
                    this.timeoutTimer -= Time.unscaledDeltaTime;

                // Restarts when the stall has used up the timer, or at once while stalled if
                // GameDataManager reports static or dynamic data as not loaded correctly. Only
                // steps 1 to 10 are watched, and frames lasting a second or longer don't count
                // toward the timer.
                if (this.timeoutTimer <= 0.0f || ((GameDataManager.Instance != null && !GameDataManager.Instance.StaticDataLoadedCorrectly)
                    || (GameDataManager.Instance != null && !GameDataManager.Instance.DynamicDataLoadedCorrectly)))
                {
                    Debug.LogError("Restarting loading with cleared cache! - timeoutTimer: " + this.timeoutTimer);

                    if (GameDataManager.Instance != null)
                    {
                        Debug.LogError("Static data loaded: " + GameDataManager.Instance.StaticDataLoadedCorrectly);
                        Debug.LogError("Dynamic data loaded: " + GameDataManager.Instance.DynamicDataLoadedCorrectly);
                    }

                    Helpers.RestartLoadingWithClearedCachedFiles();
                }
            } else
            {
                // Any progress this frame, or a step count outside 1 to 10, refills the timer.
                this.timeoutTimer = 40.0f;
            }
        }

        private void OnServerErrorWithParam(string param)
        {
            if (this.ServerErrorPopup != null)
            {
                // A null parameter shows no extra text; otherwise the text is prefixed with
                // "error: ".
                this.ServerErrorPopup.SetAdditionalTextLabel(param != null ? "error: " + param : string.Empty);
                this.ServerErrorPopup.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Used for session-expired and server-busy errors, so the popup shows no extra text.
        /// </summary>
        private void OnServerError()
        {
            if (this.ServerErrorPopup != null)
            {
                this.ServerErrorPopup.SetAdditionalTextLabel(string.Empty);
                this.ServerErrorPopup.gameObject.SetActive(true);
            }
        }

        private void OnConnectionLost()
        {
            if (this.NoInternetPopup != null)
            {
                this.NoInternetPopup.SetActive(true);
            }
        }

        private void OnConnectionRestored()
        {
            if (this.NoInternetPopup != null)
            {
                this.NoInternetPopup.SetActive(false);
            }

            // After reconnecting, the current step is told to retry if it is a files step.
            if(this.CurrentBehavior is FilesLoading)
            {
                (this.CurrentBehavior as FilesLoading).Retry();
            }
        }

        public override void RunLoadingProcess()
        {
            base.RunLoadingProcess();
        }

        protected override void OnLoadingDone()
        {
            base.OnLoadingDone();

            // Also requires the player to be past tutorial step 13 before the login scene is
            // chosen.
            if (Singleton<PlayerProfile>.Instance.GetTutorialStep() > 13 && string.IsNullOrEmpty(Singleton<PlayerProfile>.Instance.UniqueTeamName)) // dont start in login scene when player has team
            {
                this.loginSceneLoader.StartLoading();
            }
            else
            {
                // Records in PlayerPrefs that static data was downloaded, together with the asset
                // version below, and sets the global check flag; Save writes the prefs before the
                // scene switch.
                PlayerPrefs.SetString("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_KEY", Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_DOWNLOADED_VALUE);
                PlayerPrefs.SetString("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_ASSET_VERSION_KEY", 217.ToString());
                PlayerPrefs.Save();
                Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA = true;

                // The login scene bundle is unloaded because this path never opens that scene.
                Singleton<AssetBundleManager>.Instance.UnloadAssetBundle(this.loginSceneLoader.SceneAssetBundleName, true);

                this.mainMenuSceneLoader.StartLoading();
            }
        }

        protected override void OnLoadFail(LoadingBehaviour loading, System.Exception ex)
        {
            base.OnLoadFail(loading, ex);
        }

        /// <summary>
        /// Registered in Awake; passes the needed and remaining space values on when the modal can
        /// be found.
        /// </summary>
        private void ShowNoSpaceAvailablePopup(ulong spaceNeeded, ulong spaceLeft)
        {
            if (this.NoSpaceAvailablePopup != null)
            {
                this.NoSpaceAvailablePopup.Open(spaceNeeded, spaceLeft);
            }
        }

        /// <summary>
        /// Hides the download panel at each new step; for a files step it hooks the group
        /// downloader, so the panel reappears only once that step actually starts downloading.
        /// </summary>
        protected override void StartNewLoading(LoadingBehaviour loader)
        {
            FilesLoading fl = loader as FilesLoading;

            downloadPanel.SetActive(false);

            if (fl != null)
            {
                fl.groupDownloader.OnDownloadingStart = OnDownloadingStart;
            }
        }

        private void OnDownloadingStart(BelviniaFileGroupDownloader obj)
        {
            downloadPanel.SetActive(true);
        }
    }
}
