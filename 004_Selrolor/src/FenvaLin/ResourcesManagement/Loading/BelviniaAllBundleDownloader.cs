using System;

namespace FenvaLin.ResourcesManagement.Loading
{
    /// <summary>
    /// Downloads every asset bundle named in the platform manifest.
    /// </summary>
    public class BelviniaAllBundleDownloader : BelviniaBundleDownloader
    {
        public override void RunDownloadingProcess(Action onDone, Action<Exception> onFail, Action<BelviniaFileDownloader> onStart = null)
        {
            SetFilesToDownload(AssetBundleManager.Instance.GetAllAssetBundles());
            base.RunDownloadingProcess(onDone, onFail, onStart);
        }
    }
}
