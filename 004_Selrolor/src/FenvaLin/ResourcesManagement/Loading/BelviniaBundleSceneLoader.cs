using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FenvaLin.ResourcesManagement.Loading
{
    /// <summary>
    /// Loads a scene from its asset bundle (with the bundle's dependencies).
    /// </summary>
    public class BelviniaBundleSceneLoader : BelviniaBundleBaseLoader
    {
        [Header("Scene")]
        [SerializeField]
        protected string sceneName;
        [SerializeField]
        protected string sceneAssetBundleName;

        public string SceneName { get { return sceneName; } set { sceneName = value; } }
        public string SceneAssetBundleName { get { return sceneAssetBundleName; } set { sceneAssetBundleName = value; } }

        protected override IEnumerator LoadingCoroutine()
        {
            if (!LoadAssetBundleWithDependencies(sceneAssetBundleName))
            {
                yield break;
            }

            SceneManager.LoadScene(sceneName);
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
    }
}
