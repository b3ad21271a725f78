using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    /// <summary>
    /// Loads a prefab from an asset bundle (with its dependencies) and puts it in the scene.
    /// </summary>
    public class BelviniaBundleAssetLoader : BelviniaBundleBaseLoader
    {
        [Header("Asset")]
        [SerializeField]
        protected string assetBundleName;
        [SerializeField]
        protected string assetName;

        public string AssetBundleName { get { return assetBundleName; } set { assetBundleName = value; } }
        public string AssetName { get { return assetName; } set { assetName = value; } }

        protected override IEnumerator LoadingCoroutine()
        {
            assetBundleName = AssetBundleManager.Instance.RemapVariantName(assetBundleName);

            LoadAssetBundleWithDependencies(AssetBundleName);

            AssetBundleLoadAssetOperation request = AssetBundleManager.Instance.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject));

            if (request == null)
            {
                yield break;
            }
            yield return StartCoroutine(request);

            GameObject prefab = request.GetAsset<GameObject>();
            if (prefab != null)
            {
                Instantiate(prefab);
            }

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
