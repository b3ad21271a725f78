/*
 * Loads one Sprite from an asset bundle in a coroutine. The bundle name is remapped to its variant
 * and the bundle and its dependencies are loaded. After the asynchronous request finishes, the
 * sprite is kept for LoadedSprite, the success callback runs, and the object may destroy itself.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaBundleSpriteLoader : BelviniaBundleAssetLoader
    {
        [SerializeField]
        protected Sprite loadedSprite;

        public Sprite LoadedSprite { get { return loadedSprite; } }

        protected override IEnumerator LoadingCoroutine()
        {
            assetBundleName = AssetBundleManager.Instance.RemapVariantName(assetBundleName);

            LoadAssetBundleWithDependencies(AssetBundleName);

            AssetBundleLoadAssetOperation request = AssetBundleManager.Instance.LoadAssetAsync(assetBundleName, assetName, typeof(Sprite));

            // With no request returned, loading stops without a callback or self-destruction.
            if (request == null)
            {
                yield break;
            }
            yield return StartCoroutine(request);

            loadedSprite = request.GetAsset<Sprite>();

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
