using System;
using System.Collections;
using System.Collections.Generic;
using FenvaLin.FileManagement;
using FenvaLin.ResourcesManagement.Handlers;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Services;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    /// <summary>
    /// Downloads Belvinia File resources by label: gets the handler of each file, downloads the files
    /// that are newer than the cached copy and keeps them with the FileManager.
    /// </summary>
    public class BelviniaFileDownloader : MonoBehaviour, IBelviniaDownloader
    {
        [Header("Files")]
        [SerializeField]
        protected List<string> filesToLoad = new List<string>();
        [SerializeField]
        protected bool autoDestroy;

        protected List<FileHandlerWithLocalContent> fileHandlers = new List<FileHandlerWithLocalContent>();
        protected IBinaryDownloadRequest currentRequest;
        protected bool filesSet;
        protected bool isDone;
        protected int filesToDownloadCount;
        protected int filesDownloadedCount;
        protected long downloadSize;

        public Action OnDownloadingDone { get; protected set; }
        public Action<Exception> OnDownloadingFail { get; protected set; }
        public Action<BelviniaFileDownloader> OnDownloadingStart { get; protected set; }

        public List<string> FilesToLoad
        {
            get
            {
                return filesToLoad;
            }
        }

        public float DownloadProgress
        {
            get
            {
                if (isDone)
                {
                    return 1;
                }
                if (filesToDownloadCount == 0)
                {
                    return 0;
                }
                float currentProgress = currentRequest != null ? currentRequest.Progress : 0;
                return (filesDownloadedCount + currentProgress) / filesToDownloadCount;
            }
        }

        public long DownloadSize
        {
            get
            {
                return downloadSize;
            }
        }

        public void SetFilesToDownload(List<string> files)
        {
            filesToLoad = files;
            filesSet = true;
        }

        public void SetAutoDestroy()
        {
            autoDestroy = true;
        }

        public virtual void RunDownloadingProcess(Action onDone, Action<Exception> onFail, Action<BelviniaFileDownloader> onStart = null)
        {
            Abort();
            OnDownloadingDone = onDone;
            OnDownloadingFail = onFail;
            OnDownloadingStart = onStart;
            StartCoroutine(DownloadingProcess());
        }

        public virtual void Retry()
        {
            RunDownloadingProcess(OnDownloadingDone, OnDownloadingFail, OnDownloadingStart);
        }

        public virtual void Abort()
        {
            StopAllCoroutines();
            if (currentRequest != null)
            {
                currentRequest.Abort();
                currentRequest = null;
            }
        }

        protected virtual IEnumerator DownloadingProcess()
        {
            isDone = false;

            // An empty list is filled by another downloader (e.g. from the start files sheet)
            while (!filesSet && filesToLoad.Count == 0)
            {
                yield return null;
            }

            fileHandlers.Clear();
            filesToDownloadCount = 0;
            filesDownloadedCount = 0;
            downloadSize = 0;

            var handlersToDownload = new List<FileHandlerWithLocalContent>();
            foreach (string fileName in filesToLoad)
            {
                var request = Registry.FileResourceRequestFactory.PrepareGetResourceByLabelRequest(fileName);
                yield return request.Send();

                if (!request.IsSuccessful || request.Result == null)
                {
                    OnRequestFail(request.Error ?? new Exception("[FileDownloader] No file resource: " + fileName));
                    yield break;
                }
                BelviniaManager.Instance.SetNoInternetDetected(false);

                var fileHandler = new FileHandlerWithLocalContent(request.Result, fileName);
                fileHandlers.Add(fileHandler);
                if (FileManager.Instance.FileNeedUpdate(fileName, fileHandler.Updated, fileHandler.Version))
                {
                    handlersToDownload.Add(fileHandler);
                }
            }

            filesToDownloadCount = handlersToDownload.Count;
            if (filesToDownloadCount > 0)
            {
                if (OnDownloadingStart != null)
                {
                    OnDownloadingStart(this);
                }
                if (BelviniaManager.Instance.OnDownloadStarted != null)
                {
                    BelviniaManager.Instance.OnDownloadStarted(this);
                }
            }

            foreach (var fileHandler in handlersToDownload)
            {
                currentRequest = Registry.ExternalDownloadRequestFactory.PrepareDownloadBinaryRequest(fileHandler.Path);
                yield return currentRequest.Send();

                if (!currentRequest.IsSuccessful)
                {
                    OnRequestFail(currentRequest.Error);
                    yield break;
                }

                fileHandler.Content = currentRequest.Result;
                downloadSize += fileHandler.Content.LongLength;
                FileManager.Instance.SaveFile(fileHandler.Label, fileHandler.Updated, fileHandler.Content, fileHandler.Version);
                filesDownloadedCount++;
                currentRequest = null;
            }

            isDone = true;
            PostDownloading();
        }

        protected virtual void PostDownloading()
        {
            if (OnDownloadingDone != null)
            {
                OnDownloadingDone();
            }
            if (autoDestroy)
            {
                Destroy(gameObject);
            }
        }

        protected void OnRequestFail(Exception ex)
        {
            BelviniaManager.Instance.HandleErrors(ex);
            OnFail(ex);
        }

        protected void OnFail(Exception ex)
        {
            currentRequest = null;
            if (OnDownloadingFail != null)
            {
                OnDownloadingFail(ex);
            }
            if (autoDestroy)
            {
                Destroy(gameObject);
            }
        }
    }
}
