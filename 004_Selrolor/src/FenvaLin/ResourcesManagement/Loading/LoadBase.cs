/*
 * Holds two MonoBehaviour bases for startup work. LoadBase detaches itself and survives scene
 * loads, then points the asset bundle manager at the application data folder and waits for its
 * manifest. It runs a subclass coroutine and destroys itself. BelviniaBundleBaseLoader starts only
 * once the platform manifest is loaded, keeps the success callback and runs a subclass loading
 * coroutine. It can also read bundle files and their dependencies through the file manager into
 * the asset bundle manager.
 */
using System.Collections;
using FenvaLin.FileManagement;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class LoadBase : MonoBehaviour
    {
        [Header("Base")]
        [SerializeField]
        protected bool downloadAtStart;

        protected virtual void Start()
        {
            if (downloadAtStart)
            {
                StartDownload();
            }
        }

        public virtual void StartDownload()
        {
            StartCoroutine(StartDownloading());
        }

        protected virtual IEnumerator StartDownloading()
        {
            // Detaching first makes the object a root, which DontDestroyOnLoad in Initialize
            // requires; world position is kept.
            transform.SetParent(null, true);

            yield return StartCoroutine(Initialize());
            yield return StartCoroutine(CustomActionAsync());

            // Destruction follows the custom step, so subclasses must finish their work inside
            // CustomActionAsync.
            Object.Destroy(gameObject);
        }

        protected virtual IEnumerator Initialize()
        {
            Object.DontDestroyOnLoad(gameObject);

            AssetBundleManager.Instance.SetSourceAssetBundleURL(Application.dataPath + "/");
            AssetBundleLoadManifestOperation request = AssetBundleManager.Instance.LoadAssetBundleManifest();
            // A null request leaves nothing to wait on, so initialization finishes at once.
            if (request != null)
            {
                yield return StartCoroutine(request);
            }
        }

        /// <summary>
        /// Hook for subclasses; the default just waits one frame.
        /// </summary>
        protected virtual IEnumerator CustomActionAsync()
        {
            yield return null;
        }
    }

    public class BelviniaBundleBaseLoader : MonoBehaviour
    {
        [Header("Base")]
        [SerializeField]
        protected bool runAtStart;
        /// <summary>
        /// When true, the GameObject destroys itself after a successful load.
        /// </summary>
        public bool autoDestroy;

        protected System.Action onLoadingSuccess;
        protected System.Action<System.Exception> onLoadingFail;

        protected virtual void Start()
        {
            if (runAtStart)
            {
                StartLoading();
            }
        }

        public virtual void StartLoading()
        {
            StartLoading(null);
        }

        public virtual void StartLoading(System.Action onSuccess)
        {
            // Until the platform manifest is loaded, the call does nothing and the callback is not
            // stored.
            if (!Utility.IsPlatformManifestLoaded())
            {
                return;
            }

            // Replaces any earlier callback; the parameterless overload passes null and clears it.
            onLoadingSuccess = onSuccess;

            RunLoadingProcess();
        }

        protected virtual void RunLoadingProcess()
        {
            // Surviving scene loads keeps the loading coroutine from being cut off by a scene
            // change.
            Object.DontDestroyOnLoad(gameObject);

            StartCoroutine(LoadingCoroutine());
        }

        protected virtual IEnumerator LoadingCoroutine()
        {
            // override load
            yield return null;

            if (onLoadingSuccess != null)
            {
                onLoadingSuccess();
            }
            if (autoDestroy)
            {
                Object.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Returns false after logging at the first dependency or bundle whose file is missing,
        /// leaving earlier dependencies loaded. Returns true once everything is loaded.
        /// </summary>
        protected virtual bool LoadAssetBundleWithDependencies(string bundleName)
        {
            // Get dependices for laoded assetBundle
            System.Collections.Generic.List<string> dependencies = new System.Collections.Generic.List<string>();
            AssetBundleManager.Instance.GetAssetBundleDependencies(bundleName, ref dependencies);

            // Load dependencies
            foreach (string dependency in dependencies)
            {
                // Dependencies are loaded before the requested bundle, and bundles already loaded
                // are skipped.
                if (!AssetBundleManager.Instance.IsAssetBundleLoaded(dependency))
                {
                    if (FileManager.Instance.FileExists(dependency))
                    {
                        byte[] content = FileManager.Instance.LoadFile(dependency);
                        AssetBundleManager.Instance.LoadAssetBundle(dependency, content, false);
                    }
                    else
                    {
                        Debug.LogError("[BelviniaBundleSceneLoader] Cant load file: " + dependency);
                        return false;
                    }
                }
            }

            // Load AssetBundle
            if (!AssetBundleManager.Instance.IsAssetBundleLoaded(bundleName))
            {
                if (FileManager.Instance.FileExists(bundleName))
                {
                    byte[] content = FileManager.Instance.LoadFile(bundleName);
                    AssetBundleManager.Instance.LoadAssetBundle(bundleName, content, false);
                }
                else
                {
                    Debug.LogError("[BelviniaBundleSceneLoader] Cant load file: " + bundleName);
                    return false;
                }
            }
            return true;
        }
    }
}
