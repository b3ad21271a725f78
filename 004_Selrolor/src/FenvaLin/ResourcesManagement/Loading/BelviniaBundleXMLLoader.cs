/*
 * Loads one TextAsset from an asset bundle and exposes it as LoadedXML without parsing it. Bundle
 * and dependencies are loaded first, then the coroutine waits for the asset request. After that it
 * stores the result, fires the success callback and may destroy its GameObject.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaBundleXMLLoader : BelviniaBundleAssetLoader
    {
        [SerializeField]
        protected TextAsset loadedXML;

        public TextAsset LoadedXML { get { return loadedXML; } }

        protected override IEnumerator LoadingCoroutine()
        {
            assetBundleName = AssetBundleManager.Instance.RemapVariantName(assetBundleName);

            LoadAssetBundleWithDependencies(AssetBundleName);

            AssetBundleLoadAssetOperation request = AssetBundleManager.Instance.LoadAssetAsync(assetBundleName, assetName, typeof(TextAsset));

            // A null request stops here, so no callback fires and the object is not destroyed.
            if (request == null)
            {
                yield break;
            }
            yield return StartCoroutine(request);

            loadedXML = request.GetAsset<TextAsset>();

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
