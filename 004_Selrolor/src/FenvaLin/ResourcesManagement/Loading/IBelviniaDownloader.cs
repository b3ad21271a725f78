using System;
using System.Collections.Generic;

namespace FenvaLin.ResourcesManagement.Loading
{
    /// <summary>
    /// Callers can only watch the download through this interface or stop it with Abort.
    /// </summary>
    public interface IBelviniaDownloader
    {
        /// <summary>
        /// Current progress of the download
        /// </summary>
        float DownloadProgress {
            get;
        }

        /// <summary>
        /// Total size of the download
        /// </summary>
        long DownloadSize {
            // A long is used so totals beyond the int range still fit.
            get;
        }

        /// <summary>
        /// Files that are to be loaded
        /// </summary>
        List<String> FilesToLoad {
            get;
        }

        /// <summary>
        /// Aborts the download
        /// </summary>
        void Abort();
    }
}
