/*
 * Runs a list of file downloaders as one group and reports their combined file names, average
 * progress and total size. StartDownloaders resets the shared done counter and stores the caller's
 * callbacks before it starts every member with the same done and fail handlers. Each member's
 * success raises the counter, and when it equals the member count the group's success callback
 * runs through PostDownloading. A member failure is logged, aborts every member and passes the
 * exception to the stored fail callback. Start runs the group on its own when downloadAtStart is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaFileGroupDownloader : MonoBehaviour, IBelviniaDownloader
    {
        [Header("Base")]
        [SerializeField]
        protected bool downloadAtStart;

        [Header("Group")]
        [SerializeField]
        protected List<BelviniaFileDownloader> downloaders;

        /// <summary>
        /// Builds a new list on each read by concatenating every member's FilesToLoad in list
        /// order, keeping duplicates.
        /// </summary>
        public List<string> FilesToLoad
        {
            get
            {
                var result = new List<string>();
                foreach (var downloader in downloaders)
                {
                    foreach (var file in downloader.FilesToLoad)
                    {
                        result.Add(file);
                    }
                }
                return result;
            }
        }

        #region Progress

        public Action<BelviniaFileGroupDownloader> OnDownloadingStart { get; set; }
        public float DownloadProgress
        {
            get
            {
                // The average of the member progresses. For example, 0.5 and 1.0 give 1.5 / 2 =
                // 0.75. With no members this is 0f / 0, which is NaN.
                return downloaders.Sum(dw => dw.DownloadProgress) / downloaders.Count;
            }
        }
        public long DownloadSize
        {
            get
            {
                return downloaders.Sum(dw => dw.DownloadSize);
            }
        }

        #endregion Progress

        protected int downloadersDoneCount;
        protected Action onDownloadersDone;
        protected Action<Exception> onDownloadersFailed;

        protected virtual void Start()
        {
            if (downloadAtStart)
            {
                StartDownloaders();
            }
        }

        public virtual void StartDownloaders(Action onSuccess = null, Action<Exception> onFail = null)
        {
            // Resetting the counter lets a later run count from zero. With an empty list no member
            // ever reports done, so onSuccess is never called.
            downloadersDoneCount = 0;
            onDownloadersDone = onSuccess;
            onDownloadersFailed = onFail;
            foreach (var downloader in downloaders)
            {
                downloader.RunDownloadingProcess(OnDownloaderDone, OnDownloaderFail,
                    (BelviniaFileDownloader dw) =>
                    {
                        // This runs from each member's start callback, so listeners may hear from
                        // the group once per member.
                        if (OnDownloadingStart != null)
                        {
                            OnDownloadingStart(this);
                        }
                    });
            }
        }

        public virtual void StopDownloaders()
        {
            foreach (var downloader in downloaders)
            {
                downloader.Abort();
            }
        }

        protected void OnDownloaderDone()
        {
            downloadersDoneCount++;
            // With three members, the third done call meets the count and finishes the group.
            if (downloaders.Count == downloadersDoneCount)
            {
                PostDownloading();
            }
        }

        protected void OnDownloaderFail(Exception ex)
        {
            Debug.LogError("[GroupDownloader] GetResourceFail: " + ex.Message);
            StopDownloaders();
            if (onDownloadersFailed != null)
            {
                onDownloadersFailed(ex);
            }
        }

        protected virtual void PostDownloading()
        {
            if (onDownloadersDone != null)
            {
                onDownloadersDone();
            }
        }

        public virtual void Abort()
        {
            foreach (var downloader in downloaders)
            {
                downloader.Abort();
            }
            // After Abort the group has no members, so a later start runs nothing.
            downloaders.Clear();
            downloadersDoneCount = 0;
        }
    }
}
