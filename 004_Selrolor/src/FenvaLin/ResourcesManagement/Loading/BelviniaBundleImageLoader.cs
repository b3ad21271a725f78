/*
 * Loads one Texture from an asset bundle in a coroutine. It remaps the bundle name to its variant,
 * loads the bundle with its dependencies, and waits for the asynchronous request. It then stores
 * the texture for LoadedTexture, runs the success callback and, if autoDestroy is set, destroys
 * itself.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaBundleImageLoader : BelviniaBundleAssetLoader
    {
        [SerializeField]
        protected Texture loadedTexture;

        public Texture LoadedTexture { get { return loadedTexture; } }

        protected override IEnumerator LoadingCoroutine()
        {
            assetBundleName = AssetBundleManager.Instance.RemapVariantName(assetBundleName);

            LoadAssetBundleWithDependencies(AssetBundleName);

            AssetBundleLoadAssetOperation request = AssetBundleManager.Instance.LoadAssetAsync(assetBundleName, assetName, typeof(Texture));

            // A null request ends the coroutine with no callback and no self-destruction.
            if (request == null)
            {
                yield break;
            }
            // Waiting on the request first ensures the asset is ready before GetAsset reads it.
            yield return StartCoroutine(request);

            loadedTexture = request.GetAsset<Texture>();

            if (onLoadingSuccess != null)
            {
                onLoadingSuccess();
            }
            if (autoDestroy)
            {
                Object.Destroy(gameObject);
            }
        }
    }
}
