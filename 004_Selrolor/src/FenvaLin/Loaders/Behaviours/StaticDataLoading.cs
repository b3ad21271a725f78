/*
 * Loads the static game data synchronously, waits one frame, then marks this step ready without
 * calling either callback itself.
 */
namespace FenvaLin.Loaders.Behaviours
{
    using System.Collections;

    using UnityEngine;

    public class StaticDataLoading : LoadingBehaviour
    {
        public override IEnumerator LoadingProcess(System.Action<LoadingBehaviour> onSuccess, System.Action<LoadingBehaviour, System.Exception> onFail)
        {
            Singleton<GameDataManager>.Instance.Load();
            yield return null;
            this.isReady = true;
        }
    }
}
