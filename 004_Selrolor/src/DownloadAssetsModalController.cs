/*
 * Shows a modal with a progress slider and a size label that track a list of IBelviniaDownloader
 * objects. SetDownloader fills the list. Each frame, Update reads the average progress and the
 * summed size from it. When the slider reaches 1, DownloadFinished empties the list and closes the
 * modal if CloseAfterDownload is set. Close aborts the tracked downloads and returns to the
 * previous screen, while DownloadAllAssets runs a separate all-bundle downloader component with
 * its own finish and error callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.ResourcesManagement.Loading;
using Selrolor.Resources;
using TMPro;

/// <summary>
/// Controller of the modal showing the progress of asset downloads.
/// </summary>
public class DownloadAssetsModalController : AbstractModalController {
	public Slider ProgressSlider;
    public TextMeshProUGUI DownloadSizeLabel;
	public bool CloseAfterDownload = true;

	public GameObject DownloadAllAssetsPanel;
	public GameObject DownloadAllAssetsButton;

    /// <summary>
    /// Shared by the progress properties, Update, Abort and RetryDownload; emptying it makes
    /// TotalSize 0, which stops Update from touching the UI.
    /// </summary>
    protected List<IBelviniaDownloader> downloaders;
    /// <summary>
    /// Overwritten by TotalSize through its out parameter on every read, so it matches the unit of
    /// the last size returned.
    /// </summary>
    protected string sizeUnit = "MB";

    /// <summary>
    /// Percent completion of download.
    /// </summary>
    protected float DownloadProgress
    {
        get
        {
            if (downloaders == null || downloaders.Count == 0)
            {
                return 0;
            }
            // A plain average of the downloaders' progress, which Update treats as finished at 1;
            // for example, two downloaders at 0.2 and 0.8 give 0.5.
            return downloaders.Sum(dl => dl.DownloadProgress) / downloaders.Count;
        }
    }

	/// <summary>
	/// Total size to download
	/// </summary>
	protected float TotalSize
	{
		get
		{
			if (downloaders == null || downloaders.Count == 0)
			{
				return 0;
			}
            return Helpers.FormatFileSize(downloaders.Sum(dl => dl.DownloadSize), out sizeUnit);
		}
	}	

    void Awake() {
        Singleton<FenvaLin.Localization.LocalizationManager>.Instance.LoadLocalLanguages();
        downloaders = new List<IBelviniaDownloader>();
    }

    public override void Open(UnityEngine.Object param = null) {
        this.buttonClose.gameObject.SetActive(true); // double checking, to keep the default state of the shared prefab
		// Only a modal that isn't open yet is reset, so a second Open during a download keeps the
		// current label and slider.
		if (!opened)
		{
            base.Open(param);
            DownloadSizeLabel.text = string.Empty;
            ProgressSlider.value = 0;
			CloseDownloadAllAssetsPanel();
        }
    }

    // Update is called once per frame
    void Update() {
        if (TotalSize > 0)
        {
			float sizeInSizeUnit = TotalSize;
			// The size cancels out, so the slider value equals DownloadProgress; for example,
			// progress 0.5 of a total of 20 gives 10 and the label [10.00/20MB] when the unit is
			// MB.
			float downloadSizeInSizeUnit = DownloadProgress * sizeInSizeUnit;
			ProgressSlider.value = downloadSizeInSizeUnit / sizeInSizeUnit;
            DownloadSizeLabel.text = string.Format("[{0:F2}/{1}{2}]", downloadSizeInSizeUnit, sizeInSizeUnit, sizeUnit);

            // DownloadFinished empties the list, so TotalSize drops to 0 and this branch runs only
            // once per set of downloads.
            if (ProgressSlider.value >= 1f)
            {
                DownloadFinished();
            }
        }
    }

    void DownloadFinished() {
        downloaders.Clear();
        if (CloseAfterDownload)
        {
			// Calls the base Close directly, skipping this class's override, so there is no cancel
			// sound, no abort and no return to the previous screen.
			base.Close();
        }
    }

    public void SetDownloader(IBelviniaDownloader _downloader)
    {
        // Clearing first means the modal tracks only the downloader passed in, replacing any
        // earlier ones.
        downloaders.Clear();
        if (!downloaders.Contains(_downloader))
        {
            foreach (IBelviniaDownloader d in downloaders)
            {
                if (d != null)
                {
                    string[] files = d.FilesToLoad.ToArray();
                    foreach (string asset in files)
                    {
                        if (_downloader.FilesToLoad.Contains(asset))
                        {
                            _downloader.FilesToLoad.Remove(asset);
                        }
                    }
                }
            }
            downloaders.Add(_downloader);
        }
        else
        {
            Debug.LogError("DownloadAssetModalController - wanted to add downloader that is already on the list: " + (_downloader != null ? _downloader.ToString() : "NULL"));
        }
    }


    public override void Close(UnityEngine.Object param = null) {
        // While the mandatory tutorial runs, the modal cannot be closed this way and the downloads
        // keep going.
        if (!TutorialController.IsMandatoryTutorialInProgress() ) {
            Singleton<SoundManager>.Instance.PlaySound("CANCEL");

            this.Abort();

            base.Close(param);
            
            //Go back to previous screen without destroying it, as the user is able to cancel the download
            ScreenManager.PrevScreen();
        }
	}

    /// <summary>
    /// Aborts download of downloaders.
    /// </summary>
    protected void Abort()
    {
        foreach (IBelviniaDownloader d in downloaders)
        {
            d.Abort();
        }
        downloaders.Clear();
    }

	public override void onConfirm()
	{
		this.DownloadAllAssetsPanel.SetActive (true);
	}

	public void CloseDownloadAllAssetsPanel()
	{
		this.DownloadAllAssetsPanel.SetActive (false);
	}

	public void DownloadAllAssets()
	{
		this.CloseDownloadAllAssetsPanel ();
        var assetDownloader = gameObject.AddComponent<BelviniaAllBundleDownloader>(); 
        if (DownloadAllAssetsButton != null) {    
            DownloadAllAssetsButton.SetActive(false);
        }
        // On success the component is destroyed after DownloadFinished; on error it is destroyed
        // and every tracked downloader is aborted.
        assetDownloader.RunDownloadingProcess(
            () => {
                DownloadFinished(); 
                Destroy(assetDownloader);
            },
            (Exception exc) => {
                Destroy(assetDownloader);
                Abort(); // Abort all downloads
				
            }
        );
	}

    /// <summary>
    /// Includes retry mechanism in assets downloading.
    /// </summary>
    public void RetryDownload()
    {
        foreach (var d in this.downloaders)
        {
            d.Abort();
            // Every downloader is aborted, but only BelviniaFileDownloader instances are
            // restarted; the others stay stopped.
            if (d is BelviniaFileDownloader)
            {
                (d as BelviniaFileDownloader).Retry();
            }
        }
    }

    /// <summary>
    /// Average progress of all downloaders.
    /// </summary>
    /// <returns>The download progress.</returns>
    public float GetDownloadProgress()
    {
        return DownloadProgress;
    }
}
