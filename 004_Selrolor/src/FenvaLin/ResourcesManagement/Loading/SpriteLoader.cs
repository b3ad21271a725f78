/*
 * Loads a sprite from an asset bundle on demand, with a temporary GameObject holding a bundle
 * sprite loader for each request. If the bundle is already loaded, the sprite loads at once. If
 * another request is downloading the bundle, this one waits each frame. Otherwise the bundle is
 * downloaded first. The static bundlesLoading list is what lets concurrent requests share one
 * download. The loader object is destroyed after the callback runs, or without any callback when
 * the bundle cannot be obtained.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement.Loading;
using System;
using System.Collections.Generic;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class SpriteLoader
    {
        /// <summary>
        /// This list is shared by all calls. A bundle is added when its download begins and removed
        /// when a sprite load from it completes or its download fails.
        /// </summary>
        static List<string> bundlesLoading = new List<string>();

        public static void LoadSprite(Action<Sprite> callback, string bundle, string imageName)
        {
            var loader = PrepareLoader(bundle, imageName);
            // This is deferred until the bundle is loaded. On completion it clears the bundle's
            // in-flight entry, hands the sprite to the caller and destroys the loader object.
            Action StartLoading = () =>
            {
                loader.StartLoading(() =>
                {
                    if (bundlesLoading.Contains(bundle))
                    {
                        bundlesLoading.Remove(bundle);
                    }
                    callback(loader.LoadedSprite);
                    GameObject.Destroy(loader.gameObject);
                });
            };

            if (Singleton<AssetBundleManager>.Instance.IsAssetBundleLoaded(bundle))
            {
                StartLoading();
            }else if (bundlesLoading.Contains(bundle))
            {
                // If the first request's download fails, the bundle leaves the list and the wait
                // ends unloaded, so this request is dropped without its callback.
                loader.StartCoroutine(StartLoadingWhenBundleIsReady(bundle, () =>
                {
                    if (Singleton<AssetBundleManager>.Instance.IsAssetBundleLoaded(bundle))
                    {
                        StartLoading();
                    }
                    else
                    {
                        GameObject.Destroy(loader.gameObject);
                    }
                }));
            }else
            {
                // The downloader is attached to the loader object, so destroying that object
                // removes it too.
                var downloader = loader.gameObject.AddComponent<BelviniaBundleDownloader>();
                var files = new List<string> { bundle };
                // The bundle is marked before downloading starts so that requests arriving in the
                // meantime take the waiting path.
                bundlesLoading.Add(bundle);
                downloader.SetFilesToDownload(files);
                downloader.RunDownloadingProcess(() =>
                {
                    StartLoading();
                }, exc =>
                {
                    if (bundlesLoading.Contains(bundle))
                    {
                        bundlesLoading.Remove(bundle);
                    }
                    GameObject.Destroy(loader.gameObject);
                });
            }
        }

        static IEnumerator StartLoadingWhenBundleIsReady(string bundle, Action startLoading)
        {
            // This is checked once per frame and stops when the bundle is loaded or no longer in
            // flight.
            while(!Singleton<AssetBundleManager>.Instance.IsAssetBundleLoaded(bundle) && bundlesLoading.Contains(bundle))
            {
                yield return new WaitForEndOfFrame();;
            }
            startLoading();
        }

        /// <summary>
        /// The Image is checked before use because it may have been destroyed while the sprite was
        /// loading.
        /// </summary>
        public static void LoadSprite(Image targetImage, string bundle, string imageName, bool setNativeSize = false, bool preserveAspectRatio = false)
        {
            LoadSprite(sprite => 
            {
                if (targetImage != null)
                {
                    targetImage.sprite = sprite;
                    if (setNativeSize)
                    {
                        targetImage.SetNativeSize();
                    }
                    if (preserveAspectRatio)
                    {
                        targetImage.preserveAspect = true;
                    }
                }
            }, bundle, imageName);
        }

        private static BelviniaBundleSpriteLoader PrepareLoader(string bundle, string imageName)
        {
            var loaderObj = new GameObject("SpriteLoader");
            var loader = loaderObj.AddComponent<BelviniaBundleSpriteLoader>();
            // This keeps the loader alive across scene loads until the request finishes.
            GameObject.DontDestroyOnLoad(loaderObj);
            loader.AssetBundleName = bundle;
            loader.AssetName = imageName;

            return loader;
        }


    }
}
