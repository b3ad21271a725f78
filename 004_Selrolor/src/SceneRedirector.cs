using System;
using System.Collections;
using UnityEngine.SceneManagement;

// Changes scenes. The scenes live in asset bundles (sceneAssetBundleName); until the bundle scene loading is in,
// they are loaded through SceneManager.
public static class SceneRedirector
{
    public static void LoadScene(string sceneName, string sceneAssetBundleName)
    {
        SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
    }

    public static void LoadSceneAdditively(string sceneName, string sceneAssetBundleName, Action onLoaded)
    {
        Coroutiner.StartCoroutine(LoadAdditively(sceneName, onLoaded));
    }

    private static IEnumerator LoadAdditively(string sceneName, Action onLoaded)
    {
        yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

        if (onLoaded != null)
        {
            onLoaded();
        }
    }
}
