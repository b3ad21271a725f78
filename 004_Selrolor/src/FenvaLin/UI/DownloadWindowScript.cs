/*
 * A Unity download window that shows the byte progress of one active downloader and lets the user
 * switch between a whole download and a needed-only download, or abort. ShowWindow clears the
 * buttons, records the current downloader, picks a button set and activates the window; Update
 * then refreshes the label and bar every frame while a downloader is set. The mode switches abort
 * the current downloader before reopening the window with the other one, and HideWindow clears the
 * downloader and abort callback.
 */
using Selrolor.Belvinia.Client.Services;
using System;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;

namespace FenvaLin.UI
{
    public class DownloadWindowScript : MonoBehaviour
    {
        public enum ButtonVisibility
        {
            WholeDownloadMode,
            NeededDownloadMode,
            OnlyWholeMode
        }

        [Header("Window")]
        [SerializeField]
        protected Text WindowLabel;

        [SerializeField]
        protected Slider ProgressBar;

        [Header("Buttons")]
        [SerializeField]
        protected GameObject AbortDownloadButton;

        [SerializeField]
        protected GameObject NeededDownloadButton;

        [SerializeField]
        protected GameObject WholeDownloadButton;

        #region Downloader
        [Header("Downloaders")]

        [SerializeField]
        protected BelviniaFileDownloader wholeDownloader;
        /// <summary>
        /// Set only by ShowWindow in NeededDownloadMode with a downloader other than
        /// wholeDownloader; HideWindow does not clear it, so later whole-mode showings can still
        /// offer the needed button.
        /// </summary>
        protected BelviniaFileDownloader neededDownloader;
        protected BelviniaFileDownloader currentDownloader;

        #endregion


        #region Callbacks

        protected Action onAbort;

        #endregion

        #region Accessors

        #endregion

        protected void Update()
        {
            if (currentDownloader)
            {   
                // Downloaded bytes are DownloadProgress times DownloadSize, truncated by the cast,
                // e.g. 0.25 × 4000000 gives 1000000.
                WindowLabel.text = String.Format("{0} / {1}", Helpers.FormatFileSize((long)(currentDownloader.DownloadProgress * currentDownloader.DownloadSize)), Helpers.FormatFileSize(currentDownloader.DownloadSize));
                ProgressBar.value = currentDownloader.DownloadProgress;
            }
        }

        #region Methods

        #region ShowingMethods

        public void ShowWindow(BelviniaFileDownloader downloader)
        {
            this.ShowWindow(downloader, null, ButtonVisibility.NeededDownloadMode);
        }

        public void ShowWindow(Action onAbort)
        {
           // Always the serialized whole downloader in OnlyWholeMode, so only the abort button
           // appears.
           this.ShowWindow(wholeDownloader, onAbort, ButtonVisibility.OnlyWholeMode);
        }
        
        public void ShowWindow(BelviniaFileDownloader downloader, Action onAbort, ButtonVisibility buttonVisibility = ButtonVisibility.NeededDownloadMode)
        {
            this.HideButtons();

            currentDownloader = downloader;

            if (buttonVisibility == ButtonVisibility.NeededDownloadMode && downloader != wholeDownloader)
                neededDownloader = downloader;

            // The whole downloader is forced into WholeDownloadMode unless OnlyWholeMode was asked
            // for, so ShowWindow(wholeDownloader, cb) with the default mode shows just the needed
            // button rather than whole and abort.
            ShowButtons(downloader != wholeDownloader || buttonVisibility == ButtonVisibility.OnlyWholeMode ? buttonVisibility : ButtonVisibility.WholeDownloadMode);

            // Filled in at once so the window never opens with stale text before the next Update.
            WindowLabel.text = String.Format("{0} / {1}", Helpers.FormatFileSize((long)(downloader.DownloadProgress * downloader.DownloadSize)), Helpers.FormatFileSize(downloader.DownloadSize));
            this.onAbort = onAbort;
            this.gameObject.SetActive(true);
        }

        public void HideWindow()
        {
            this.gameObject.SetActive(false);
            currentDownloader = null;
            onAbort = null;
        }

        public void ChangeModeToNeeded()
        {
            Debug.Log("ChangeModeToNeeded");

            // Must abort before ShowWindow replaces currentDownloader; the Retry below then runs
            // on the needed downloader.
            currentDownloader.Abort();

            this.ShowWindow(neededDownloader, onAbort, ButtonVisibility.NeededDownloadMode);

            currentDownloader.Retry();
        }

        public void ChangeModeToWhole()
        {
            Debug.Log("ChangeModeToWhole");

            currentDownloader.Abort();

            this.ShowWindow(wholeDownloader, onAbort, ButtonVisibility.WholeDownloadMode);
     
            // With a remembered needed downloader, the whole download is started with that
            // downloader's done, fail and start handlers, so its listeners still receive the
            // outcome.
            if (neededDownloader)
                currentDownloader.RunDownloadingProcess(neededDownloader.OnDownloadingDone, neededDownloader.OnDownloadingFail, neededDownloader.OnDownloadingStart);
            else 
                currentDownloader.Retry();
        }
        #endregion
        
        /// <summary>
        /// The callback runs before HideWindow, which clears onAbort.
        /// </summary>
        public void AbortProcess()
        {
            if (onAbort != null)
                onAbort();

            this.HideWindow();
        }

        #region ButtonState
        protected void ShowButtons(ButtonVisibility visibility)
        {
            switch (visibility)
            {
                case ButtonVisibility.WholeDownloadMode:
                    // Relies on Unity's object-to-bool conversion: the button shows only while a
                    // needed downloader is remembered.
                    NeededDownloadButton.SetActive(neededDownloader);
                    break;
                case ButtonVisibility.NeededDownloadMode:
                    WholeDownloadButton.SetActive(true);
                    AbortDownloadButton.SetActive(true);
                    break;
                case ButtonVisibility.OnlyWholeMode:
                    AbortDownloadButton.SetActive(true);
                    break;
                default:
                    AbortDownloadButton.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// ShowWindow calls this first, so ShowButtons only ever has to enable buttons.
        /// </summary>
        protected void HideButtons()
        {
            AbortDownloadButton.SetActive(false);
            NeededDownloadButton.SetActive(false);
            WholeDownloadButton.SetActive(false);
        }
        #endregion
        #endregion
    }
}
