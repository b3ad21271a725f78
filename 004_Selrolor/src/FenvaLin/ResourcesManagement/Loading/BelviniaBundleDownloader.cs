namespace FenvaLin.ResourcesManagement.Loading
{
    /// <summary>
    /// Downloads asset bundle files; the platform manifest among them is loaded at once,
    /// the other bundles are loaded from the cache by the bundle loaders.
    /// </summary>
    public class BelviniaBundleDownloader : BelviniaFileDownloader
    {
        protected override void PostDownloading()
        {
            foreach (var fileHandler in fileHandlers)
            {
                if (fileHandler.Label == Utility.GetPlatformName())
                {
                    byte[] content = fileHandler.HasContent ? fileHandler.Content : fileHandler.LocalContent;
                    AssetBundleManager.Instance.LoadAssetBundle(fileHandler.Label, content, true);
                }
            }

            base.PostDownloading();
        }
    }
}
